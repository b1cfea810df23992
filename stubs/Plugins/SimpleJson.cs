// Stand-in for the SimpleJson library: parse and write JSON, handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJson
{
    /// <summary>
    /// A JSON object; ToString writes it as JSON.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }

    public static class SimpleJson
    {
        /// <summary>
        /// Objects become JsonObject, arrays List&lt;object&gt;, numbers long or double.
        /// </summary>
        public static object DeserializeObject(string json)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(json));
            reader.DateParseHandling = DateParseHandling.None;
            return Convert(JToken.ReadFrom(reader));
        }

        /// <summary>
        /// Writes public fields and properties.
        /// </summary>
        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json);
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JProperty p in ((JObject)token).Properties())
                        obj[p.Name] = Convert(p.Value);
                    return obj;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken t in (JArray)token)
                        list.Add(Convert(t));
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
