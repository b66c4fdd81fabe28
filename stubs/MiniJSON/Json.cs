// Stand-in for MiniJSON.Json: parses JSON into Dictionary<string, object>/List<object>/long/double/string/bool/null.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) {
                return null;
            }
            try {
                // Nesting past 64 levels gives null here, as JsonDocument's default depth limit
                // throws; MiniJSON sets no depth limit.
                using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true })) {
                    return Convert(doc.RootElement);
                }
            } catch (JsonException) {
                return null;
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind) {
            case JsonValueKind.Object:
                var dict = new Dictionary<string, object>();
                foreach (var p in e.EnumerateObject()) {
                    dict[p.Name] = Convert(p.Value);
                }
                return dict;
            case JsonValueKind.Array:
                var list = new List<object>();
                foreach (var item in e.EnumerateArray()) {
                    list.Add(Convert(item));
                }
                return list;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
            }
        }
    }
}
