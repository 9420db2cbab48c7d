/*
 * Holds per-table settings for derived managers and offers three database operations through
 * DbHelper: a parameterised SELECT on one field, a DELETE on one field built with SQLBuilder, and
 * an INSERT of one row into BaseTableColumns. CurrentTableName and DbHelper must be set before Get
 * or Delete is called.
 */
using System.Data;
using DotNet.DbUtilities;
using DotNet.Model;
using DotNet.Utilities;

namespace DotNet.Manager
{
    /// <summary>
    /// 表管理类的基类：当前表、主键、数据库、操作用户，以及按字段读取、删除和写列说明
    /// </summary>
    public class BaseManager
    {
        public string CurrentTableName { get; set; }

        public string PrimaryKey { get; set; }

        public IDbHelper DbHelper { get; set; }

        public BaseUserInfo UserInfo { get; set; }

        /// <summary>
        /// 主键由数据库自增生成
        /// </summary>
        public bool Identity { get; set; }

        /// <summary>
        /// 插入后返回新主键
        /// </summary>
        public bool ReturnId { get; set; } = true;

        /// <summary>
        /// 按字段值读取当前表的行
        /// </summary>
        public DataTable Get(string field, object value)
        {
            // The table and field names are concatenated into the SQL, and only the value is
            // parameterised. For example, Get("UserId", 5) runs SELECT * FROM T WHERE UserId =
            // @UserId.
            string sql = "SELECT * FROM " + CurrentTableName + " WHERE " + field + " = " + DbHelper.GetParameter(field);
            return DbHelper.Fill(sql, new[] { DbHelper.MakeParameter(field, value) });
        }

        /// <summary>
        /// 按字段值删除当前表的行，返回删除的行数
        /// </summary>
        public int Delete(string field, object value)
        {
            SQLBuilder sqlBuilder = new SQLBuilder(DbHelper);
            sqlBuilder.BeginDelete(CurrentTableName);
            sqlBuilder.SetWhere(field, value);
            // The condition is sent through a Where-prefixed parameter. For example, Delete("Id",
            // 3) runs DELETE FROM T WHERE Id = @WhereId.
            return sqlBuilder.EndDelete();
        }

        /// <summary>
        /// 写一行列说明到 BaseTableColumns，返回写入的行数
        /// </summary>
        public int SetTableColumns(string tableName, string tableCode, string columnCode, string columnName)
        {
            SQLBuilder sqlBuilder = new SQLBuilder(DbHelper);
            sqlBuilder.BeginInsert(BaseTableColumnsTable.TableName, null);
            sqlBuilder.SetValue(BaseTableColumnsTable.FieldTableName, tableName);
            sqlBuilder.SetValue(BaseTableColumnsTable.FieldTableCode, tableCode);
            sqlBuilder.SetValue(BaseTableColumnsTable.FieldColumnCode, columnCode);
            sqlBuilder.SetValue(BaseTableColumnsTable.FieldColumnName, columnName);
            // The builder is created without identity, so EndInsert returns the boxed int row
            // count from ExecuteNonQuery, which this cast unboxes.
            return (int)sqlBuilder.EndInsert();
        }
    }
}
