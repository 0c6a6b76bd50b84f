/*
 * Loads the settings window's state in the constructor. The product title may carry a brand label.
 * The panels to show come from jsonrw.json. From agent.json it takes the agent id and key, plus
 * the root folder and auth path of the first file and http LocalRequest entries. WriteAgentJson
 * rereads agent.json and writes only those two values back, at the positions found on load. Apply
 * saves, asks the updater to reload, restarts the agent if it was running, and turns any failure
 * into a message string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jsonrw
{
    /// <summary>
    /// Reads agent.json and jsonrw.json beside the exe for the window, and applies its changes.
    /// </summary>
    class MainViewModel
    {
        /** 表示するパネルを切り替える画面側の処理 */
        public Action<List<string>> ViewAction { get; set; }

        /** jsonrw.jsonのuielements：表示するパネル（agentkey, file, http） */
        public List<string> StraUIElements { get; set; }

        /** メッセージボックスのタイトル */
        public string PRODUCT_NAME { get; set; }

        /** 種類（db, file, http）ごとの最初のLocalRequestの位置。ない場合は-1 */
        public Dictionary<string, int> FirstLR { get; set; }

        /// <summary>
        /// Filled by the constructor from agent.json. rootFolder stays null when there is no file
        /// entry, and authPath when there is no http entry; WriteAgentJson writes a null of either
        /// as an empty string.
        /// </summary>
        public string agentId { get; set; }
        public string agentKey { get; set; }
        public string rootFolder { get; set; }
        public string authPath { get; set; }
        public AuthUrlsSetting authUrlsSetting { get; set; }

        private readonly string agentJsonPath;

        /// <summary>
        /// The parameterless form reads the files from the running application's base folder.
        /// </summary>
        public MainViewModel() : this(AppDomain.CurrentDomain.BaseDirectory)
        {
        }

        public MainViewModel(string folder)
        {
            PRODUCT_NAME = "Qanat Universe Agent";
            // agent.json must exist and parse, or the constructor throws later from ReadAgentJson.
            agentJsonPath = Path.Combine(folder, "agent.json");

            // ブランド設定（usenameとuselabelの両方がある場合のみ）
            string brandPath = Path.Combine(folder, "..", "..", "_brarezo", "_brarezo.json");
            // The brand file sits two folders up, under _brarezo. When it is missing, an empty
            // object stands in, so the check below fails and the title stays plain.
            JObject brand = System.IO.File.Exists(brandPath) ? JObject.Parse(System.IO.File.ReadAllText(brandPath, Encoding.UTF8)) : new JObject();
            if (brand["usename"] != null && brand["uselabel"] != null)
            {
                new ServiceInfo((string)brand["usename"]);
                // For example, uselabel "Demo" gives the title "Qanat Universe Agent（Demo）", with
                // full-width parentheses.
                PRODUCT_NAME = PRODUCT_NAME + "（" + (string)brand["uselabel"] + "）";
            }

            string uiPath = Path.Combine(folder, "jsonrw.json");
            // Without jsonrw.json the panel list is empty.
            StraUIElements = System.IO.File.Exists(uiPath) ? JObject.Parse(System.IO.File.ReadAllText(uiPath, Encoding.UTF8))["uielements"].ToObject<List<string>>() : new List<string>();

            JObject agent = ReadAgentJson();
            agentId = (string)agent["agentId"];
            agentKey = (string)agent["agentKey"];
            JArray lr = (JArray)agent["LocalRequest"] ?? new JArray();
            FirstLR = new Dictionary<string, int> { { "db", -1 }, { "file", -1 }, { "http", -1 } };
            // Walking from the end leaves the lowest index of each kind. For example, kinds http,
            // file, http give http 0, file 1 and db -1.
            for (int i = lr.Count - 1; i >= 0; i--)
            {
                FirstLR[KindOf((string)lr[i]["requesterClassName"])] = i;
            }
            if (FirstLR["file"] >= 0)
            {
                rootFolder = (string)lr[FirstLR["file"]]["rootFolder"];
            }
            if (FirstLR["http"] >= 0)
            {
                authPath = (string)lr[FirstLR["http"]]["authPath"];
                // "*" in the file means all URLs. The text is then cleared, so authPath only ever
                // holds a specific path.
                authUrlsSetting = authPath == "*" ? AuthUrlsSetting.ALL : AuthUrlsSetting.SPECIFY;
                if (authUrlsSetting == AuthUrlsSetting.ALL)
                {
                    authPath = "";
                }
            }
        }

        /// <summary>
        /// The kind of a requester, by the suffix of its class name as the updater's margeJson reads it.
        /// </summary>
        private static string KindOf(string requesterClassName)
        {
            // LastIndexOf != -1 only tests that the text occurs anywhere in the name. A null name,
            // or one with neither text, counts as http.
            if (requesterClassName != null && requesterClassName.LastIndexOf(".CommonJDBCRequester") != -1) return "db";
            if (requesterClassName != null && requesterClassName.LastIndexOf(".FileRequester") != -1) return "file";
            return "http";
        }

        private JObject ReadAgentJson()
        {
            return JObject.Parse(System.IO.File.ReadAllText(agentJsonPath, Encoding.UTF8));
        }

        /// <summary>
        /// Writes the root folder and the http choice into agent.json.
        /// </summary>
        public void WriteAgentJson()
        {
            // Rereading instead of reusing the loaded object keeps other changes made to
            // agent.json since load. The indexes, though, are still those found at load.
            JObject agent = ReadAgentJson();
            if (FirstLR["file"] >= 0)
            {
                agent["LocalRequest"][FirstLR["file"]]["rootFolder"] = rootFolder ?? "";
            }
            if (FirstLR["http"] >= 0)
            {
                // ALL is written back as "*", reversing the constructor's mapping.
                agent["LocalRequest"][FirstLR["http"]]["authPath"] = authUrlsSetting == AuthUrlsSetting.ALL ? "*" : authPath ?? "";
            }
            // UTF8Encoding(false) writes the file without a byte order mark.
            System.IO.File.WriteAllText(agentJsonPath, agent.ToString(Formatting.Indented), new UTF8Encoding(false));
        }

        /// <summary>
        /// 設定を保存し、アップデーターに再読み込みさせ、エージェントが起動中なら再起動する。
        /// </summary>
        public string Apply()
        {
            try
            {
                WriteAgentJson();
                QuaupdserviceAccesser accesser = new QuaupdserviceAccesser();
                // The file is written before this call, so the reload sees the new values.
                accesser.updaterReloadConfig();
                // The status is read once, after the reload; a stopped agent is left stopped.
                if (accesser.status == ServiceControllerStatus.Running)
                {
                    accesser.agentStop();
                    // Waiting for Stopped keeps the start from being issued while the service is
                    // still stopping.
                    accesser.WaitForStatus(ServiceControllerStatus.Stopped);
                    accesser.agentStart();
                    accesser.WaitForStatus(ServiceControllerStatus.Running);
                }
                return "設定を適用しました。";
            }
            catch (Exception e)
            {
                // Steps that finished before the failure, such as the file write, are not undone.
                return "設定の適用に失敗しました。\n" + e.Message;
            }
        }

        /// <summary>
        /// エージェントが起動していない場合は知らせる。
        /// </summary>
        public void checkqua_and_message()
        {
            try
            {
                if (new QuaupdserviceAccesser().status != ServiceControllerStatus.Running)
                {
                    MessageBox.Show("エージェントが起動していません。", PRODUCT_NAME);
                }
            }
            catch (Exception e)
            {
                // A failure to read the status is shown to the user, not thrown, so the caller
                // carries on.
                MessageBox.Show("エージェントの状態を確認できませんでした。\n" + e.Message, PRODUCT_NAME);
            }
        }
    }
}
