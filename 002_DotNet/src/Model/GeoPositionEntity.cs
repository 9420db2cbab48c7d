using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace DotNet.Model
{
    /// <summary>
    /// 位置信息类
    /// </summary>
    public class GeoPositionEntity
    {   
        public GeoPositionEntity()
        { }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        public GeoPositionEntity(double longitude, double latitude)
        {
            this.Longitude = longitude;
            this.Latitude = latitude;
        }

        /// <summary>
        /// 纬度值
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        public double Longitude { get; set; }
    }

    /// <summary>
    /// 位置信息附近列表类
    /// </summary>
    public class GeoPositionResultEntity
    {
        public GeoPositionResultEntity()
        { }

        /// <summary>
        /// 距离
        /// </summary>
        public double? Distance { get; set; }

        public long? Hash { get; set; }
        public string Member { get; set; }
        public GeoPositionEntity Position { get; set; }
    }
}
