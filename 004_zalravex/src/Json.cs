/*
 * Wraps two JSON libraries: parse returns a DynamicJson object whose members are read by name, and
 * FormatJson round-trips text through Newtonsoft to pretty-print it with indentation.
 */
using Codeplex.Data;
using Newtonsoft.Json;
using System;
using System.Xml;

namespace zalravex
{
    class Json
    {
        private Logger logger;

        public Json()
        {
            logger = Logger.getInstance();
        }

        /// <summary>
        /// jsonのパースをして、連想配列のインスタンスを返す
        /// </summary>
        /// <param name="jsonstr"></param>
        /// <returns></returns>
        public dynamic parse(string jsonstr)
        {
            try
            {
                // Both catch blocks rethrow, so any parse failure, XmlException included, reaches
                // the caller.
                return DynamicJson.Parse(jsonstr);
            }
            catch(XmlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        ///  jsonをフォーマットして返す
        /// </summary>
        /// <param name="jsonstr"></param>
        /// <returns></returns>
        public string FormatJson(string jsonstr)
        {
            try
            {
                // Deserializing without a target type yields a JToken tree, which SerializeObject
                // writes back indented with the input's key order kept.
                dynamic parsedJson = JsonConvert.DeserializeObject(jsonstr);
                return JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);
            }
            catch(JsonSerializationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
