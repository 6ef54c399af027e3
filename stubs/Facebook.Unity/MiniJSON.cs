// Plain stand-in for the Facebook SDK's Facebook.MiniJSON (the Facebook service is not reachable here): JSON text to
// and from Dictionary<string, object> / List<object> / string / long / double / bool, over Newtonsoft.Json.
// Like the SDK, Deserialize answers null for text that is not JSON.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    var token = JToken.ReadFrom(reader);
                    return reader.Read() ? null : ToPlain(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        private static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in o.Properties()) dict[p.Name] = ToPlain(p.Value);
                    return dict;
                case JArray a:
                    var list = new List<object>();
                    foreach (var item in a) list.Add(ToPlain(item));
                    return list;
                case JValue v:
                    return v.Type == JTokenType.Integer && !(v.Value is long) ? (object)(double)v : v.Value;
                default:
                    return null;
            }
        }
    }
}
