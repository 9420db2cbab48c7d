/*
 * Holds the reverse-geocoding reply that BaiduMapUtilities.GetByLocation deserializes: a Status
 * code and a Result with the coordinates, formatted address, business area, administrative address
 * parts, nearby points of interest and a semantic description. GetByLocation returns null unless
 * Status is 0, and otherwise may rewrite some AddressComponent2 values in place before returning
 * the object.
 */
namespace DotNet.Utilities.Baidu
{
    public class BaiduAddressEntity
    {
        /// <summary>
        /// GetByLocation checks this first; any value other than 0 makes it return null instead of
        /// this object.
        /// </summary>
        public int Status { get; set; }
        public Result2 Result { get; set; }

        /// <summary>
        /// 详细信息
        /// </summary>
        public class AddressComponent2
        {
            /// <summary>
            /// City, Province and District are the fields GetByLocation may overwrite, for example
            /// shortening Province by one character when it equals City.
            /// </summary>
            public string City { get; set; }
            public string Country { get; set; }
            public string Direction { get; set; }
            public string Distance { get; set; }
            public string District { get; set; }
            public string Province { get; set; }
            public string Street { get; set; }
            public string StreetNumber { get; set; }
            public int CountryCode { get; set; }
        }

        /// <summary>
        /// 坐标
        /// </summary>
        public class Location2
        {
            /// <summary>
            /// Longitude, paired with Lat below; GetByLocation does not read either value.
            /// </summary>
            public double Lng { get; set; }
            /// <summary>
            /// 纬度
            /// </summary>
            public double Lat { get; set; }
        }

        /// <summary>
        /// 兴趣点列表
        /// </summary>
        public class PoiRegion
        {
            public string DirectionDesc { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        public class Result2
        {
            public Location2 Location { get; set; }
            public string FormattedAddress { get; set; }
            public string Business { get; set; }
            public AddressComponent2 AddressComponent { get; set; }
            public PoiRegion[] PoiRegions { get; set; }

            /// <summary>
            /// 语义化描述
            /// </summary>
            public string SematicDescription { get; set; }
            public int CityCode { get; set; }
        }
    }
}
