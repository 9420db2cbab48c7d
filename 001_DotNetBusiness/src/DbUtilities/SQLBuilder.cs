/*
 * Builds single-table INSERT, UPDATE and DELETE statements and runs them through the IDbHelper it
 * was given. A Begin call sets the table name and clears the value pairs, WHERE terms and
 * parameters. SetValue, SetFormula, SetDBNow and SetWhere then fill those lists, and an End call
 * joins them into SQL and executes it with the collected parameters. Because the lists are
 * instance state, one builder holds one statement at a time, and every statement must start with a
 * Begin call.
 */
using System.Collections.Generic;
using System.Data;

namespace DotNet.DbUtilities
{
    /// <summary>
    /// 生成并执行单表的插入、更新、删除语句；值作为参数传入，公式和数据库时间作为 SQL 写入
    /// </summary>
    public class SQLBuilder
    {
        private readonly IDbHelper dbHelper;
        private readonly bool identity;
        private readonly bool returnId;
        private string tableName;
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        private readonly List<string> wheres = new List<string>();
        /// <summary>
        /// SetValue and SetWhere both add to this list, so the array passed at End holds value and
        /// WHERE parameters in the order they were added.
        /// </summary>
        private readonly List<IDbDataParameter> dbParameters = new List<IDbDataParameter>();

        public SQLBuilder(IDbHelper dbHelper)
            : this(dbHelper, false, false)
        {
        }

        public SQLBuilder(IDbHelper dbHelper, bool identity, bool returnId)
        {
            this.dbHelper = dbHelper;
            this.identity = identity;
            this.returnId = returnId;
        }

        private void Begin(string tableName)
        {
            this.tableName = tableName;
            values.Clear();
            wheres.Clear();
            dbParameters.Clear();
        }

        public void BeginInsert(string tableName, string primaryKey)
        {
            Begin(tableName);
        }

        public void BeginUpdate(string tableName)
        {
            Begin(tableName);
        }

        public void BeginDelete(string tableName)
        {
            Begin(tableName);
        }

        public void SetValue(string field, object value)
        {
            // The parameter name comes from the field name, so setting the same field twice in one
            // statement yields two parameters with the same name.
            dbParameters.Add(dbHelper.MakeParameter(field, value));
            SetFormula(field, dbHelper.GetParameter(field));
        }

        public void SetFormula(string field, string formula)
        {
            values.Add(new KeyValuePair<string, string>(field, formula));
        }

        public void SetDBNow(string field)
        {
            SetFormula(field, dbHelper.GetDbNow());
        }

        public void SetWhere(string field, object value)
        {
            // The Where prefix keeps this parameter apart from a SetValue parameter on the same
            // field. For example, updating Status where Status = 1 gives @Status and @WhereStatus.
            string name = "Where" + field;
            dbParameters.Add(dbHelper.MakeParameter(name, value));
            wheres.Add(field + " = " + dbHelper.GetParameter(name));
        }

        private string Where()
        {
            // With no SetWhere calls there is no WHERE clause, so EndUpdate and EndDelete then
            // reach every row of the table.
            return wheres.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", wheres);
        }

        /// <summary>
        /// 自增且返回主键时给出新主键，否则给出影响行数
        /// </summary>
        public object EndInsert()
        {
            List<string> fields = values.ConvertAll(p => p.Key);
            List<string> formulas = values.ConvertAll(p => p.Value);
            string sql = "INSERT INTO " + tableName + " (" + string.Join(", ", fields) + ") VALUES (" + string.Join(", ", formulas) + ")";
            // The appended SELECT runs on the same connection as the INSERT, so it reads that
            // insert's SQLite row id.
            if (identity && returnId)
            {
                return dbHelper.ExecuteScalar(sql + "; SELECT last_insert_rowid();", dbParameters.ToArray());
            }
            return dbHelper.ExecuteNonQuery(sql, dbParameters.ToArray());
        }

        public int EndUpdate()
        {
            string sql = "UPDATE " + tableName + " SET " + string.Join(", ", values.ConvertAll(p => p.Key + " = " + p.Value)) + Where();
            return dbHelper.ExecuteNonQuery(sql, dbParameters.ToArray());
        }

        public int EndDelete()
        {
            return dbHelper.ExecuteNonQuery("DELETE FROM " + tableName + Where(), dbParameters.ToArray());
        }
    }
}
