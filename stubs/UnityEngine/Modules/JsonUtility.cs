// Stand-in for Unity's JsonUtility: the public instance fields of an object, as JSON, via System.Text.Json; properties are not serialized.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        // Keeps only fields, as Unity's serializer does (also drops [NonSerialized] ones).
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                var f = info.Properties[i].AttributeProvider as FieldInfo;
                if (f == null || (f.Attributes & FieldAttributes.NotSerialized) != 0) info.Properties.RemoveAt(i);
            }
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options);
    }
}
