/*
 * Extension shortcuts that each wrap one LINQ or ServiceStack.Text call, so they can be chained on
 * sequences and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Text;

namespace DotNet.Utilities
{
    /// <summary>
    /// 集合转换、拼接，以及 ServiceStack.Text 的 JSON 序列化
    /// </summary>
    public static class Extensions
    {
        public static TOutput[] ConvertAllX<TInput, TOutput>(this IEnumerable<TInput> source, Func<TInput, TOutput> converter)
        {
            return source.Select(converter).ToArray();
        }

        public static string Join<T>(this IEnumerable<T> source, string separator, Func<T, string> selector)
        {
            // Example: new[] { 1, 2 }.Join(", ", x => x.ToString()) gives "1, 2".
            return string.Join(separator, source.Select(selector));
        }

        public static string SerializeToString<T>(this T value)
        {
            // Uses the global JsConfig settings, not the lenient scope that JsonUtilities applies.
            return JsonSerializer.SerializeToString(value);
        }
    }
}
