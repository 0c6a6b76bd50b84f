/*
 * Holds the user-facing message texts and the identifiers as mutable static strings, which the
 * constructor may rewrite from a JSON file in a "_brarezo" folder next to the program folder.
 * Constructing a Label reads that file through File and Json. When both "usename" and "uselabel"
 * are present, it appends them to the check name, the pipe name and the two product names, then
 * rebuilds every message that embeds those names. Code that reads these fields sees the customised
 * values only after a Label has been constructed.
 */
using Codeplex.Data;
using System;
using System.Linq;

namespace zalravex
{
    class Label
    {
        /// <summary>
        /// Set from Logger.getInstance in the constructor and used for trace output and for logging
        /// caught exceptions.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// The constructor appends the configured "usename" to this value, so installs configured
        /// with different names end up with different values.
        /// </summary>
        public static string CHECK_NAME = "QUAUpdClient";
        public static string SOLUTION_NAME = "Qanat Universe Agent";
        public static string SOLUTION_NAME_UPDATER = "Qanat Universe Agent Updater";
        public static string COPYRIGHT = "Copyright @ Sample Works Inc. 2019 All Rights Reseved.";
        public static string UPDATE_MESSAGE_TITLE = "Qanat Universe エージェントアップデートのお知らせ";
        public static string UPDATE_MESSAGE = "新しいバージョンのプログラムがリリースされました。メニューのアップデートから新しいプログラムの情報を確認することができます。";

        /// <summary>
        /// Computed once at static initialisation from the default updater name. The constructor
        /// repeats this exact expression after renaming, so any new name-based message needs to be
        /// added in both places.
        /// </summary>
        public static string UPDATER_STAR = SOLUTION_NAME_UPDATER + "を起動しました。";
        public static string DOUBLE_STARTUP_ERR = SOLUTION_NAME_UPDATER + "は既に起動されています。";
        public static string COPY_TO_CLIPBOARD = "クリップボードにコピーしました。";
        public static string UNEXPECTED_ERR = "予期しないエラーが発生しました。";

        public static string CONFIGFILE_AGENT_SUCCESS = SOLUTION_NAME + "の設定ファイルの読み込みに成功しました。";
        public static string CONFIGFILE_UPDATER_SUCCESS = SOLUTION_NAME_UPDATER + "の設定ファイルの読み込みに成功しました。";
        public static string CONFIGFILE_ERR = "設定ファイルの読み込み中にエラーが発生しました。\r\n";
        public static string CONFIGFILE_ERR_FILE_NOTFOUND = "設定ファイルが存在するかご確認ください。\r\n存在する場合、フォルダまたはファイルのアクセス権をご確認ください。\r\n存在しない場合、プログラムを再インストールしてもう一度アップデートをお試しください。";
        public static string CONFIGFILE_ERR_NOTJSON = "設定ファイルがJSON形式ではありません。\r\n";
        public static string CONFIGFILE_ERR_JSONPARAM = "設定ファイルのパラメーターに誤りがあります。\r\n";
        public static string CONFIGFILE_ERR_JSON = "設定ファイルをバックアップした後にプログラムを再インストールしてもう一度アップデートをお試しください。";
        public static string UPDATE_CONFIG_UPDATER_SUCCESS = SOLUTION_NAME_UPDATER + "の設定を変更しました。";
        public static string UPDATE_CONFIG_UPDATER_ERR = SOLUTION_NAME_UPDATER + "の設定変更中にエラーが発生しました。\r\nもう一度設定の変更をお試しください。";

        public static string AGENT_UPDATE_SUCCESS = "プログラムのアップデートが完了しました。";
        public static string AGENT_VERSION_ERR = "ご利用されているプログラムのバージョン取得中にエラーが発生しました。\r\n";
        public static string AGENT_VERSION_ERR_SUB = "プログラムを再インストールしてもう一度アップデートをお試しください。";

        public static string AGENT_VERSION_TRACE_JAR = SOLUTION_NAME + "(jarファイル名：バージョン)";

        public static string AGENT_KILL_ERR = "プログラムの停止中にエラーが発生しました。\r\n";
        public static string AGENT_KILL_ERR_UPDATE = "ご利用している端末を再起動した後にもう一度アップデートをお試しください。";

        public static string AGENT_BACKUP_ERR = "プログラムのバックアップ中にエラーが発生しました。\r\n";
        public static string AGENT_BACKUP_ERR_SAMENAMEFOLDER = "フォルダの削除またはリネームした後にもう一度アップデートをお試しください。";
        public static string AGENT_BACKUP_ERR_AUTHRITY = "ファルダまたはファイルのアクセス権限を確認した後にもう一度アップデートをお試しください。";

        public static string AGENT_DOWNLOAD_ERR = "更新プログラムのダウンロード中にエラーが発生しました。";
        public static string AGENT_DOWNLOAD_ERR_FiLE_BROKEN = "ダウンロードしたファイルが破損しています。";
        public static string AGENT_DOWNLOAD_ERR_ = "時間をあけてからもう一度アップデートをお試しください。";

        public static string AGENT_THAW_ERR = "更新プログラムの適応中にエラーが発生しました。\r\n";
        public static string AGENT_THAW_ERR_SAMENAMEFOLDER = "フォルダの削除またはリネームした後にもう一度アップデートをお試しください。";
        public static string AGENT_THAW_ERR_AUTHRITY = "ファルダまたはファイルのアクセス権限を確認した後にもう一度アップデートをお試しください。";

        public static string AGENT_SETTING_ERR = "設定ファイルの引継ぎ中にエラーが発生しました。\r\n";
        public static string AGENT_SETTING_SUCCESS = SOLUTION_NAME + "の設定ファイルを引き継ぎました。";
        public static string AGENT_SETTING_ERR_NOTJSON = "設定ファイルがJSON形式ではありません。\r\n";
        public static string AGENT_SETTING_ERR_JSONPARAM = "設定ファイルのパラメーターに誤りがあります。\r\n";
        public static string AGENT_SETTING_ERR_JSON = "時間をあけてからもう一度アップデートをお試しください";

        public static string AGENT_START_ERR = "プログラムの起動中にエラーが発生しました。\r\n";
        public static string AGENT_ROLLBACK_SUCCESS = "プログラムのロールバックが完了しました。";

        /// <summary>
        /// Like CHECK_NAME, this gets "usename" appended, so each configured name gets its own pipe
        /// name.
        /// </summary>
        public static string PIPE_NAME = "QUAUpdService147faf54-1933-4479-a383-f54312070be2";

        /// <summary>
        /// Reads the optional config and adjusts the statics. A missing file leaves every default
        /// in place.
        /// </summary>
        public Label()
        {
            try
            {
                // Assigned before any file work so that the catch block can log failures from the
                // steps after it.
                logger = Logger.getInstance();

                // BaseDirectory ends with a separator, so the inner GetParent yields the updater
                // folder itself and the outer one its parent; the config lives in a sibling
                // "_brarezo" folder.
                string parentOfUpdaterFolder = System.IO.Directory.GetParent(System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName).FullName;

                File file = new zalravex.File();
                // The path is joined with a literal backslash, so it assumes Windows path
                // separators.
                string readUpdaterConfigPath = parentOfUpdaterFolder + @"\_brarezo\_brarezo.json";

                // If the check fails, the whole block is skipped and no field changes.
                if (file.CheckFile(readUpdaterConfigPath))
                {
                    string readUpdaterConfigBuffer = file.read(readUpdaterConfigPath);
                    Json json = new zalravex.Json();
                    // The parsed object is used dynamically. Each key is tested through
                    // GetDynamicMemberNames before its value is read.
                    var jsonObject = json.parse(readUpdaterConfigBuffer);

                    // Renaming needs both keys. If only one is present, nothing is renamed.
                    if (((DynamicJson)jsonObject).GetDynamicMemberNames().Contains("usename"))
                    {
                        if (((DynamicJson)jsonObject).GetDynamicMemberNames().Contains("uselabel"))
                        {
                            // Example: with usename "X" and uselabel "Y", CHECK_NAME becomes
                            // "QUAUpdClientX". The product names gain a suffix "（Y）" in full-width
                            // parentheses.
                            CHECK_NAME = CHECK_NAME + jsonObject.usename;
                            SOLUTION_NAME = SOLUTION_NAME + "（" + jsonObject.uselabel + "）";
                            PIPE_NAME = PIPE_NAME + jsonObject.usename;
                            SOLUTION_NAME_UPDATER = SOLUTION_NAME_UPDATER + "（" + jsonObject.uselabel + "）";
                            // These lines rebuild the derived messages from the renamed values,
                            // because their static initialisers already ran with the default
                            // names. The texts must stay identical to the initialisers above.
                            UPDATER_STAR = SOLUTION_NAME_UPDATER + "を起動しました。";
                            DOUBLE_STARTUP_ERR = SOLUTION_NAME_UPDATER + "は既に起動されています。";
                            CONFIGFILE_AGENT_SUCCESS = SOLUTION_NAME + "の設定ファイルの読み込みに成功しました。";
                            CONFIGFILE_UPDATER_SUCCESS = SOLUTION_NAME_UPDATER + "の設定ファイルの読み込みに成功しました。";
                            UPDATE_CONFIG_UPDATER_SUCCESS = SOLUTION_NAME_UPDATER + "の設定を変更しました。";
                            UPDATE_CONFIG_UPDATER_ERR = SOLUTION_NAME_UPDATER + "の設定変更中にエラーが発生しました。\r\nもう一度設定の変更をお試しください。";
                            AGENT_VERSION_TRACE_JAR = SOLUTION_NAME + "(jarファイル名：バージョン)";
                            AGENT_SETTING_SUCCESS = SOLUTION_NAME + "の設定ファイルを引き継ぎました。";
                            logger.trace(jsonObject.usename);
                        }
                    }

                    // The company and service names are only logged. No field stores them.
                    if (((DynamicJson)jsonObject).GetDynamicMemberNames().Contains("oem_companyname"))
                    {
                        logger.trace("oem_companyname：" + jsonObject.oem_companyname);
                    }

                    if (((DynamicJson)jsonObject).GetDynamicMemberNames().Contains("oem_servicename"))
                    {
                        logger.trace("oem_servicename：" + jsonObject.oem_servicename);

                    }

                    if (((DynamicJson)jsonObject).GetDynamicMemberNames().Contains("oem_agentname"))
                    {
                        COPYRIGHT = "Copyright @ " + jsonObject.oem_agentname + ". 2019 All Rights Reseved.";
                        logger.trace("oem_agentname：" + jsonObject.oem_agentname);
                    }
                }
           }
           catch(Exception ex)
            {
                // Errors from reading or parsing the file, and from dynamic member access, are
                // logged and not rethrown. Any fields changed before the failure keep their new
                // values.
                logger.error(ex);
            }
        }
    }
}
