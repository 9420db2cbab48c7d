using System.Text.Json;
using System.Text.Json.Serialization;

namespace DotNet.Utilities
{
    /// <summary>
    /// JSON 序列化：读取时不分大小写，含公共字段，数字与字符串可以互读
    /// </summary>
    public static class JsonUtilities
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Converters = { new LenientStringConverter() }
        };

        /// <summary>
        /// 空文本（如不存在的键）给出 default(T)
        /// </summary>
        public static T FastFromJson<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json, Options);
        }

        public static string FastToJson(object value)
        {
            return JsonSerializer.Serialize(value, Options);
        }

        /// <summary>
        /// 字符串属性也接受数字和布尔值，按其 JSON 文本读取
        /// </summary>
        private class LenientStringConverter : JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType == JsonTokenType.String)
                {
                    return reader.GetString();
                }
                using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                {
                    return document.RootElement.ValueKind == JsonValueKind.Null ? null : document.RootElement.GetRawText();
                }
            }

            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value);
            }
        }
    }
}
