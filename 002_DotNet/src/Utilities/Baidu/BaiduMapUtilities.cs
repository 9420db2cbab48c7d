/*
 * Calls Baidu map web services to turn an address into coordinates, turn coordinates into an
 * address, and convert coordinates from other map systems. Each request method opens its own
 * WebClient, adds the shared static ApiKey where the service needs it, and parses the JSON with
 * JsonUtilities into the entity classes of this namespace. Failure handling differs by method:
 * some catch, log through NLogHelper and return null or an empty dictionary, while others let
 * exceptions reach the caller. Reverse-geocoded addresses also get a fixed set of name corrections
 * before they are returned.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DotNet.Utilities.Baidu
{
    /// <summary>
    /// 百度地图相关操作方法集合
    /// </summary>
    public class BaiduMapUtilities
    {
        /// <summary>
        /// Sent as the ak value by the geocoding, Gaode conversion and weather requests; as a
        /// public static field, assigning it changes the key for all later calls in the process.
        /// </summary>
        public static string ApiKey = "YOUR_BAIDU_API_KEY";
        /// <summary>
        /// Both geocoding methods post to this one endpoint and differ only in sending address for
        /// a forward lookup or location for a reverse lookup.
        /// </summary>
        private const string Url = "http://api.map.baidu.com/geocoder/v2/";

        /// <summary>
        /// 通过地址获取坐标
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns></returns>
        public static BaiduLocation GetByAddress(string address)
        {
            // Any exception, from the network or from parsing, is logged together with the address
            // and turned into a null result.
            try
            {
                using (WebClient client = new WebClient())
                {
                    NameValueCollection nameValue = new NameValueCollection()
                    {
                       {"ak",ApiKey },
                       {"output","json" },
                       {"address",address }
                    };
                    // UploadValues posts the collection as a URL-encoded form body, so the address
                    // needs no manual encoding.
                    byte[] responseByte = client.UploadValues(Url, nameValue);
                    string reString = Encoding.UTF8.GetString(responseByte);
                    if (!string.IsNullOrEmpty(reString))
                    {
                        // The text is first read as the generic envelope only to test Status; a
                        // non-zero status yields null, while a null envelope falls through to the
                        // second parse.
                        var model = JsonUtilities.FastFromJson<BaiduBackEntity>(reString);
                        if (model != null && model.Status != 0)
                        {
                            return null;
                        }
                        // The same string is parsed again, this time into the full location shape.
                        var reEntity = JsonUtilities.FastFromJson<BaiduLocation>(reString);
                        return reEntity;
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.Error(ex, "通过地址获取坐标异常了，请求：address:" + address);
                return null;
            }
            // Reached when the response body is empty.
            return null;
        }

        /// <summary>
        /// 通过坐标获取的对象
        /// </summary>
        /// <param name="latitude">纬度</param>
        /// <param name="longitude">经度</param>
        /// <returns></returns>
        public static BaiduAddressEntity GetByLocation(string latitude, string longitude)
        {
            // No try/catch here, so network and parse exceptions reach the caller.
            using (WebClient client = new WebClient())
            {
                NameValueCollection nameValue = new NameValueCollection()
                {
                    {"ak",ApiKey },
                    {"output","json" },
                    {"pois","0" },
                    {"location",latitude+","+longitude }
                };
                byte[] responseByte = client.UploadValues(Url, nameValue);
                string reString = Encoding.UTF8.GetString(responseByte);
                if (!string.IsNullOrEmpty(reString))
                {
                    var entity = JsonUtilities.FastFromJson<BaiduAddressEntity>(reString);
                    // The corrections below read Result.AddressComponent directly, so they rely on
                    // a zero Status bringing a filled Result.
                    if (entity.Status != 0)
                    {
                        return null;
                    }
                    /*过滤百度不精准的值*/
                    if (!string.IsNullOrEmpty(entity.Result.AddressComponent.Province) && entity.Result.AddressComponent.City == entity.Result.AddressComponent.Province)
                    {
                        entity.Result.AddressComponent.Province = entity.Result.AddressComponent.Province.Substring(0, entity.Result.AddressComponent.Province.Length - 1);
                        return entity;
                    }
                    // Each remaining check matches one exact City and District pair and copies the
                    // concrete place name over the container name; more than one can apply, and
                    // the entity is returned after all of them run.
                    if (entity.Result.AddressComponent.District == "图木舒克市" && entity.Result.AddressComponent.City == "新疆维吾尔自治区直辖县级行政单位")
                    {
                        entity.Result.AddressComponent.City = entity.Result.AddressComponent.District;
                    }
                    // In this case District, not City, is rewritten: District 东莞市市辖区 under City
                    // 东莞市 becomes 东莞市.
                    if (entity.Result.AddressComponent.District == "东莞市市辖区" && entity.Result.AddressComponent.City == "东莞市")
                    {
                        entity.Result.AddressComponent.District = "东莞市";
                    }
                    if (entity.Result.AddressComponent.City == "湖北省直辖县级行政单位" && entity.Result.AddressComponent.District == "仙桃市")
                    {
                        entity.Result.AddressComponent.City = "仙桃市";
                    }
                    if (entity.Result.AddressComponent.City == "湖北省直辖县级行政单位" && entity.Result.AddressComponent.District == "神农架林区")
                    {
                        entity.Result.AddressComponent.City = "神农架林区";
                    }
                    if (entity.Result.AddressComponent.City == "湖北省直辖县级行政单位" && entity.Result.AddressComponent.District == "潜江市")
                    {
                        entity.Result.AddressComponent.City = "潜江市";
                    }
                    if (entity.Result.AddressComponent.City == "河南省直辖县级行政单位" && entity.Result.AddressComponent.District == "济源市")
                    {
                        entity.Result.AddressComponent.City = "济源市";
                    }
                    return entity;
                }
            }
            // Also reached when the response body is empty.
            return null;
        }

        /// <summary>
        /// 转换坐标【谷歌地图】
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> ConvertPointByGoogle(string x, string y)
        {
            var dic = new Dictionary<string, string>();
            try
            {
                // x and y go into the query string as given; the from and to values in the query
                // select the conversion.
                var url = "http://api.map.baidu.com/ag/coord/convert?from=2&to=4&x=" + x + "&y=" + y;

                using (WebClient client = new WebClient())
                {
                    string response = client.DownloadString(url);
                    // The reply carries x and y as Base64 text; each is decoded to bytes and read
                    // as UTF-8 to get the converted coordinate string.
                    var responseValue = JsonUtilities.FastFromJson<MapConvert>(response);
                    var xAfter = responseValue.x;
                    var yAfter = responseValue.y;

                    var xx = Convert.FromBase64String(xAfter);
                    var x2 = Encoding.UTF8.GetString(xx, 0, xx.Length);

                    var yy = Convert.FromBase64String(yAfter);
                    var y2 = Encoding.UTF8.GetString(yy, 0, yy.Length);

                    // The dictionary holds one entry: the converted x as key and the converted y
                    // as value.
                    dic.Add(x2, y2);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a network error or invalid Base64, is logged and leaves the
                // dictionary empty, so an empty result means the conversion did not succeed.
                NLogHelper.Error(ex, "将谷歌地图坐标转换为百度地图坐标异常了，请求：x:" + x + "，y:" + y);
            }
            return dic;
        }

        /// <summary>
        /// 转换坐标【GPS】
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> ConvertPointByGps(string x, string y)
        {
            var dic = new Dictionary<string, string>();
            // Same flow as ConvertPointByGoogle with a different from value.
            var url = "http://api.map.baidu.com/ag/coord/convert?from=0&to=4&x=" + x + "&y=" + y;

            using (WebClient client = new WebClient())
            {
                // Unlike ConvertPointByGoogle there is no try/catch, so a failed download or
                // invalid Base64 throws to the caller instead of returning an empty dictionary.
                string response = client.DownloadString(url);
                var responseValue = JsonUtilities.FastFromJson<MapConvert>(response);
                var xAfter = responseValue.x;
                var yAfter = responseValue.y;

                var xx = Convert.FromBase64String(xAfter);
                var x2 = Encoding.UTF8.GetString(xx, 0, xx.Length);

                var yy = Convert.FromBase64String(yAfter);
                var y2 = Encoding.UTF8.GetString(yy, 0, yy.Length);

                dic.Add(x2, y2);
            }
            return dic;
        }

        /// <summary>
        /// 转换坐标【高德坐标】
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> ConvertPointByGaode(string x, string y)
        {
            var dic = new Dictionary<string, string>();
            // Uses the geoconv endpoint with the API key and a JSON reply that holds plain
            // numbers, so no Base64 decoding follows.
            var url = $"http://api.map.baidu.com/geoconv/v1/?coords={x},{y}&ak={ApiKey}&from=3&to=5&output=json";
            using (WebClient client = new WebClient())
            {
                string response = client.DownloadString(url);
                var responseValue = JsonUtilities.FastFromJson<BaiduLocationResponseEntity>(response);
                // A non-zero Status leaves the dictionary empty; on success only the first
                // converted point is used.
                if (responseValue.Status == 0)
                {
                    // double.ToString() formats with the current thread culture, so the decimal
                    // separator in the returned strings follows that culture.
                    dic.Add(responseValue.Result[0].X.ToString(), responseValue.Result[0].Y.ToString());
                }
            }
            return dic;
        }

        /// <summary>
        /// 查找相邻的位置
        /// </summary>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        /// <remarks>经纬度是度为单位，需要换成弧度就是乘以pi/180</remarks>
        public static void FindNeighPosition(double longitude, double latitude)
        {
            var r = 6371;//地球半径千米
            var dis = 0.5;//距离(千米)
            var dlng = 2 * Math.Sin(Math.Sin(dis / (2 * r)) / Math.Cos(latitude * Math.PI / 180));
            dlng = dlng * 180 / Math.PI;//弧度转为角度
            var dlat = dis / r;
            dlat = dlat * 180 / Math.PI;
            double minlat = latitude - dlat;//最小纬度
            double maxlat = latitude + dlat;//最大纬度
            double minlng = longitude - dlng;//最小经度
            double maxlng = longitude + dlng;//最大经度
        }

        /// <summary>
        /// Reply of the conversion endpoint used by the Google and GPS methods; x and y hold Base64
        /// text, and error is not read in this class.
        /// </summary>
        public class MapConvert
        {
            public string error { get; set; }
            public string x { get; set; }
            public string y { get; set; }
        }
    }
}
