/*
 * Reads and writes JSON with ServiceStack.Text, wrapping each call in a temporary configuration
 * scope.
 */
using ServiceStack.Text;

namespace DotNet.Utilities
{
    /// <summary>
    /// JSON 序列化：与项目其余部分一样用 ServiceStack.Text。名称宽松匹配（formatted_address 读入 FormattedAddress），
    /// 含公共字段，数字可读入字符串，日期按项目写入的格式读取
    /// </summary>
    public static class JsonUtilities
    {
        /// <summary>
        /// 空文本（如不存在的键）给出 default(T)
        /// </summary>
        public static T FastFromJson<T>(string json)
        {
            // The scope is disposed as soon as the call returns, so the lenient settings apply
            // only to this call and not to other ServiceStack.Text use.
            using (LenientScope())
            {
                return JsonSerializer.DeserializeFromString<T>(json);
            }
        }

        public static string FastToJson(object value)
        {
            using (LenientScope())
            {
                return JsonSerializer.SerializeToString(value);
            }
        }

        /// <summary>
        /// 读写共用的设置：名称宽松匹配，含公共字段
        /// </summary>
        private static JsConfigScope LenientScope()
        {
            return JsConfig.With(new Config { PropertyConvention = PropertyConvention.Lenient, IncludePublicFields = true });
        }
    }
}
