/*
 * Minimal reply envelope that GetByAddress parses only to check Status before parsing the same
 * text again.
 */
namespace DotNet.Utilities.Baidu
{
    public class BaiduBackEntity
    {
        public object[] Results { get; set; }
        public int Status { get; set; }
        public string Msg { get; set; }
    }
}
