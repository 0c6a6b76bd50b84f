// Replacement for the DynamicJson library (namespace Codeplex.Data), which NuGet does not serve.
// Only the members the four parts call; the JSON work is handed on to Newtonsoft.Json.
// Numbers come back as double, strings as string, objects and arrays as DynamicJson; a missing
// member is an error.
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject, IEnumerable
    {
        private readonly JContainer json;

        public DynamicJson() : this(new JObject()) { }

        private DynamicJson(JContainer json)
        {
            this.json = json;
        }

        public static dynamic Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return ToValue(JToken.ReadFrom(reader));
            }
        }

        public bool IsObject { get { return json is JObject; } }
        public bool IsArray { get { return json is JArray; } }

        public bool IsDefined(string name)
        {
            return IsObject && ((JObject)json).ContainsKey(name);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return IsObject ? ((JObject)json).Properties().Select(p => p.Name) : Enumerable.Range(0, json.Count).Select(i => i.ToString());
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return TryGet(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Set(binder.Name, value);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            return TryGet(indexes[0], out result);
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            Set(indexes[0], value);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return json.Children().Select(t => ToValue(t is JProperty ? ((JProperty)t).Value : t)).GetEnumerator();
        }

        public override string ToString()
        {
            return json.ToString(Formatting.None);
        }

        private bool TryGet(object key, out object result)
        {
            JToken token = null;
            if (json is JObject)
            {
                token = ((JObject)json)[key.ToString()];
            }
            else
            {
                int i = System.Convert.ToInt32(key);
                if (i >= 0 && i < json.Count) token = json[i];
            }
            result = token == null ? null : ToValue(token);
            return token != null;
        }

        /// <summary>
        /// Sets a member, or an array element; setting the index just past the end appends.
        /// </summary>
        private void Set(object key, object value)
        {
            JToken token = ToToken(value);
            if (json is JObject)
            {
                json[key.ToString()] = token;
                return;
            }
            int i = System.Convert.ToInt32(key);
            if (i == json.Count) json.Add(token); else json[i] = token;
        }

        private static object ToValue(JToken token)
        {
            if (token is JContainer) return new DynamicJson((JContainer)token);
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return System.Convert.ToDouble(((JValue)token).Value);
                case JTokenType.Boolean:
                    return (bool)token;
                default:
                    return token.ToString();
            }
        }

        private static JToken ToToken(object value)
        {
            if (value == null) return JValue.CreateNull();
            if (value is DynamicJson) return ((DynamicJson)value).json.DeepClone();
            if (value is string || value is bool) return new JValue(value);
            if (value is System.IConvertible)
            {
                double d = System.Convert.ToDouble(value);
                // Whole numbers are written without a fraction, as JSON integers.
                return d == System.Math.Floor(d) && System.Math.Abs(d) < 1e15 ? new JValue((long)d) : new JValue(d);
            }
            if (value is IEnumerable) return new JArray(((IEnumerable)value).Cast<object>().Select(ToToken));
            return new JObject(value.GetType().GetProperties().Select(p => new JProperty(p.Name, ToToken(p.GetValue(value)))));
        }
    }
}
