/*
 * Gives table and column names as string constants for three tables. UserByIntTable and
 * UserByGUIDTable inherit every Field constant from UserTable, so UserByIntTable.FieldUserId and
 * UserByGUIDTable.FieldUserId are the same string. Only TableName tells the two user tables apart.
 * BaseTableColumnsTable stands alone with its own four column names.
 */
namespace DotNet.Model
{
    /// <summary>
    /// UserByInt 与 UserByGUID 两表共有的字段名
    /// </summary>
    public class UserTable
    {
        /// <summary>
        /// The key column has the same name in both user tables even though their key types differ,
        /// so the name alone does not say whether a value must be an integer or a string.
        /// </summary>
        public const string FieldUserId = "UserId";
        public const string FieldFullName = "FullName";
        public const string FieldSalary = "Salary";
        public const string FieldAge = "Age";
        public const string FieldBirthday = "Birthday";
        public const string FieldPhoto = "Photo";
        public const string FieldAllowEdit = "AllowEdit";
        public const string FieldAllowDelete = "AllowDelete";
        public const string FieldEnabled = "Enabled";
        public const string FieldDeleteMark = "DeleteMark";
        public const string FieldDescription = "Description";
        public const string FieldCreateDate = "CreateDate";
        public const string FieldCreateUserId = "CreateUserId";
        public const string FieldCreateUserRealname = "CreateUserRealname";
        public const string FieldModifyDate = "ModifyDate";
        public const string FieldModifyUserId = "ModifyUserId";
        public const string FieldModifyUserRealname = "ModifyUserRealname";
    }

    /// <summary>
    /// UserByInt 表：整数主键
    /// </summary>
    public class UserByIntTable : UserTable
    {
        /// <summary>
        /// TableName sits in each subclass rather than in UserTable because the base holds only the
        /// shared column names.
        /// </summary>
        public const string TableName = "UserByInt";
    }

    /// <summary>
    /// UserByGUID 表：字符串主键
    /// </summary>
    public class UserByGUIDTable : UserTable
    {
        public const string TableName = "UserByGUID";
    }

    /// <summary>
    /// BaseTableColumns 表：数据表的列说明
    /// </summary>
    public class BaseTableColumnsTable
    {
        public const string TableName = "BaseTableColumns";
        public const string FieldTableCode = "TableCode";
        /// <summary>
        /// FieldTableName names a column that holds some table's name, which is not the same thing
        /// as the TableName constant above, which names this table itself.
        /// </summary>
        public const string FieldTableName = "TableName";
        public const string FieldColumnCode = "ColumnCode";
        public const string FieldColumnName = "ColumnName";
    }
}
