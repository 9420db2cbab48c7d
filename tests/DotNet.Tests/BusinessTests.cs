/*
 * Runs the user managers against a fresh SQLite database file for each test. The constructor
 * creates a uniquely named file in the temp folder and runs the SQLite.sql script from the output
 * folder, and Dispose deletes the file. xUnit builds a new instance for every test, so tests share
 * no rows. The cases cover add, get, update and delete with an integer key and a GUID key, keys
 * chosen by the database, the refusal of a GUID row without a key, and the writing of column
 * descriptions.
 */
using System;
using System.IO;
using DotNet.Business;
using DotNet.DbUtilities;
using DotNet.Model;
using DotNet.Utilities;
using Xunit;

namespace DotNet.Tests
{
    public class BusinessTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        private readonly IDbHelper dbHelper;
        /// <summary>
        /// Passed to managers that stamp the creating and modifying user. The asserts on
        /// CreateUserId 7 and ModifyUserRealname Tester read these values back.
        /// </summary>
        private readonly BaseUserInfo userInfo = new BaseUserInfo { Id = "7", Realname = "Tester" };

        public BusinessTests()
        {
            // Pooling is off so that no pooled connection keeps the file open when Dispose deletes
            // it.
            dbHelper = new SqLiteHelper("Data Source=" + file + ";Pooling=False");
            dbHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "SQLite.sql")), null);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void AddGetUpdateDeleteUserByInt()
        {
            var manager = new UserByIntManager(dbHelper, userInfo);
            var birthday = new DateTime(1990, 3, 4);
            // The create date is checked against a window of one minute either side of the call,
            // which allows for a slow run.
            var before = DateTime.Now.AddMinutes(-1);
            manager.Add(new UserByIntEntity { UserId = 5, FullName = "Zhang", Salary = 1234.5m, Age = 33, Birthday = birthday, Photo = new byte[] { 1, 2 }, Enabled = 1, Description = "d" });
            // A second row that must survive the update and the delete of the first.
            manager.Add(new UserByIntEntity { UserId = 6, FullName = "Li" });

            var entity = manager.GetEntity(5);
            Assert.Equal(5, entity.UserId);
            Assert.Equal("Zhang", entity.FullName);
            Assert.Equal(1234.5m, entity.Salary);
            Assert.Equal(33, entity.Age);
            Assert.Equal(birthday, entity.Birthday);
            Assert.Equal(new byte[] { 1, 2 }, entity.Photo);
            Assert.Equal("7", entity.CreateUserId);
            Assert.Equal("Tester", entity.ModifyUserRealname);
            Assert.InRange(entity.CreateDate.Value, before, DateTime.Now.AddMinutes(1));

            entity.FullName = "Wang";
            entity.Age = 34;
            // Update returns the number of rows changed, which is one here.
            Assert.Equal(1, manager.Update(entity));
            Assert.Equal("Wang", manager.GetEntity(5).FullName);
            Assert.Equal("Li", manager.GetEntity(6).FullName);

            Assert.Equal(1, manager.Delete(5));
            // A missing key gives an entity whose UserId is null, not a null entity.
            Assert.Null(manager.GetEntity(5).UserId);
            Assert.Equal(6, manager.GetEntity(6).UserId);
        }

        [Fact]
        public void AddWithIdentityLetsTheDatabaseChooseTheKey()
        {
            var manager = new UserByIntManager(dbHelper);
            // The database assigns keys 1 and 2. The second Add omits the identity flag, yet it
            // also gets a key from the database.
            manager.Add(new UserByIntEntity { FullName = "first" }, true);
            manager.Add(new UserByIntEntity { FullName = "second" });
            Assert.Equal("first", manager.GetEntity(1).FullName);
            Assert.Equal("second", manager.GetEntity(2).FullName);
            // This manager was built without a user, so no creator is stamped.
            Assert.Null(manager.GetEntity(1).CreateUserId);
        }

        [Fact]
        public void UserByGUIDWithASuppliedIdReturnsItAndKeepsIdentityForLaterAdds()
        {
            var manager = new UserByGUIDManager(dbHelper, userInfo);
            string id = Guid.NewGuid().ToString();
            Assert.Equal(id, manager.Add(new UserByGUIDEntity { UserId = id, FullName = "Guid" }, true));
            // Identity is still true after an Add that supplied its own id.
            Assert.True(manager.Identity);
            var entity = manager.GetEntity(id);
            Assert.Equal("Guid", entity.FullName);
            entity.Salary = 10m;
            Assert.Equal(1, manager.Update(entity));
            Assert.Equal(10m, manager.GetEntity(id).Salary);
            Assert.Equal(1, manager.Delete(id));
            Assert.Null(manager.GetEntity(id).UserId);
        }

        [Fact]
        public void UserByGUIDWithoutAKeyIsRefusedAndStoresNothing()
        {
            var manager = new UserByGUIDManager(dbHelper, userInfo);
            var error = Assert.Throws<Microsoft.Data.Sqlite.SqliteException>(() => manager.Add(new UserByGUIDEntity { FullName = "No Key" }));
            // 19 is SQLite's constraint error code, so the row without a key breaks a constraint.
            // COUNT(*) comes back as a long, and its value of zero shows that nothing was written.
            Assert.Equal(19, error.SqliteErrorCode);
            Assert.Equal(0L, dbHelper.ExecuteScalar("SELECT COUNT(*) FROM UserByGUID", null));
        }

        [Fact]
        public void SetTableColumnsWritesSeventeenDescriptionsAndReplacesThemOnASecondRun()
        {
            // A second run on the same table returns 34. The final count across both tables is
            // also 34, 17 for each, so the rerun replaced the first 17 rows rather than adding to
            // them.
            Assert.Equal(17, new UserByIntManager(dbHelper).SetTableColumns());
            Assert.Equal(34, new UserByIntManager(dbHelper).SetTableColumns());
            Assert.Equal(17, new UserByGUIDManager(dbHelper).SetTableColumns());
            Assert.Equal(34L, dbHelper.ExecuteScalar("SELECT COUNT(*) FROM BaseTableColumns", null));
            Assert.Equal("姓名", dbHelper.ExecuteScalar("SELECT ColumnName FROM BaseTableColumns WHERE TableCode = 'UserByGUID' AND ColumnCode = 'FullName'", null));
        }
    }
}
