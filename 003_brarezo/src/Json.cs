/*
 * Parses, reformats and builds JSON text: DynamicJson parses input into a dynamic object and
 * builds response objects, while Newtonsoft.Json re-serializes text with indentation. The response
 * builder writes status, message and an optional data object.
 */
using System;
using System.Collections.Generic;

namespace brarezo
{
    internal class Json
    {
        private Logger logger;
        public Json()
        {
            logger = Logger.getInstance();
        }
        public dynamic parse(string jsonstr)
        {
            try
            {
                return Codeplex.Data.DynamicJson.Parse(jsonstr);
            }
            catch(System.Xml.XmlException e)
            {
                throw e;
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        public string FormatJson(string jsonstr)
        {
            try
            {
                // Parsing into untyped tokens and serializing them again keeps the content but
                // changes the layout, so a one-line object comes back spread over several indented
                // lines.
                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonstr);
                return Newtonsoft.Json.JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
            }
            catch(Newtonsoft.Json.JsonSerializationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
            
           
        }
        public string makeResponseJson(string status,string message,Dictionary<string,string>datas)
        {
            try
            {
                dynamic obj = new Codeplex.Data.DynamicJson();
                obj.status = status;
                obj.message = message;

                // With null datas no data member is added, so the result holds only status and
                // message.
                if (datas != null)
                {
                    obj.data  = new object();
                    foreach (KeyValuePair<string, string> data in datas)
                    {
                        obj.data[data.Key] = data.Value;
                    }
                    // These label keys are written after the caller's entries, so they replace any
                    // caller value with the same key.
                    obj.data["dialogTitle"] = Label.AGENT_NAME;
                    obj.data["copyRight"] = Label.COPYRIGHT;
                    obj.data["agentName"] = Label.PRODUCT_SERVICE_NAME;

                }


                // Serializes the dynamic object to JSON text.
                return obj.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            
        }
    }
}
