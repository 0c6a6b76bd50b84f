/*
 * Holds the shared service names, display names, pipe name and Japanese status messages as mutable
 * static strings, and lets a JSON settings file in the install folder adjust them. The Label
 * constructor does the adjusting: it reads the file, appends an instance suffix and label to
 * several names, then applies OEM overrides. Code reading these fields sees the adjusted values
 * only after a Label has been constructed.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Codeplex.Data;
using System.IO;
using System.IO.Compression;

namespace brarezo
{
    class Label
    {
        private Logger logger;

        /// <summary>
        /// Public static and not readonly because the constructor rewrites this and the other name
        /// fields in place.
        /// </summary>
        public static string AGENT_SERVICE_NAME = "QUAService";
        public static string SERVICE_NAME = "QUAUpdService";
        public static string DISPLAY_NAME = "Qanat Universe Agent Updater";
        public static string COMPANY_NAME = "Sample Works Ltd.";
        public static string PRODUCT_SERVICE_NAME = "Qanat Universe";
        public static string AGENT_NAME = "Qanat Universe エージェント";
        /// <summary>
        /// Built from the default company name when the type initializes; the constructor rebuilds
        /// it whenever the company name is overridden.
        /// </summary>
        public static string COPYRIGHT = @"Copyright @ " + COMPANY_NAME + ". 2019 All Rights Reseved.";

        // サービス
        public static string WINDOWS_SERVICE_FIRST_AGUMENT_ERR = @"一番目の引数に誤りがあります。";
        public static string REGISTER_WINDOWS_SERVICE_ALREADY_REGISTERD = @"既にWindowsサービスとして登録されています。";
        public static string REGISTER_WINDOWS_SERVICE_SUCCESS = @"Windowsサービスに登録しました。";
        public static string UNREGISTER_WINDOWS_SERVICE_NOT_FOUND = @"該当するWindowsサービスが見つかりませんでした。";
        public static string UNREGISTER_WINDOWS_SERVIC_SUCCESS = @"Windowsサービスから削除しました。";
        public static string WINDOWS_SERVICE_START = @"Windowsサービスを開始しました。";
        public static string WINDOWS_SERVICE_STOP = @"Windowsサービスを停止しました。";

        // 名前付きパイプ
        public static string PIPE_CLIENT_CONNECTION_WAIT = @"クライアントからの接続を待っています･･･";
        public static string PIPE_CLIENT_CONNECTION = @"クライアントと接続しました。";
        public static string CLIENT_REQUEST = @"リクエストパラメーター：";
        public static string SERVICE_RESPONSE = @"レスポンスパラメーター：";

        // 自動アップデート関連
        public static string AUTO_UPDATE_DOING = @"プログラムの自動アップデート中のためこの操作は行えません。";
        public static string AGENT_UPDATE_START = @"開始しました。";
        public static string AGENT_ROLLBACK_START = @"開始しました。";

        // 設定ファイル
        public static string UPDATER_CONFIG_SETTING = @"設定の更新が完了しました。";

        // 名前付きパイプ専用
        public static string PIPE_NAME = @"QUAUpdService147faf54-1933-4479-a383-f54312070be2";

        // ラベルを定義するクラス
        public Label()
        {
            try
            {
                this.logger = Logger.getInstance();

                AgentConfigSetting cs = new AgentConfigSetting();
                File f = new File();
                // The settings file sits in a fixed subfolder under the configured install folder.
                string config_filepath = cs.QUAInstallFolder + @"\_brarezo\_brarezo.json";
                // With no settings file, every field keeps its default value.
                if (f.CheckFile(config_filepath))
                {
                    string config_content = f.read(config_filepath);
                    var j = new Json();
                    dynamic parsedJson = j.parse(config_content);

                    // The suffix applies only when both usename and uselabel are present; with
                    // just one of them, nothing is appended. Example: usename "2" and uselabel "B"
                    // make SERVICE_NAME and PIPE_NAME end in "2", and DISPLAY_NAME end in "（B）".
                    if (((DynamicJson)parsedJson).GetDynamicMemberNames().Contains("usename"))
                    {
                        if (((DynamicJson)parsedJson).GetDynamicMemberNames().Contains("uselabel"))
                        {
                            // Appends to whatever value the field holds at this moment rather than
                            // to the literal default.
                            AGENT_SERVICE_NAME = AGENT_SERVICE_NAME + parsedJson.usename;
                            SERVICE_NAME = SERVICE_NAME + parsedJson.usename;
                            PIPE_NAME = PIPE_NAME + parsedJson.usename;
                            DISPLAY_NAME = DISPLAY_NAME + @"（" + parsedJson.uselabel + @"）";
                            AGENT_NAME = AGENT_NAME + @"（" + parsedJson.uselabel + @"）";
                            PRODUCT_SERVICE_NAME = PRODUCT_SERVICE_NAME + @"（" + parsedJson.uselabel + @"）";
                        }
                    }


                    // The OEM keys are checked independently of each other and of the suffix
                    // block, so any subset of them may be present.
                    if (((DynamicJson)parsedJson).GetDynamicMemberNames().Contains("oem_companyname"))
                    {
                        COMPANY_NAME = parsedJson.oem_companyname;
                        COPYRIGHT = @"Copyright @ " + COMPANY_NAME + ". 2019 All Rights Reseved.";
                        logger.trace(@"oem_companyname：" + parsedJson.oem_companyname);
                    }
                    // Runs after the suffix block, so an oem_servicename replaces the labeled
                    // product name outright, dropping the appended label.
                    if (((DynamicJson)parsedJson).GetDynamicMemberNames().Contains("oem_servicename"))
                    {
                        PRODUCT_SERVICE_NAME = parsedJson.oem_servicename;
                        logger.trace(@"oem_servicename：" + parsedJson.oem_servicename);
                    }
                    if (((DynamicJson)parsedJson).GetDynamicMemberNames().Contains("oem_agentname"))
                    {
                        AGENT_NAME = parsedJson.oem_agentname;
                        COPYRIGHT = @"Copyright @ " + COMPANY_NAME + ". 2019 All Rights Reseved.";
                        logger.trace(@"oem_agentname：" + parsedJson.oem_agentname);
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure, such as unreadable JSON, is only logged; fields already changed
                // before the failure keep their new values.
                this.logger.error(e);
            }
        }

    }
}
