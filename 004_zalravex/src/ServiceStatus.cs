/*
 * Holds a service reply parsed from JSON into status, message and an optional data field kept as
 * raw JSON text. getDataParam later re-parses that text to pull one member by name. Errors in
 * either step are logged and leave the fields unset or yield an empty string.
 */
using Codeplex.Data;
using System;
using System.Linq;

namespace zalravex
{
    class ServiceStatus
    {
        private Logger logger;

        public string status { get; set; }
        public string message { get; set; }
        public string data { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="jsonstr">jsonの文字列をパースして構造体に格納</param>
        public ServiceStatus(string jsonstr)
        {
            try
            {
                // The logger is fetched first so the catch block below can report a failed parse.
                logger = Logger.getInstance();

                Json json = new Json();
                dynamic d = json.parse(jsonstr);
                
                this.status = d.status;
                this.message = d.message;

                // dataが含まれているかチェック
                if (((DynamicJson)d).GetDynamicMemberNames().Contains("data"))
                {
                    // data keeps its JSON text, such as {"id":3}, so getDataParam can re-parse it
                    // on demand.
                    this.data = ((DynamicJson)d.data).ToString();
                }
            }
            catch (Exception e)
            {
                this.logger.error(e);
                
            }
        }

        /// <summary>
        /// dataパラメータ内の指定フィールドを取り出す
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string getDataParam(string name)
        {
            try
            {
                Json json = new Json();
                dynamic d = json.parse(data);

                foreach (string key in ((DynamicJson)d).GetDynamicMemberNames())
                {
                    if (key == name)
                    {
                        // The first matching top-level key is returned as text, so "id" on
                        // {"id":3} gives "3"; a missing key gives an empty string.
                        return d[key].ToString();
                    }
                }
                return "";
            }
            catch (Exception e)
            {
                this.logger.error(e);
                return "";
            }
        }
    }
}
