/*
 * Reply of the coordinate conversion used by ConvertPointByGaode, held in public fields; only the
 * first Result entry's X and Y are read, and only when Status is 0.
 */
namespace DotNet.Utilities.Baidu
{
    /// <summary>
    /// 转换坐标类
    /// </summary>
    public class BaiduLocationResponseEntity
    {
        public int Status;

        public Result2[] Result;

        /// <summary>
        /// 结果
        /// </summary>
        public class Result2
        {
            public double X;

            public double Y;
        }
    }
}
