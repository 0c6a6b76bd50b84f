/*
 * Keeps the wizard's page order as id strings and hands out one cached Page instance per page
 * class. The order defaults to welcome, agentkey, finish and is replaced by
 * ParseQuaSettingWizJson. Ids map through id_to_classname to class names, which key the instance
 * cache and build the type name for Activator. Pages call GetNextPage with their own id to move
 * forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

using Newtonsoft.Json;

using System.Windows;
using System.Windows.Controls;

namespace qua_setting_wiz
{
    public class PageOrder
    {
        Dictionary<string, int> idstring_to_order = new Dictionary<string, int>();

        /// <summary>
        /// Must hold a key for every class in page_order, because lookups use the indexer and an
        /// absent key throws; ParseQuaSettingWizJson rebuilds both together.
        /// </summary>
        Dictionary<string, Page> class_to_instance = new Dictionary<string, Page> {
            { "Page_Welcome", null }
            , { "Page_AgentKey", null }
            , { "Page_Finish", null }
        };

        List<string> page_order = new List<string>
        {
             "welcome"
            ,"agentkey"
            ,"finish"
        };

        static Dictionary<string, string> id_to_classname = new Dictionary<string, string>
        { {"welcome","Page_Welcome"}
        ,{"agentkey","Page_AgentKey"}
        ,{"finish","Page_Finish"}
        ,{"localfile","Page_LocalFile"}
        ,{"localhttp","Page_LocalHttp"}
        };

        public PageOrder()
        {
        }
        public string GetLClassNameByIDString(string s)
        {
            return id_to_classname[s];
        }
        public string GetIDStringByIndex(int index)
        {

            if (page_order.Count <= index)
            {
                return null;
            }
            if ( index < 0 )
            {
                return null;
            }

            return page_order[index];
        }
        /// <summary>
        /// Throws when page_order is empty; otherwise creates the first page on the first call and
        /// returns that same object afterwards.
        /// </summary>
        public Page GetFirstPage()
        {
            string cn = id_to_classname[page_order[0]];

            Page page = null;

            page = class_to_instance[cn];

            if (page != null)
            {
                return page;
            }

            page = (Page)Activator.CreateInstance(Type.GetType("qua_setting_wiz." + cn));

            class_to_instance[cn] = page;

            return page;
        }



        public Page GetNextPage(string strCurrentPageIDString)
        {
            int index = page_order.IndexOf(strCurrentPageIDString);

            if (index == -1)
            {
                return null;
            }

            if (page_order.Count <= index + 1)
            {
                return null;
            }
            // With the default order, GetNextPage("agentkey") finds index 1 and returns the cached
            // or new Page_Finish at index 2; the last id or an unknown id gives null.
            index = index + 1;

            string cn = id_to_classname[page_order[index]];

            Page page = null;

            page = class_to_instance[cn];

            if (page != null)
            {
                return page;
            }

            page = (Page)Activator.CreateInstance(Type.GetType("qua_setting_wiz." + cn));

            class_to_instance[cn] = page;

            return page;
        }




        /// <summary>
        /// Replaces the order from the object named order in the JSON file, whose property names
        /// are page ids and whose integer values set the position; returns false for a missing or
        /// empty file or any parse error.
        /// </summary>
        public bool ParseQuaSettingWizJson(string jsonpath)
        {
            if (jsonpath == null || jsonpath.Length == 0)
            {
                return false;
            }

            if (!File.Exists(jsonpath))
            {
                return false;
            }

            StreamReader st = new StreamReader(jsonpath, Encoding.GetEncoding("UTF-8"));

            string str = st.ReadToEnd();
            st.Close();

            if (str.Length == 0)
            {
                return false;
            }

            try
            {
                dynamic d = JsonConvert.DeserializeObject(str);

                idstring_to_order.Clear();
                foreach (dynamic ob in d.order)
                {
                    Console.WriteLine(ob.ToString());
                    idstring_to_order.Add((string)ob.Name, (int)ob.Value.Value);
                }

                page_order.Clear();
                class_to_instance.Clear();
                // Sorts ascending by value, so {"finish":3,"welcome":1,"agentkey":2} becomes
                // welcome, agentkey, finish; an id missing from id_to_classname throws and gives
                // false.
                foreach (KeyValuePair<string, int> pair in idstring_to_order.OrderBy(pair => pair.Value))
                {
                    Console.WriteLine("{0} {1}", pair.Key, pair.Value);
                    page_order.Add(pair.Key);
                    class_to_instance.Add(id_to_classname[pair.Key] , null);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
