using System.Data;
using DotNet.Utilities;

namespace DotNet.DbUtilities
{
    /// <summary>
    /// 数据库访问接口：SQLBuilder 与 BaseManager 经它执行带参数的 SQL
    /// </summary>
    public interface IDbHelper
    {
        DataBaseType CurrentDataBaseType { get; }

        /// <summary>
        /// 数据库当前时间的 SQL 表达式
        /// </summary>
        string GetDbNow();

        /// <summary>
        /// 参数名，如 @UserId
        /// </summary>
        string GetParameter(string name);

        IDbDataParameter MakeParameter(string name, object value);

        int ExecuteNonQuery(string commandText, IDbDataParameter[] dbParameters);

        object ExecuteScalar(string commandText, IDbDataParameter[] dbParameters);

        DataTable Fill(string commandText, IDbDataParameter[] dbParameters);
    }
}
