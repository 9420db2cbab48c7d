/*
 * Fetches Baidu weather data as BaiduWeatherEntity, either for a location string given directly or
 * for the city an IP lookup service reports for an IP address. Both methods send
 * BaiduMapUtilities.ApiKey, read replies as UTF-8 through one WebClient each, and on any exception
 * log through NLogHelper and return null.
 */
using System;
using System.Net;
using System.Text;

namespace DotNet.Utilities.Baidu
{
    public class BaiduWeatherUtilities
    {
        /// <summary>
        /// ip获取天气
        /// </summary>
        /// <returns></returns>
        public static BaiduWeatherEntity GetWeatherByIP(string ip)
        {
            try
            {
                // Setting Encoding makes DownloadString decode both replies as UTF-8; the same
                // client serves the IP lookup and the weather request.
                using (WebClient client = new WebClient() { Encoding = Encoding.UTF8 })
                {
                    string content = client.DownloadString($"http://ip.taobao.com/service/getIpInfo.php?ip={ip}");
                    var rs = JsonUtilities.FastFromJson<TaoBaoIpEntity>(content);

                    // Weather is asked for only when the IP lookup yields a non-empty city;
                    // otherwise the method falls through to return null.
                    if (rs != null && rs.Data != null && !string.IsNullOrEmpty(rs.Data.City))
                    {
                        // The city name from the IP lookup becomes the location value of the
                        // weather query.
                        var url = "http://api.map.baidu.com/telematics/v3/weather?location=" + rs.Data.City + "&output=json&ak=" + BaiduMapUtilities.ApiKey;
                        content = client.DownloadString(url);
                        var retVal = JsonUtilities.FastFromJson<BaiduWeatherEntity>(content);
                        return retVal;
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.Error(ex, "GetWeatherByIP异常");
                return null;
            }
            return null;
        }

        /// <summary>
        /// 通过经度或纬度查询
        /// </summary>
        /// <param name="name">经度,纬度  北京：116.3964340000,39.9091340000</param>
        /// <returns></returns>
        public static BaiduWeatherEntity GetWeatherByCityOrDistrict(string name)
        {
            BaiduWeatherEntity model = null;
            try
            {
                using (WebClient client = new WebClient() { Encoding = Encoding.UTF8 })
                {
                    // name is placed unchanged in the location parameter, so a place name or a
                    // longitude,latitude pair as in the doc comment can be sent.
                    var url = "http://api.map.baidu.com/telematics/v3/weather?location=" + name + "&output=json&ak=" + BaiduMapUtilities.ApiKey;
                    string content = client.DownloadString(url);
                    model = JsonUtilities.FastFromJson<BaiduWeatherEntity>(content);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.Error(ex, "GetWeatherByCityOrDistrict异常");
            }
            // Stays null when the request or the parse throws.
            return model;
        }
    }
}
