/*
 * Wraps the agent's Windows service and its bundled Java tools, with every path built from
 * AgentConfigSetting.QUAInstallFolder. getAgentModuleVersion and getAgentVersion both run Util.jar
 * with --version through AgentVersionAPI. setModuleInfo then turns output lines of the form
 * name[version] into a dictionary. startAgent, stopAgent and checkAgentStatus each open a fresh
 * ServiceController on Label.AGENT_SERVICE_NAME. TestConnect runs QuConnect.jar against
 * agent.json.work and maps its exit code to a message. Most methods log failures through the
 * Logger and rethrow them to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Codeplex.Data;
using System.ServiceProcess;
using System.Diagnostics;

namespace brarezo
{
    class AgentOparation
    {
        /// <summary>
        /// Set once in the constructor from Logger.getInstance and used by every method that logs.
        /// </summary>
        Logger logger;
        public AgentOparation()
        {
            logger = Logger.getInstance();
        }
        /// <summary>
        /// モジュール情報を配列で取得
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getAgentModuleVersion()
        {
            try
            {
                // Returns every module line parsed from the Util.jar output. A missing Util.jar or
                // a line that cannot be parsed reaches the caller as the rethrown exception.
                return setModuleInfo(AgentVersionAPI());
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// QuConnect.jarのバージョン情報を取得
        /// </summary>
        /// <returns></returns>
        public String getAgentVersion()
        {
            try
            {
                // Runs Util.jar again on every call; nothing is cached, so each version check
                // starts a Java process.
                Dictionary<string, string> moduleInfo = setModuleInfo(AgentVersionAPI());
                String targetModuleName = "QuConnect.jar";
                // The key must match exactly. setModuleInfo keeps everything before '[' as the
                // key, so text before the bracket such as a trailing space would stop this lookup
                // from matching.
                if (moduleInfo.ContainsKey(targetModuleName))
                {
                    //バージョン情報を返却
                    return moduleInfo[targetModuleName];
                }
                else
                {
                    // A missing QuConnect.jar line is reported as an exception, not as an empty
                    // version string.
                    throw new Exception(targetModuleName + "が存在しません。");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Util.jarにパラメータ「--version」実行。
        /// </summary>
        /// <returns></returns>
        private String AgentVersionAPI()
        {
            // Declared outside the try so the finally block can close the process handle even when
            // starting it or reading its output fails.
            Process p = null;
            try
            {
                AgentConfigSetting setting = AgentConfigSetting.getInstance();
                File file = new File();
                // Checks for Util.jar first so that a missing jar is reported with its full path
                // before any process is started.
                if (!file.CheckFile(setting.QUAInstallFolder + "\\_qua\\qua\\lib\\Util.jar"))
                {
                    throw new Exception(setting.QUAInstallFolder + "\\_qua\\qua\\lib\\Util.jarがありません。");
                }

                //単体だけ出力を取りたいからcmd経由で実行できない
                p = Process.Start(new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    FileName = setting.QUAInstallFolder + "\\_qua\\java\\bin\\javaw.exe",
                    Arguments = "-Dfile.encoding=UTF-8 -jar lib\\Util.jar --version",
                    WorkingDirectory = setting.QUAInstallFolder + "\\_qua\\qua\\",
                });
                // Standard output is redirected, so it is read to the end before WaitForExit.
                // Reading it first keeps the child from blocking on a full pipe while this thread
                // waits for it to exit.
                String outputMessage = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Logs the whole raw output, before parsing, at trace level.
                logger.trace("AgentVersionAPI：" + outputMessage);
                return outputMessage;
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
            finally
            {
                if (p != null)
                {
                    p.Close();
                }
            }
        }
        /// <summary>
        /// 実行結果を整形
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private Dictionary<string, string> setModuleInfo(String datas)
        {
            try
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                // CRLF is collapsed to LF first, then any remaining CR or LF splits lines. For
                // example, "A.jar[1.0]\r\nB.jar[2.1]\r\n" gives "A.jar[1.0]", "B.jar[2.1]" and an
                // empty string, which the bracket check skips.
                String[] dataList = datas.Replace("\r\n", "\n").Split(new char[] { '\n', '\r' });//それぞれの配列にモジュール名称とバージョンが入ってる
                foreach (var item in dataList)
                {

                    // Lines without '[' are ignored. For "QuConnect.jar[1.2.3]", nRet is 13 and
                    // the key is "QuConnect.jar". endIndex is 19, so the value takes 19 − 13 − 1 =
                    // 5 characters: "1.2.3". A line with '[' but no later ']' gives a negative
                    // length, so Substring throws and the whole parse fails.
                    int nRet = item.IndexOf('[');
                    if (nRet != -1)
                    {
                        //[でスプリットしたのを別々に保存
                        int endIndex = item.IndexOf(']');
                        String key = item.Substring(0, nRet);
                        String value = item.Substring(nRet + 1, endIndex - nRet - 1);
                        // Add throws on a duplicate module name, which fails the whole parse
                        // instead of keeping either version.
                        result.Add(key, value);
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
        /// <summary>
        /// Starts the service only from Stopped. Any other state, pending ones included, returns
        /// the could-not-start message without touching the service. If Running is not reached
        /// within a minute, WaitForStatus throws, and the catch logs and rethrows it.
        /// </summary>
        public string startAgent()
        {
            try
            {
                using (ServiceController sc = new ServiceController(Label.AGENT_SERVICE_NAME))
                {
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        logger.info("start Agent");
                        sc.Start();
                        // 起動に失敗して停止状態に戻ったサービスを待ち続けないよう、1分で打ち切る
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 0));
                        return "エージェントを起動しました。";
                    }
                    else
                    {
                        return "エージェントを起動できませんでした。";
                    }
                }
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
        /// <summary>
        /// Stops the service only when it is Running, then waits up to one minute for Stopped.
        /// Other states return the could-not-stop message as a normal string, not an exception.
        /// </summary>
        public string stopAgent()
        {
            try
            {
                using (ServiceController sc = new ServiceController(Label.AGENT_SERVICE_NAME))
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        //Agentを停止
                        logger.info("stop Agent");
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                        return "エージェントを停止しました";
                    }
                    else
                    {
                        return "エージェントを停止できませんでした。";
                    }
                }
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
        /// <summary>
        /// Agentの起動状態を取得
        /// </summary>
        /// <returns></returns>
        public string checkAgentStatus()
        {
            try
            {
                using (ServiceController sc = new ServiceController(Label.AGENT_SERVICE_NAME))
                {
                    // Pending and paused states map to "unknown". AgentRollback compares these
                    // exact strings, so changing them changes which of its steps run.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        return "Running";
                    }
                    else if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        return "Stopped";
                    }
                    else
                    {
                        return "unknown";
                    }
                }
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
        /// <summary>
        /// QuConnect.jarに「test」を付与して実行
        /// </summary>
        public string TestConnect()
        {
            Process p = null;
            try
            {
                // Maps each exit code QuConnect.jar can return to a message. 1x codes are argument
                // errors, 2x are config content errors, 3x are connection errors and 100 is any
                // other error. Only 0 means success.
                Dictionary<int, string> codeList = new Dictionary<int, string>() {
                    {0, "正常に接続されました"},
                    //設定ファイル引数不正
                    {11 ,"引数が不正（設定ファイルの指定がない）"},
                    {12 ,"指定された設定ファイルが存在しない"},
                    //設定ファイルの中身不正
                    {21 ,"設定ファイルの形式が不正"},
                    {22 ,"設定内容に「agentId」が存在しない、もしくは空文字"},
                    {23 ,"設定内容に,「agentKey」が存在しない、もしくは空文字"},
                    {24 ,"設定内容に「baseURL」が存在しない、もしくは空文字"},
                    //接続エラー
                    {31 ,"設定されたプロキシ、またはゲートが見つからない"},
                    {32 ,"設定されたプロキシ、またはゲートから接続が拒否された（ポートが間違っているなど）"},
                    {33 ,"プロキシがNotFoundを返した（QanatUniverseのドメイン、もしくはポートが間違っている）"},
                    {34 ,"ゲートの設定（APIのURL）が間違っている"},
                    {100 ,"その他"},
                };
                AgentConfigSetting setting = AgentConfigSetting.getInstance();
                // Unlike AgentVersionAPI, output is not redirected and only the exit code is used.
                // agent.json.work and lib\QuConnect.jar resolve against the qua working folder.
                p = Process.Start(new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = setting.QUAInstallFolder + "\\_qua\\java\\bin\\javaw.exe",
                    Arguments = "-Dfile.encoding=UTF-8 -jar lib\\QuConnect.jar agent.json.work",
                    WorkingDirectory = setting.QUAInstallFolder + "\\_qua\\qua\\",
                });
                //コマンド終了まで待機
                p.WaitForExit();
                // Any code missing from the table, negative codes included, lands in the first
                // branch. Every listed failure code is above zero, so the final branch is reached
                // only for 0. The outcome is returned as text, not thrown.
                if (!codeList.ContainsKey(p.ExitCode))
                {
                    logger.trace("テスト接続の成功が確認できませんでした。\n\nコード=" + p.ExitCode + "\nメッセージ=不明な戻り値");
                    return "テスト接続の成功が確認できませんでした。\n\nコード=" + p.ExitCode + "\nメッセージ=不明な戻り値";
                }
                else if (p.ExitCode > 0)
                {
                    logger.trace("テスト接続が失敗しました。\n\nコード=" + p.ExitCode + "\nメッセージ=" + codeList[p.ExitCode]);
                    return "テスト接続に失敗しました。\n\nコード=" + p.ExitCode + "\nメッセージ=" + codeList[p.ExitCode];
                }
                else
                {
                    logger.trace("テスト接続が成功しました。\n\nコード=" + p.ExitCode + "\nメッセージ=" + codeList[p.ExitCode]);
                    return "テスト接続が成功しました。\n\nコード=" + p.ExitCode + "\nメッセージ=" + codeList[p.ExitCode];
                }
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
            finally
            {
                // Releases the process handle whether or not the run succeeded.
                if (p != null)
                {
                    p.Close();
                }
            }
        }
    }
}
