/*
 * Shape of a deserialised IP lookup answer: a numeric code plus nested data holding a city.
 */
namespace DotNet.Utilities.Baidu
{
    /// <summary>
    /// 淘宝 IP 地址库的应答
    /// </summary>
    public class TaoBaoIpEntity
    {
        public int Code { get; set; }

        public IpData Data { get; set; }

        public class IpData
        {
            public string City { get; set; }
        }
    }
}
