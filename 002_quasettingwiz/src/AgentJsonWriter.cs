using System.Collections.Generic;
using System.Text;

using System.IO;

using Newtonsoft.Json;

namespace qua_setting_wiz
{
    /// <summary>
    /// Writes the wizard's answers into agent.json, for the pages in the page list only.
    /// </summary>
    class AgentJsonWriter
    {
        dynamic dynamic_json = null;

        public List<string> listPage = null;

        public string strAgentJsonPath { get; set; }

        /// <summary>
        /// Returns false for a null or empty path, a missing file or an empty file; otherwise
        /// writes the answers of the listed pages to strtgtpath, or back to srcpath.
        /// </summary>
        public bool UpdateAgentJson(MyDataContext mydc, string srcpath, string strtgtpath=null)
        {
            if (srcpath == null || srcpath.Length==0)
            {
                return false;
            }

            if (!File.Exists(srcpath))
            {
                return false;
            }

            StreamReader st = new StreamReader(srcpath, Encoding.GetEncoding("UTF-8"));

            string str = st.ReadToEnd();
            st.Close();

            if (str.Length == 0)
            {
                return false;
            }


            dynamic d = JsonConvert.DeserializeObject(str);

            if (listPage.Contains("agentkey") && mydc.agentkey != null)
            {
                d["agentKey"] = mydc.agentkey;
            }
            foreach (dynamic lr in d["LocalRequest"])
            {
                // 種類はアップデーターのmargeJsonと同じくrequesterClassNameで判断する（JDBC、ファイル、それ以外はhttp）
                string name = (string)lr["requesterClassName"];
                if (name.LastIndexOf(".CommonJDBCRequester") != -1)
                {
                    continue;
                }
                if (name.LastIndexOf(".FileRequester") != -1)
                {
                    if (listPage.Contains("localfile") && mydc.localfile_folderpath != null)
                    {
                        lr["rootFolder"] = mydc.localfile_folderpath;
                    }
                }
                else if (listPage.Contains("localhttp") && mydc.localhttp_authpath != null)
                {
                    lr["authPath"] = mydc.localhttp_authpath;
                }
            }
            dynamic_json = d;

            File.WriteAllText(strtgtpath ?? srcpath, JsonConvert.SerializeObject(d, Formatting.Indented), new UTF8Encoding(false));
            return true;
        }


        /// <summary>
        /// Keeps the given list by reference, so later changes by the caller show through listPage.
        /// </summary>
        public AgentJsonWriter(List<string> list, string path)
        {
            listPage = list;
            strAgentJsonPath = path;
        }
    }
}
