/*
 * Fills user objects from the first row of a DataTable. The abstract base reads every shared
 * column, turning DBNull into null and converting numeric and date columns with
 * Convert.ChangeType. Each subclass supplies GetUserId to convert the key column to its own id
 * type: int? for UserByIntEntity and string for UserByGUIDEntity. Only the DataTable constructors
 * call GetFrom, so the parameterless constructors leave every property at its default.
 */
using System;
using System.Data;

namespace DotNet.Model
{
    /// <summary>
    /// UserByInt 与 UserByGUID 共有的数据列和审计列；从 Get 返回的 DataTable 的第一行读取
    /// </summary>
    public abstract class UserEntity
    {
        public string FullName { get; set; }
        public decimal? Salary { get; set; }
        public int? Age { get; set; }
        public DateTime? Birthday { get; set; }
        public byte[] Photo { get; set; }
        public int? AllowEdit { get; set; }
        public int? AllowDelete { get; set; }
        public int? Enabled { get; set; }
        public int? DeleteMark { get; set; }
        public string Description { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUserId { get; set; }
        public string CreateUserRealname { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string ModifyUserId { get; set; }
        public string ModifyUserRealname { get; set; }

        /// <summary>
        /// Called once from GetFrom with the raw UserId column value, which is already null when
        /// the column holds DBNull.
        /// </summary>
        protected abstract void GetUserId(object value);

        protected void GetFrom(DataTable dataTable)
        {
            // A null or empty table leaves every property unset and does not throw. Rows after the
            // first are ignored.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return;
            }
            DataRow row = dataTable.Rows[0];
            GetUserId(Value(row, UserTable.FieldUserId));
            FullName = Value(row, UserTable.FieldFullName) as string;
            // ChangeType converts whatever type the column holds. For example, a long 30 in the
            // Age column becomes int 30. A value that cannot be converted, or that overflows,
            // throws.
            Salary = (decimal?)Convert(row, UserTable.FieldSalary, typeof(decimal));
            Age = (int?)Convert(row, UserTable.FieldAge, typeof(int));
            Birthday = (DateTime?)Convert(row, UserTable.FieldBirthday, typeof(DateTime));
            // The 'as' casts give null instead of throwing when the column holds some other type.
            Photo = Value(row, UserTable.FieldPhoto) as byte[];
            AllowEdit = (int?)Convert(row, UserTable.FieldAllowEdit, typeof(int));
            AllowDelete = (int?)Convert(row, UserTable.FieldAllowDelete, typeof(int));
            Enabled = (int?)Convert(row, UserTable.FieldEnabled, typeof(int));
            DeleteMark = (int?)Convert(row, UserTable.FieldDeleteMark, typeof(int));
            Description = Value(row, UserTable.FieldDescription) as string;
            CreateDate = (DateTime?)Convert(row, UserTable.FieldCreateDate, typeof(DateTime));
            // ToString is used instead of 'as string', so a numeric or Guid id column still
            // becomes text.
            CreateUserId = Value(row, UserTable.FieldCreateUserId)?.ToString();
            CreateUserRealname = Value(row, UserTable.FieldCreateUserRealname) as string;
            ModifyDate = (DateTime?)Convert(row, UserTable.FieldModifyDate, typeof(DateTime));
            ModifyUserId = Value(row, UserTable.FieldModifyUserId)?.ToString();
            ModifyUserRealname = Value(row, UserTable.FieldModifyUserRealname) as string;
        }

        protected static object Value(DataRow row, string field)
        {
            // The DataRow indexer throws ArgumentException when the table has no column with this
            // name, so every listed column must be present.
            return row[field] == DBNull.Value ? null : row[field];
        }

        protected static object Convert(DataRow row, string field, Type type)
        {
            object value = Value(row, field);
            return value == null ? null : System.Convert.ChangeType(value, type);
        }
    }

    /// <summary>
    /// UserByInt 实体
    /// </summary>
    public class UserByIntEntity : UserEntity
    {
        public UserByIntEntity()
        { }

        public UserByIntEntity(DataTable dataTable)
        {
            GetFrom(dataTable);
        }

        public int? UserId { get; set; }

        protected override void GetUserId(object value)
        {
            // Accepts any value that Convert.ToInt32 accepts. For example, long 42 or the string
            // "42" both give 42, and a value outside the int range throws OverflowException.
            UserId = value == null ? (int?)null : System.Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// UserByGUID 实体
    /// </summary>
    public class UserByGUIDEntity : UserEntity
    {
        public UserByGUIDEntity()
        { }

        public UserByGUIDEntity(DataTable dataTable)
        {
            GetFrom(dataTable);
        }

        public string UserId { get; set; }

        protected override void GetUserId(object value)
        {
            // Any column type becomes its ToString text. A Guid column, for example, gives the
            // usual hyphenated form.
            UserId = value?.ToString();
        }
    }
}
