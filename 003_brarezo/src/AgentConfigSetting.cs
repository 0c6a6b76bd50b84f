/*
 * Holds the agent settings read from the agent.json file under the install folder, shared through
 * one instance created when the type is first used. The constructor and updaterConfigUpdate both
 * find the install folder from the application base directory, parse the file, and fill the
 * logging, proxy, server and key properties from the first entry of the gate array. Calling
 * updaterConfigUpdate later refreshes that same instance in place. UpdateConfig relies on
 * QUAInstallFolder being set by one of them: it reads the backup and current copies of the file,
 * adds keys from the current copy that the backup lacks through margeJson, and writes the merged
 * backup over the current file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Codeplex.Data;

namespace brarezo
{
    class AgentConfigSetting
    {
        /// <summary>
        /// Built by the static initializer, so the constructor runs once, on first use of the type;
        /// an exception it throws surfaces as a TypeInitializationException at that first access.
        /// </summary>
        private static AgentConfigSetting instance = new AgentConfigSetting();
        private Logger logger;

        /** qua インストールパス */
        public string QUAInstallFolder { get; set; }

        /** ロギングのレベル */
        public string logLeve { get; set; }


        /** QUA Serverのドメイン */
        public string baseURL { get; set; }
        /** プロキシサーバホスト */
        public string proxyHost { get; set; }
        /** プロキシサーバポート */
        public string proxyPort { get; set; }
        /** プロキシサーバユーザーID */
        public string proxyUser { get; set; }
        /** プロキシサーバパスワード */
        public string proxyPass { get; set; }
        // SAAS対応 テナント環境情報追加

        /** APIキー */
        public string apiKey { get; set; }


        /// <summary>
        /// Reads the file in the same way as updaterConfigUpdate but without trace logging; only
        /// gate[0] is used even if the file lists more gates.
        /// </summary>
        public AgentConfigSetting()
        {
            try
            {
                logger = Logger.getInstance();

                File configfile = new File();

                // BaseDirectory ends with a separator on Windows, but not under mono-service.
                string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                // The base directory now always ends in a separator, so the first GetParent
                // returns the directory itself and the second goes up one level; for example
                // "/opt/agent/bin" becomes "/opt/agent/bin/", then "/opt/agent/bin", then
                // "/opt/agent".
                QUAInstallFolder = System.IO.Directory.GetParent(System.IO.Directory.GetParent(baseDir).FullName).FullName;
                string srcConfig = QUAInstallFolder + @"\_qua\qua\agent.json";

                string txt = configfile.read(srcConfig);
                Json json = new Json();
                dynamic mdJson = json.parse(txt);

                /** ロギングのレベル */
                logLeve = mdJson.logLevel;
                /** プロキシサーバホスト */
                proxyHost=mdJson.gate[0].proxyHost;
                // Proxy host and port are read unconditionally, unlike user, password and key,
                // which are optional members.
                proxyPort = mdJson.gate[0].proxyPort;
                // Reset first so that a key missing from the file leaves null rather than a value
                // from an earlier read.
                proxyUser = null;
                proxyPass = null;

                // Converting gate[0] to DynamicJson exposes its member names, so presence can be
                // tested before the member is read.
                DynamicJson dJson = mdJson.gate[0];
                string[] arr = dJson.GetDynamicMemberNames().ToArray<string>(); //GetDynamicMemberNames()を使って配列実体を取得します。
                if (arr.Contains("proxyUser"))
                    proxyUser = mdJson.gate[0].proxyUser;

                arr = dJson.GetDynamicMemberNames().ToArray<string>(); //GetDynamicMemberNames()を使って配列実体を取得します。
                if (arr.Contains("proxyPass"))
                    proxyPass = mdJson.gate[0].proxyPass;

                /** QUA Serverのドメイン */
                baseURL = mdJson.gate[0].baseURL; 
                //末尾が/で終わっていた場合の補正 AGENTTOOLASPJ-109
                if (baseURL.EndsWith("/"))
                {
                    // Removes one trailing slash only, so "host:8080/" becomes "host:8080", while
                    // "host//" keeps one slash.
                    baseURL = baseURL.Substring(0, baseURL.Length - 1);
                }

                /** APIキー */
                apiKey = null;
                dJson = mdJson.gate[0];
                arr = dJson.GetDynamicMemberNames().ToArray<string>(); //GetDynamicMemberNames()を使って配列実体を取得します。
                if (arr.Contains("apiKey"))
                    apiKey = mdJson.gate[0].apiKey;
               
            }
            catch (System.IO.FileNotFoundException e)
            {
                logger.error(e);

                // Each catch block logs the exception and then throws it again, so callers still
                // see the failure.
                throw e;
            }
            catch (System.Xml.XmlException e)
            {
                logger.error(e);

                throw e;
            }
            catch (Exception e)
            {
                logger.error(e);

                throw e;
            }

        }

        /// <summary>
        /// Returns the instance created at type load; it never reads the file again, so
        /// updaterConfigUpdate must be called for fresh values.
        /// </summary>
        public static AgentConfigSetting getInstance()
        {
            return instance;
        }

        /**
         * 自身のconfigファイルを更新する。
         * agent.jsonをassemblyファイル格納から読み込む
         */
        public void updaterConfigUpdate()
        {

            try
            {
                File configfile = new File();

                // BaseDirectory ends with a separator on Windows, but not under mono-service.
                string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                QUAInstallFolder = System.IO.Directory.GetParent(System.IO.Directory.GetParent(baseDir).FullName).FullName;
                string srcConfig = QUAInstallFolder + @"\_qua\qua\agent.json";

                string txt = configfile.read(srcConfig);
                Json json = new Json();
                dynamic mdJson = json.parse(txt);

                // Apart from these trace lines, the steps match the constructor, so the two must
                // change together to stay consistent.
                logger.trace("updater config update");

                /** ロギングのレベル */
               
                logLeve = mdJson.logLevel;
                logger.trace("logLevel:" + logLeve);
                /** プロキシサーバホスト */
                proxyHost = mdJson.gate[0].proxyHost;
                logger.trace("proxyHost:" + proxyHost);

                /** プロキシサーバポート */
                proxyPort = mdJson.gate[0].proxyPort;

                logger.trace("proxyPort:" + proxyPort);


                // Cleared before the presence checks so that removing a key from the file clears
                // the property on the next refresh.
                proxyUser = null;
                proxyPass = null;

                DynamicJson dJson = mdJson.gate[0];
                string[] arr = dJson.GetDynamicMemberNames().ToArray<string>(); //GetDynamicMemberNames()を使って配列実体を取得します。
                if (arr.Contains("proxyUser"))
                {
                    proxyUser = mdJson.gate[0].proxyUser;
                    logger.trace("proxyUser:" + proxyUser);

                }

                arr = dJson.GetDynamicMemberNames().ToArray<string>(); //GetDynamicMemberNames()を使って配列実体を取得します。
                if (arr.Contains("proxyPass"))
                {
                    proxyPass = mdJson.gate[0].proxyPass;
                    // The password value is never written to the log, only a mask; the API key
                    // below is treated the same way.
                    logger.trace("proxyPass:********");
                }

                /** QUA Serverのドメイン */
                baseURL = mdJson.gate[0].baseURL;
                //末尾が/で終わっていた場合の補正 AGENTTOOLASPJ-109
                if (baseURL.EndsWith("/"))
                {
                    baseURL = baseURL.Substring(0, baseURL.Length - 1);
                }
                logger.trace("baseURL:" + baseURL);

                /** APIキー */
                apiKey = null;
                dJson = mdJson.gate[0];
                arr = dJson.GetDynamicMemberNames().ToArray<string>(); //GetDynamicMemberNames()を使って配列実体を取得します。
                if (arr.Contains("apiKey"))
                {
                    apiKey = mdJson.gate[0].apiKey;
                    logger.trace("apiKey:********");
                }

            }
            catch (System.IO.FileNotFoundException e)
            {
                logger.error(e);

                throw e;
            }
            catch (System.Xml.XmlException e)
            {
                logger.error(e);

                throw e;
            }
            catch (Exception e)
            {
                logger.error(e);

                throw e;
            }
        }

        /**
         * バックアップフォルダから現在のconfigファイルに更新する。
         */
        public void UpdateConfig()
        {

            try
            {
                DynamicJson objRes = new DynamicJson();

                File curfile = new File();
                // バックアップのconfig
                Json json = new Json();
                // Uses the folder set by the constructor or updaterConfigUpdate, so the property
                // must already hold the install path.
                string srcConfig = QUAInstallFolder + @"\_qua_backup\qua\agent.json";
                string txt = curfile.read(srcConfig);
                dynamic bData = json.parse(txt);
                // 現在のconfig
                string destConfig = QUAInstallFolder + @"\_qua\qua\agent.json";
                txt = curfile.read(destConfig);
                // The same Json instance parses both files; bData is the backup and receives the
                // merge, and cData is the current file and is only read.
                dynamic cData = json.parse(txt);

                // 部分メージ
                margeJson(bData, cData, "");
                // ファイル上書き
                curfile.writeConfig(destConfig, json.FormatJson(bData.ToString()));
            }
            catch (System.IO.FileNotFoundException e)
            {
                logger.error(e);

                throw e;
            }
            catch (System.Xml.XmlException e)
            {
                logger.error(e);

                throw e;
            }
            catch (Exception e)
            {
                logger.error(e);

                throw e;
            }
        }

        /**
         * jsonをの部分更新する。
         */

        private void margeJson(DynamicJson userJson, DynamicJson baseJson,string keys)
        {

            // Recursively copies into userJson (the backup) whatever baseJson (the current file)
            // has and userJson lacks, keeping userJson's existing scalar values. keys is the name
            // of the member being merged, and it picks how array elements are matched. For
            // example, current {"logLevel":"info","newKey":1} with backup {"logLevel":"debug"}
            // leaves the backup as {"logLevel":"debug","newKey":1}.
            try
            {
                DynamicJson dJson;

                // For arrays, each object element of the backup is paired with one element of the
                // current array by position. Arrays under any other key name, and scalar elements,
                // are left unmerged.
                if (baseJson.IsArray)
                {
                    foreach (dynamic newValue in (dynamic)userJson)
                    {
                        if (newValue.GetType() == typeof(DynamicJson))
                        {
                            if (keys == "LocalRequest")
                            {
                                // Requester entries are matched by the ending of their class name,
                                // so the current LocalRequest array must keep the JDBC, file and
                                // HTTP entries at indexes 0, 1 and 2.
                                if (newValue["requesterClassName"].LastIndexOf(".CommonJDBCRequester") != -1)
                                {
                                    Console.WriteLine(".CommonJDBCRequester");

                                    margeJson(newValue, ((dynamic)baseJson)[0], keys);
                                }
                                else if (newValue["requesterClassName"].LastIndexOf(".FileRequester") != -1)
                                {
                                    Console.WriteLine(".FileRequester");
                                    margeJson(newValue, ((dynamic)baseJson)[1], keys);
                                }
                                else
                                {
                                    // Any requester whose class name matches neither earlier
                                    // suffix is merged with index 2.
                                    Console.WriteLine(".http.HttpRequester");
                                    margeJson(newValue, ((dynamic)baseJson)[2], keys);

                                }
                            }
                            else if (keys == "gate")
                            {
                                // Every backup element under gate or replaceKeywords is merged
                                // with the first current element only.
                                margeJson(newValue, ((dynamic)baseJson)[0], keys);
                            }
                            else if (keys == "replaceKeywords")
                            {
                                margeJson(newValue, ((dynamic)baseJson)[0], keys);
                            }

                        }
                    }


                }
                else
                {
                    // Walks the current object's keys only, so keys found only in the backup are
                    // kept untouched.
                    foreach (String baseKey in baseJson.GetDynamicMemberNames())
                    {
                        object baseValue = ((dynamic)baseJson)[baseKey];
                        // Nested objects and arrays are DynamicJson values; other values are
                        // scalars and are handled in the last branch.
                        if (typeof(DynamicJson) == baseValue.GetType())
                        {
                            // When both sides have the member, recursion passes its name as keys
                            // so arrays under it can choose their matching rule.
                            if (userJson.IsDefined(baseKey))
                            {
                                Console.WriteLine(baseKey);
                                margeJson(((dynamic)userJson)[baseKey], ((dynamic)baseJson)[baseKey], baseKey);
                            }
                            else
                            {
                                dJson = ((dynamic)baseJson)[baseKey];
                                // A member missing from the backup is copied one level deep: a new
                                // object gets each of the current object's members assigned.
                                if (dJson.IsObject)
                                {
                                    ((dynamic)userJson)[baseKey] = new Object();
                                    foreach (string jsonkey in ((DynamicJson)((dynamic)baseJson)[baseKey]).GetDynamicMemberNames())
                                    {
                                        ((dynamic)userJson)[baseKey][jsonkey] = ((dynamic)baseJson)[baseKey][jsonkey];
                                    }
                                }
                                else if (dJson.IsArray)
                                {
                                    // buf gathers scalar elements, i tracks the position in the
                                    // current array, and ck records whether any scalar was seen.
                                    List<object> buf = new List<object>();
                                    int i = 0;
                                    bool ck = false;
                                    foreach (object value in ((dynamic)baseJson)[baseKey])
                                    {
                                        if (value.GetType() == typeof(DynamicJson))
                                        {
                                            // The list is created on the first element only, so
                                            // later object elements are added to that same list.
                                            if (i == 0)
                                                ((dynamic)userJson)[baseKey] = new List<object>();

                                            ((dynamic)userJson)[baseKey][i] = new Object();
                                            foreach (string jsonkey in ((DynamicJson)((dynamic)baseJson)[baseKey][i]).GetDynamicMemberNames())
                                            {
                                                ((dynamic)userJson)[baseKey][i][jsonkey] = ((dynamic)baseJson)[baseKey][i][jsonkey];
                                            }
                                        }
                                        else
                                        {
                                            // A scalar element marks the array for replacement by
                                            // buf after the loop.
                                            ck = true;
                                            buf.Add(value);
                                        }
                                        i++;
                                    }
                                    // If any scalar was found, the whole backup member becomes
                                    // buf, which holds the scalars alone, in their original order.
                                    if (ck)
                                    {
                                        ((dynamic)userJson)[baseKey] = buf;
                                    }
                                }
                            }
                        }
                        else {

                            // A scalar already present in the backup wins; only missing ones are
                            // copied from the current file.
                            if (!userJson.IsDefined(baseKey))
                            {
                                ((dynamic)userJson)[baseKey] = baseValue;

                                Console.WriteLine("no defined");
                            }

                            Console.WriteLine(baseKey);
 
                        }
                    }
                }

            }
            catch (System.IO.FileNotFoundException e)
            {
                logger.error(e);

                throw e;
            }
            catch (System.Xml.XmlException e)
            {
                logger.error(e);

                throw e;
            }
            catch (Exception e)
            {
                logger.error(e);

                throw e;
            }

        }
    }
}
