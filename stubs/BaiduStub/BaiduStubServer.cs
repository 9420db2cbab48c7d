// Stand-in for the Baidu geocoder, coordinate conversion and weather services and the Taobao IP
// service, which these machines cannot reach. It answers from places.json: the geocoder by
// address or by the nearest place, the conversions by the published GCJ-02 and BD-09 formulas,
// the weather by city, the IP service by range. Status 0 when found, 1 when not, 2 for a
// parameter it cannot read; a location far from every place has empty address fields.
// Callers keep their URLs and reach it as an HTTP proxy (http_proxy, WebRequest.DefaultWebProxy).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace BaiduStub
{
    public static class BaiduStubServer
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").WaitForShutdown();
        }

        public static WebApplication Start(string url)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();
            app.MapPost("/geocoder/v2/", (HttpRequest request) => Geocoder(data, request.Form["address"], request.Form["location"]));
            app.MapGet("/ag/coord/convert", (string from, double x, double y) =>
            {
                double[] point = from == "0" ? GcjToBd(WgsToGcj(new[] { x, y })) : GcjToBd(new[] { x, y });
                return Json(new JsonObject { ["error"] = 0, ["x"] = Base64(point[0]), ["y"] = Base64(point[1]) });
            });
            app.MapGet("/geoconv/v1/", (string coords) =>
            {
                // Only coords is read, so every point is taken as GCJ-02 and turned into BD-09
                // whatever from and to parameters the caller sends, while Baidu's geoconv service
                // converts according to those parameters.
                double[] xy = coords.Split(',').Select(double.Parse).ToArray();
                double[] point = GcjToBd(xy);
                return Json(new JsonObject { ["status"] = 0, ["result"] = new JsonArray(new JsonObject { ["x"] = point[0], ["y"] = point[1] }) });
            });
            app.MapGet("/telematics/v3/weather", (string location) => Weather(data, location));
            app.MapGet("/service/getIpInfo.php", (string ip) =>
            {
                JsonNode range = data["ipRanges"].AsArray().FirstOrDefault(r => IPAddress.TryParse(ip, out IPAddress address)
                    && Number(address) >= Number(IPAddress.Parse((string)r["from"])) && Number(address) <= Number(IPAddress.Parse((string)r["to"])));
                // The data object holds only ip and city, fewer fields than the Taobao IP service
                // returns.
                return range == null
                    ? Json(new JsonObject { ["code"] = 1, ["msg"] = "invalid ip" })
                    : Json(new JsonObject { ["code"] = 0, ["data"] = new JsonObject { ["ip"] = ip, ["city"] = (string)range["city"] } });
            });
            app.Start();
            return app;
        }

        private static IResult Json(JsonNode node)
        {
            return Results.Text(node.ToJsonString(), "application/json", Encoding.UTF8);
        }

        private static string Base64(double value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
        }

        private static long Number(IPAddress address)
        {
            return address.GetAddressBytes().Aggregate(0L, (n, b) => n * 256 + b);
        }

        private static JsonNode Nearest(JsonNode data, double lat, double lng)
        {
            return data["places"].AsArray().OrderBy(p => Math.Pow((double)p["lat"] - lat, 2) + Math.Pow((double)p["lng"] - lng, 2)).First();
        }

        private static IResult Geocoder(JsonNode data, string address, string location)
        {
            if (!string.IsNullOrEmpty(location))
            {
                string[] parts = location.Split(',');
                if (parts.Length != 2 || !double.TryParse(parts[0], out double lat) || !double.TryParse(parts[1], out double lng))
                {
                    return Json(new JsonObject { ["status"] = 2, ["msg"] = "Parameter Invalid" });
                }
                JsonNode place = Nearest(data, lat, lng);
                if (Math.Abs((double)place["lat"] - lat) > 1 || Math.Abs((double)place["lng"] - lng) > 1)
                {
                    place = data["nowhere"];
                }
                return Json(new JsonObject
                {
                    ["status"] = 0,
                    ["result"] = new JsonObject
                    {
                        ["location"] = new JsonObject { ["lng"] = lng, ["lat"] = lat },
                        ["formatted_address"] = (string)place["province"] + (string)place["city"] + (string)place["district"] + (string)place["street"] + (string)place["streetNumber"],
                        ["business"] = (string)place["business"],
                        ["addressComponent"] = new JsonObject
                        {
                            ["country"] = "中国", ["country_code"] = 0, ["province"] = (string)place["province"], ["city"] = (string)place["city"],
                            ["district"] = (string)place["district"], ["street"] = (string)place["street"], ["street_number"] = (string)place["streetNumber"],
                            ["direction"] = "", ["distance"] = ""
                        },
                        ["poiRegions"] = new JsonArray(),
                        ["sematic_description"] = (string)place["address"],
                        ["cityCode"] = (int)place["cityCode"]
                    }
                });
            }
            if (string.IsNullOrEmpty(address))
            {
                return Json(new JsonObject { ["status"] = 2, ["msg"] = "Parameter Invalid" });
            }
            // An address is found only when it equals a place's address string exactly, where
            // Baidu's geocoder parses free-form address text; any other text gives status 1.
            JsonNode found = data["places"].AsArray().FirstOrDefault(p => (string)p["address"] == address);
            if (found == null)
            {
                return Json(new JsonObject { ["status"] = 1, ["msg"] = "Internal Service Error:无相关结果", ["results"] = new JsonArray() });
            }
            return Json(new JsonObject
            {
                ["status"] = 0,
                ["result"] = new JsonObject
                {
                    ["location"] = new JsonObject { ["lng"] = (double)found["lng"], ["lat"] = (double)found["lat"] },
                    ["precise"] = 1, ["confidence"] = 80, ["level"] = (string)found["level"]
                }
            });
        }

        private static IResult Weather(JsonNode data, string location)
        {
            string[] parts = location.Split(',');
            if (parts.Length == 2 && double.TryParse(parts[0], out double lng) && double.TryParse(parts[1], out double lat))
            {
                location = (string)Nearest(data, lat, lng)["city"];
            }
            JsonNode weather = data["weather"].AsArray().FirstOrDefault(w => (string)w["currentCity"] == location);
            if (weather == null)
            {
                return Json(new JsonObject { ["error"] = -3, ["status"] = "No result available", ["date"] = DateTime.Now.ToString("yyyy-MM-dd") });
            }
            return Json(new JsonObject
            {
                ["error"] = 0, ["status"] = "success", ["date"] = DateTime.Now.ToString("yyyy-MM-dd"),
                ["results"] = new JsonArray(new JsonObject
                {
                    ["currentCity"] = (string)weather["currentCity"], ["pm25"] = (string)weather["pm25"], ["index"] = new JsonArray(),
                    ["weather_data"] = new JsonArray(new JsonObject
                    {
                        ["date"] = DateTime.Now.ToString("yyyy-MM-dd"), ["dayPictureUrl"] = "", ["nightPictureUrl"] = "",
                        ["weather"] = (string)weather["weather"], ["wind"] = (string)weather["wind"], ["temperature"] = (string)weather["temperature"]
                    })
                })
            });
        }

        // WGS-84 to GCJ-02, the published offset formula.
        private static double[] WgsToGcj(double[] wgs)
        {
            const double a = 6378245.0, ee = 0.00669342162296594323;
            double x = wgs[0] - 105.0, y = wgs[1] - 35.0;
            double common = (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            double dLat = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x)) + common
                + (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0
                + (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            double dLng = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x)) + common
                + (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0
                + (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            double radLat = wgs[1] / 180.0 * Math.PI;
            double magic = 1 - ee * Math.Sin(radLat) * Math.Sin(radLat);
            double sqrtMagic = Math.Sqrt(magic);
            dLat = dLat * 180.0 / (a * (1 - ee) / (magic * sqrtMagic) * Math.PI);
            dLng = dLng * 180.0 / (a / sqrtMagic * Math.Cos(radLat) * Math.PI);
            return new[] { wgs[0] + dLng, wgs[1] + dLat };
        }

        // GCJ-02 to BD-09, the published formula.
        private static double[] GcjToBd(double[] gcj)
        {
            double xPi = Math.PI * 3000.0 / 180.0;
            double z = Math.Sqrt(gcj[0] * gcj[0] + gcj[1] * gcj[1]) + 0.00002 * Math.Sin(gcj[1] * xPi);
            double theta = Math.Atan2(gcj[1], gcj[0]) + 0.000003 * Math.Cos(gcj[0] * xPi);
            return new[] { z * Math.Cos(theta) + 0.0065, z * Math.Sin(theta) + 0.006 };
        }
    }
}
