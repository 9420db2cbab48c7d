/*
 * Forward-geocoding reply that GetByAddress returns: a status plus a Result holding the Location
 * coordinates and the precise, confidence and level values that come with them.
 */
namespace DotNet.Utilities.Baidu
{
    public class BaiduLocation
    {
        public int Status { get; set; }

        public Result Result { get; set; }
    }

    public class Location
    {
        public double Lng { get; set; }

        public double Lat { get; set; }
    }

    public class Result
    {
        public Location Location { get; set; }

        public int Precise { get; set; }

        public int Confidence { get; set; }

        public string Level { get; set; }
    }
}
