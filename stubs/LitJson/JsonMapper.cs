// Stand-in for LitJson's JsonMapper: object <-> JSON text over public fields and properties, done by System.Text.Json.
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), Options);
        }

        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
