/*
 * Implements IDbHelper for SQLite through Microsoft.Data.Sqlite. Each call opens a fresh
 * connection and disposes it, along with the command, before returning. ExecuteNonQuery,
 * ExecuteScalar and Fill all go through Execute, which attaches the parameters and hands the open
 * command to a per-call delegate.
 */
using System;
using System.Data;
using DotNet.Utilities;
using Microsoft.Data.Sqlite;

namespace DotNet.DbUtilities
{
    /// <summary>
    /// SQLite 数据库访问，每次执行打开一个连接
    /// </summary>
    public class SqLiteHelper : IDbHelper
    {
        private readonly string connectionString;

        public SqLiteHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataBaseType CurrentDataBaseType
        {
            get { return DataBaseType.SQLite; }
        }

        public string GetDbNow()
        {
            // This is returned as SQL text, so SQLite takes the local time when the statement
            // runs, not when the .NET code builds it.
            return "datetime('now','localtime')";
        }

        public string GetParameter(string name)
        {
            return "@" + name;
        }

        public IDbDataParameter MakeParameter(string name, object value)
        {
            // A null value is replaced with DBNull.Value so that it reaches SQLite as SQL NULL.
            return new SqliteParameter(GetParameter(name), value ?? DBNull.Value);
        }

        public int ExecuteNonQuery(string commandText, IDbDataParameter[] dbParameters)
        {
            return Execute(commandText, dbParameters, command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar(string commandText, IDbDataParameter[] dbParameters)
        {
            return Execute(commandText, dbParameters, command => command.ExecuteScalar());
        }

        public DataTable Fill(string commandText, IDbDataParameter[] dbParameters)
        {
            return Execute(commandText, dbParameters, command =>
            {
                DataTable dataTable = new DataTable();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Every column is typed object, so each cell keeps whatever CLR type the
                        // reader returned, and NULL cells arrive as DBNull.
                        dataTable.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        dataTable.Rows.Add(values);
                    }
                }
                return dataTable;
            });
        }

        private T Execute<T>(string commandText, IDbDataParameter[] dbParameters, Func<SqliteCommand, T> run)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = commandText;
                // A null array is treated as no parameters.
                if (dbParameters != null)
                {
                    foreach (IDbDataParameter dbParameter in dbParameters)
                    {
                        command.Parameters.Add(dbParameter);
                    }
                }
                // The delegate runs inside both using blocks, so any reader it opens must be fully
                // read before it returns; Fill reads every row inside its delegate for this
                // reason.
                return run(command);
            }
        }
    }
}
