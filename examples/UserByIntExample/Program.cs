/*
 * Schema creation runs first, with the whole of sql/SQLite.sql from beside the executable passed
 * to a single ExecuteNonQuery call. A UserByIntManager carrying an administrator user then does
 * the deletes, adds and the read. Deleting ids 1 and 2 before adding them lets the example run
 * again on a file that an earlier run filled.
 */
using System;
using System.IO;
using DotNet.Business;
using DotNet.DbUtilities;
using DotNet.Model;
using DotNet.Utilities;

// Opens a SQLite file, creates the schema, adds two UserByInt records and reads one back.
string file = args.Length > 0 ? args[0] : "example.db";
IDbHelper dbHelper = new SqLiteHelper("Data Source=" + file);
dbHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "SQLite.sql")), null);

var manager = new UserByIntManager(dbHelper, new BaseUserInfo { Id = "1", Realname = "Administrator" });
manager.Delete(1);
manager.Delete(2);
manager.Add(new UserByIntEntity { UserId = 1, FullName = "Zhang San", Age = 30, Salary = 8000m });
manager.Add(new UserByIntEntity { UserId = 2, FullName = "Li Si", Age = 25, Salary = 6500m });

// CreateDate and CreateUserRealname are never set on the entities above, so whatever is printed
// for them comes from Add or from the database.
UserByIntEntity entity = manager.GetEntity(2);
Console.WriteLine("{0} {1}, age {2}, salary {3}, created {4:yyyy-MM-dd HH:mm:ss} by {5}",
    entity.UserId, entity.FullName, entity.Age, entity.Salary, entity.CreateDate, entity.CreateUserRealname);
