// Stand-in for the SimpleJson library: JSON objects (keys in order) and arrays, parsed and written
// through System.Text.Json.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
    public class JsonObject : OrderedDictionary<string, object>
    {
        public override string ToString() { return SimpleJson.SerializeObject(this); }
    }

    public class JsonArray : List<object>
    {
        public override string ToString() { return SimpleJson.SerializeObject(this); }
    }

    public static class SimpleJson
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string SerializeObject(object json)
        {
            return JsonSerializer.Serialize(json, options);
        }

        // Integers come as long, other numbers as double.
        public static object DeserializeObject(string json)
        {
            // Malformed JSON throws JsonException from System.Text.Json here, whereas SimpleJson
            // itself throws SerializationException.
            using (JsonDocument d = JsonDocument.Parse(json))
            {
                return Read(d.RootElement);
            }
        }

        static object Read(JsonElement e)
        {
            long l;
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject o = new JsonObject();
                    foreach (JsonProperty p in e.EnumerateObject()) { o[p.Name] = Read(p.Value); }
                    return o;
                case JsonValueKind.Array:
                    JsonArray a = new JsonArray();
                    foreach (JsonElement x in e.EnumerateArray()) { a.Add(Read(x)); }
                    return a;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
