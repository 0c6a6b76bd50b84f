/*
 * Supports updating the updater module by comparing the server's version with the running
 * assembly's FileVersion, downloading and unpacking the latest module into the install folder, and
 * starting a support program from its _brarezotmp subfolder. It also records the UI's process ID
 * in client.pid. Every method except savePid logs a failure and rethrows it.
 */
using System.Reflection;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using Codeplex.Data;

namespace brarezo
{
    class UpdaterUpdateInfo
    {
        Logger logger;
        public UpdaterUpdateInfo()
        {
            this.logger = Logger.getInstance();
        }

        /// <summary>
        /// 更新情報を返す
        /// </summary>
        public Dictionary<string, string> getUpdaterUpdateInfo()
        {
            try
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                GateHttpService gateService = new GateHttpService();
                dynamic version = gateService.version("/update/releaseUpdaterModuleVersion");
                // System.Version throws on a malformed version string, and the catch logs that and
                // passes it on.
                System.Version serverversion = new System.Version(version.version);
                result.Add("serverVersion", version.version);

                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                System.Version clientversion = new System.Version(versionInfo.FileVersion);
                result.Add("localVersion", versionInfo.FileVersion);

                // リリースノート
                dynamic ret = gateService.releasenote("/update/updaterReleaseNote/" + clientversion.ToString());
                // The release note is requested for the local version, not the server one.
                result.Add("releaseNote", ret.releasenote);

                result.Add("isUpdate", clientversion.CompareTo(serverversion) == -1 ? "true" : "false");
                return result;
            }
            catch (System.Exception e)
            {
                this.logger.error(e);
                throw e;
            }
        }

        /// <summary>
        /// 最新のアップデーターモジュールを取得
        /// </summary>
        public Dictionary<string, string> module()
        {
            try
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                File file = new File();
                AgentConfigSetting conf = new AgentConfigSetting();
                GateHttpService gateService = new GateHttpService();
                byte[] buf = gateService.module("/update/releaseUpdaterModule");
                // The bytes are first saved as _brarezotmp.zip in the install folder and then
                // extracted into that folder, which is also the returned path.
                file.writeFile(conf.QUAInstallFolder + "\\_brarezotmp.zip", buf);
                file.unzip(conf.QUAInstallFolder + "\\_brarezotmp.zip", conf.QUAInstallFolder);
                result.Add("status", "success");
                result.Add("path", conf.QUAInstallFolder);
                return result;
            }
            catch (System.Exception e)
            {
                this.logger.error(e);
                throw e;
            }
        }

        /// <summary>
        /// UIのpidを保存する
        /// </summary>
        public void savePid(string processId)
        {
            try
            {
                // Passing false overwrites any earlier client.pid instead of appending, so only
                // the latest ID remains, and Encoding.UTF8 makes StreamWriter write a byte order
                // mark first.
                using (StreamWriter outputFile = new StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory + "\\client.pid", false, Encoding.UTF8))
                {
                    outputFile.Write(processId);
                }
            }
            catch (System.Exception e)
            {
                // A failure here is logged by message only and not rethrown, so callers cannot
                // tell that the ID was not saved.
                this.logger.error(e.Message);
            }
        }

        /// <summary>
        /// 更新用プログラムを起動する
        /// </summary>
        public void update()
        {
            try
            {
                AgentConfigSetting conf = new AgentConfigSetting();
                ProcessStartInfo pInfo = new ProcessStartInfo();
                // Process.Start does not wait for the program to exit, so update returns as soon
                // as it has been launched.
                pInfo.FileName = conf.QUAInstallFolder + "\\_brarezotmp\\quaupdatersupport.exe";
                pInfo.CreateNoWindow = true;    // コンソール・ウィンドウを開かない
                pInfo.UseShellExecute = false;  // シェル機能を使用しない

                // プロセスの開始(起動)
                Process.Start(pInfo);
            }
            catch (System.Exception e)
            {
                this.logger.error(e);
                throw e;
            }
        }
    }
}
