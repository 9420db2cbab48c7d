/*
 * Runs the Baidu map and weather helpers against a local stub server instead of the live service
 * and checks the results they parse. The constructor picks a free loopback port, starts the stub
 * there and makes it the process-wide default web proxy. Dispose puts back the previous proxy and
 * stops the stub, so the change lasts only as long as one test instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DotNet.Utilities.Baidu;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DotNet.Tests
{
    public class BaiduTests : IDisposable
    {
        private readonly WebApplication stub;
        /// <summary>
        /// Captured at construction so Dispose can restore whatever default proxy was in force
        /// before this test replaced it.
        /// </summary>
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        public BaiduTests()
        {
            string url = "http://127.0.0.1:" + FreePort();
            stub = BaiduStub.BaiduStubServer.Start(url);
            // Requests that go through the default web proxy are sent to the stub, which answers
            // in place of the real service.
            WebRequest.DefaultWebProxy = new WebProxy(url);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            stub.StopAsync().Wait();
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused port. The number is read
        /// back and the listener stopped, so that the stub can bind to that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Assert.Single fails unless the converter returned exactly one pair. The key is read as
        /// the first coordinate and the value as the second, with the invariant culture so that a
        /// decimal point is read the same under any locale.
        /// </summary>
        private static double[] Point(System.Collections.Generic.Dictionary<string, string> dic)
        {
            var pair = Assert.Single(dic);
            return new[] { double.Parse(pair.Key, CultureInfo.InvariantCulture), double.Parse(pair.Value, CultureInfo.InvariantCulture) };
        }

        [Fact]
        public void GetByAddressGivesTheLocationAndNullForAnUnknownAddress()
        {
            var beijing = BaiduMapUtilities.GetByAddress("北京市东城区天安门");
            Assert.Equal(0, beijing.Status);
            Assert.Equal(116.403963, beijing.Result.Location.Lng);
            Assert.Equal(39.915119, beijing.Result.Location.Lat);
            Assert.Equal(22.540503, BaiduMapUtilities.GetByAddress("广东省深圳市南山区深南大道").Result.Location.Lat);
            // An address that cannot be resolved, and the empty address, both come back as null
            // rather than as a result with an error status.
            Assert.Null(BaiduMapUtilities.GetByAddress("火星基地一号"));
            Assert.Null(BaiduMapUtilities.GetByAddress(""));
        }

        [Fact]
        public void GetByLocationAppliesTheCleanUpRules()
        {
            // Latitude is passed first and longitude second, the reverse of the order that the
            // converters below take.
            var result = BaiduMapUtilities.GetByLocation("22.54", "113.93").Result;
            Assert.Equal("广东省深圳市南山区深南大道9988号", result.FormattedAddress);
            var shenzhen = result.AddressComponent;
            Assert.Equal(new[] { "广东省", "深圳市", "南山区", "9988号" }, new[] { shenzhen.Province, shenzhen.City, shenzhen.District, shenzhen.StreetNumber });
            var beijing = BaiduMapUtilities.GetByLocation("39.91", "116.40").Result.AddressComponent;
            Assert.Equal(new[] { "北京", "北京市" }, new[] { beijing.Province, beijing.City });
            Assert.Equal("仙桃市", BaiduMapUtilities.GetByLocation("30.36", "113.45").Result.AddressComponent.City);
            Assert.Equal("东莞市", BaiduMapUtilities.GetByLocation("23.02", "113.75").Result.AddressComponent.District);
            // Coordinates that are not numbers give null. A point placed in no province, at
            // 10.0/160.0, still gives a result, with an empty province.
            Assert.Null(BaiduMapUtilities.GetByLocation("北纬", "东经"));
            Assert.Equal("", BaiduMapUtilities.GetByLocation("10.0", "160.0").Result.AddressComponent.Province);
        }

        [Fact]
        public void ConvertPointsToBaiduCoordinates()
        {
            var fromGoogle = Point(BaiduMapUtilities.ConvertPointByGoogle("116.397428", "39.90923"));
            // Assert.Equal with a precision rounds both values to that many decimals. 116.4038
            // becomes 116.404, so any result from about 116.4035 to 116.4045 passes.
            Assert.Equal(116.4038, fromGoogle[0], 3);
            Assert.Equal(39.9156, fromGoogle[1], 3);
            var fromGaode = Point(BaiduMapUtilities.ConvertPointByGaode("121.469", "31.2234"));
            // The Gaode and GPS results are checked more loosely, mostly to two decimals, so
            // 121.4755 only needs the result to round to 121.48.
            Assert.Equal(121.4755, fromGaode[0], 2);
            Assert.Equal(31.2294, fromGaode[1], 2);
            var fromGps = Point(BaiduMapUtilities.ConvertPointByGps("116.391305", "39.907646"));
            Assert.Equal(116.4040, fromGps[0], 2);
            Assert.Equal(39.9154, fromGps[1], 3);
        }

        [Fact]
        public void WeatherByIpAndByCity()
        {
            Assert.Equal("晴", BaiduWeatherUtilities.GetWeatherByIP("192.0.2.10").results[0].weather_data[0].weather);
            Assert.Equal("深圳市", BaiduWeatherUtilities.GetWeatherByIP("203.0.113.5").results[0].currentCity);
            // An IP with no weather data gives null instead of a result.
            Assert.Null(BaiduWeatherUtilities.GetWeatherByIP("233.252.0.1"));
            Assert.Equal("多云", BaiduWeatherUtilities.GetWeatherByCityOrDistrict("上海市").results.Single().weather_data[0].weather);
            // A longitude,latitude pair is accepted in place of a place name and resolves to a
            // city.
            Assert.Equal("北京市", BaiduWeatherUtilities.GetWeatherByCityOrDistrict("116.3964340000,39.9091340000").results[0].currentCity);
            // An unknown place does not give null but a result whose error field is -3.
            Assert.Equal(-3, BaiduWeatherUtilities.GetWeatherByCityOrDistrict("不存在").error);
        }
    }
}
