using System.Collections.Generic;
using System.Text;

using System.IO;

using Newtonsoft.Json;

namespace qua_setting_wiz
{
    /// <summary>
    /// Holds the page list and a target file path; the only instance method shown is private and
    /// called nowhere in this class.
    /// </summary>
    class AgentJsonWriter
    {
        dynamic dynamic_json = null;

        public List<string> listPage = null;

        public string strAgentJsonPath { get; set; }

        /// <summary>
        /// Returns false for a null or empty path, a missing file or an empty file; the parsed
        /// result is not kept.
        /// </summary>
        private bool UpdateAgentJson(string srcpath, string strtgtpath=null)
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
