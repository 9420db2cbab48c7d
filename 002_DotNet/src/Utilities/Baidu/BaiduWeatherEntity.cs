/*
 * Weather reply that BaiduWeatherUtilities deserializes: error and status values, a date, and a
 * results array. Each result gives the current city, a PM2.5 value, a set of tips and day-by-day
 * weather entries.
 */
namespace DotNet.Utilities.Baidu
{
    /// <summary>
    /// 服务主体
    /// </summary>
    public class BaiduWeatherEntity
    {
        public int error { get; set; }

        public string status { get; set; }

        public string date { get; set; }

        public Result[] results { get; set; }

        /// <summary>
        /// 提示
        /// </summary>
        public class Index2
        {
            /// <summary>
            /// One tip entry; title and des hold the heading and descriptive text.
            /// </summary>
            public string title { get; set; }
            public string zs { get; set; }
            public string tipt { get; set; }
            public string des { get; set; }
        }

        /// <summary>
        /// 结果
        /// </summary>
        public class Result
        {
            public string currentCity { get; set; }

            /// <summary>
            /// Kept as a string, so it must be parsed before any numeric use.
            /// </summary>
            public string pm25 { get; set; }

            public Index2[] index { get; set; }

            /// <summary>
            /// Each WeatherData gives one date with day and night icon URLs, weather, wind and
            /// temperature, all as strings.
            /// </summary>
            public WeatherData[] weather_data { get; set; }
        }

        /// <summary>
        /// 天气
        /// </summary>
        public class WeatherData
        {
            public string date { get; set; }
            public string dayPictureUrl { get; set; }
            public string nightPictureUrl { get; set; }
            public string weather { get; set; }
            public string wind { get; set; }
            public string temperature { get; set; }
        }
    }
}
