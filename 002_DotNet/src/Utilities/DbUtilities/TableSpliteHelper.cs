/*
 * Works out the physical table name for a row. The split value first selects the database range,
 * the same way DbSpliteHelper does, and then a table range within that same database. If anything
 * is missing (no database range, no entry for the table, or no table range in that database
 * covering the value), the logical table name is returned. A missing database layout throws
 * instead.
 */
using System.Linq;

namespace DotNet.Utilities.DbUtilities
{
    /// <summary>
    /// 分表路由：按分库布局中各表的范围选择分表；没有分表范围的表用原表名
    /// </summary>
    public static class TableSpliteHelper
    {
        public static string GetSpliteTableName(string dbName, string tableName, object entity)
        {
            DbSpliteInfo info = DbSpliteHelper.GetRequiredLayout(dbName);
            return GetSpliteTableName(info, tableName, DbSpliteHelper.GetSplitFieldValue(info, entity));
        }

        public static string GetSpliteTableName(string dbName, string tableName, string splitFieldValue)
        {
            return GetSpliteTableName(DbSpliteHelper.GetRequiredLayout(dbName), tableName, splitFieldValue);
        }

        private static string GetSpliteTableName(DbSpliteInfo info, string tableName, string splitFieldValue)
        {
            DbSpliteRangeInfo dbRange = info.Ranges.FirstOrDefault(p => DbSpliteHelper.InRange(p.Min, p.Max, splitFieldValue));
            TableSpliteInfo table = info.Tables?.FirstOrDefault(p => p.TableName == tableName);
            // A table range counts only if it belongs to the database already chosen. For example,
            // with value "250", database "db2" covering 200..299 and table ranges ("db1",
            // 200..299, "t_a") and ("db2", 250..299, "t_b"), the result is "t_b".
            TableSpliteRangeInfo range = table?.Ranges.FirstOrDefault(p => dbRange != null && p.SpliteDbName == dbRange.SpliteDbName
                && DbSpliteHelper.InRange(p.Min, p.Max, splitFieldValue));
            return range == null ? tableName : range.SpliteTableName;
        }

        /// <summary>
        /// 表在分库 spliteDbName 中的全部分表；spliteField 为分库分表字段
        /// </summary>
        public static TableSpliteRangeInfo[] GetSpliteTableRanges(string dbName, string spliteDbName, string tableName, out string spliteField)
        {
            DbSpliteInfo info = DbSpliteHelper.GetLayout(dbName);
            spliteField = info?.SpliteField;
            TableSpliteInfo table = info?.Tables?.FirstOrDefault(p => p.TableName == tableName);
            // Returns null when there is no layout or no entry for the table. It returns an empty
            // array when the table exists but has no ranges in spliteDbName.
            return table?.Ranges.Where(p => p.SpliteDbName == spliteDbName).ToArray();
        }
    }
}
