/*
 * Inserts, updates, reads and deletes rows of a user table keyed by UserId, using BaseManager and
 * SQLBuilder, and rebuilds that table's column-description rows. Add and Update forward to
 * AddEntity and UpdateEntity. Both pass the entity through SetEntity for the ten data columns,
 * then add audit columns: creator and modifier from UserInfo when it is set, and database-side
 * timestamps always. AddEntity sets the key according to the manager's Identity and ReturnId
 * flags, whether the entity carries a UserId, and the database type. Constructors chain so that a
 * table name applied last overrides the default one.
 */
namespace DotNet.Business
{
    using DotNet.DbUtilities;
    using DotNet.Manager;
	using DotNet.Model;
	using DotNet.Utilities;
	using System;

	/// <summary>
    /// UserByGUID
    /// </summary>
    public class UserByGUIDManager : BaseManager, IBaseManager
    {
		/// <summary>
		/// Picks the default table; every constructor that chains through this() starts from this
		/// name.
		/// </summary>
		public UserByGUIDManager()
            : base()
        {
			CurrentTableName = UserByGUIDTable.TableName;
		}
		
		/// <summary>
		/// Calls base() directly, so the default table name is never applied and the given name is
		/// used as is.
		/// </summary>
		public UserByGUIDManager(string tableName)
            : base()
        {
			CurrentTableName = tableName;
        }
        
        public UserByGUIDManager(IDbHelper dbHelper)
            : this()
        {
            this.DbHelper = dbHelper;
        }

        public UserByGUIDManager(BaseUserInfo userInfo)
            : this()
        {
            this.UserInfo = userInfo;
        }

        public UserByGUIDManager(IDbHelper dbHelper, BaseUserInfo userInfo)
            : this(dbHelper)
        {
            this.UserInfo = userInfo;
        }

        /// <summary>
        /// The table name is assigned after the chained constructors run, so it replaces the
        /// default set by this().
        /// </summary>
        public UserByGUIDManager(IDbHelper dbHelper, BaseUserInfo userInfo, string tableName)
            : this(dbHelper, userInfo)
        {
            this.CurrentTableName = tableName;
        }

         /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="userByGUIDEntity">实体</param>
        /// <returns>主键</returns>
        public string Add(UserByGUIDEntity userByGUIDEntity)
        {
            return this.AddEntity(userByGUIDEntity);
        }

        /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="userByGUIDEntity">实体</param>
        /// <param name="identity">自增量方式</param>
        /// <returns>主键</returns>
        public string Add(UserByGUIDEntity userByGUIDEntity, bool identity)
        {
            // Identity stays set on the manager. AddEntity still inserts the entity's own UserId,
            // without Identity, when the entity carries one.
            this.Identity = identity;
            return this.AddEntity(userByGUIDEntity);
        }

        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="userByGUIDEntity">实体</param>
        /// <returns>影响行数</returns>
        public int Update(UserByGUIDEntity userByGUIDEntity)
        {
            return this.UpdateEntity(userByGUIDEntity);
        }

        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public UserByGUIDEntity GetEntity(string id)
        {
            // Loads the row whose UserId equals id through the base Get and hands the result to
            // the entity's constructor for mapping.
            UserByGUIDEntity userByGUIDEntity = new UserByGUIDEntity(this.Get(UserByGUIDTable.FieldUserId, id));
            return userByGUIDEntity;
        }
		
        public string AddEntity(UserByGUIDEntity userByGUIDEntity)
        {
            // A supplied UserId becomes the return value unless the SQL Server identity branch
            // below replaces it; with no key and no identity result the method returns
            // string.Empty.
            string returnResult = string.Empty;
            if (userByGUIDEntity.UserId != null)
            {
                returnResult = userByGUIDEntity.UserId.ToString();
            }
            // A supplied UserId forces an explicit key insert for this call only; the manager's
            // Identity is left as it is for later Add calls.
            bool identity = this.Identity;
            if (userByGUIDEntity.UserId != null)
            {
                identity = false;
            }
            // The builder gets the per-call identity flag and the manager's ReturnId, and
            // BeginInsert is told UserId is the key column.
            SQLBuilder sqlBuilder = new SQLBuilder(this.DbHelper, identity,this.ReturnId);
            sqlBuilder.BeginInsert(this.CurrentTableName, UserByGUIDTable.FieldUserId);
            // Explicit-key path, taken whenever a UserId was supplied or when Identity is off.
            if (!identity)
            {
                sqlBuilder.SetValue(UserByGUIDTable.FieldUserId, userByGUIDEntity.UserId);
            }
            else
            {
                // Oracle without ReturnId takes the key from a sequence named after the table,
                // e.g. a CurrentTableName of UserByGUID gives SEQ_USERBYGUID.NEXTVAL.
                if (!this.ReturnId && this.DbHelper.CurrentDataBaseType == DataBaseType.Oracle)
                {
                    sqlBuilder.SetFormula(UserByGUIDTable.FieldUserId, "SEQ_" + this.CurrentTableName.ToUpper() + ".NEXTVAL ");
                }
                else
                {
                    // Oracle with ReturnId writes the entity's UserId as given; on other databases
                    // with identity on, no UserId value is set here.
                    if (identity && this.DbHelper.CurrentDataBaseType == DataBaseType.Oracle)
                    {
                        sqlBuilder.SetValue(UserByGUIDTable.FieldUserId, userByGUIDEntity.UserId);
                    }
                }
            }
            // Data columns go in before the audit columns; the builder collects all of them until
            // EndInsert.
            SetEntity(sqlBuilder, userByGUIDEntity);
            // Creator and modifier ids and names are written only when UserInfo is set, while both
            // dates use the database clock via SetDBNow whether or not it is.
            if (this.UserInfo != null)
            {
                sqlBuilder.SetValue(UserByGUIDTable.FieldCreateUserId, this.UserInfo.Id);
                sqlBuilder.SetValue(UserByGUIDTable.FieldCreateUserRealname, this.UserInfo.Realname);
            }
            sqlBuilder.SetDBNow(UserByGUIDTable.FieldCreateDate);
            if (this.UserInfo != null)
            {
                sqlBuilder.SetValue(UserByGUIDTable.FieldModifyUserId, this.UserInfo.Id);
                sqlBuilder.SetValue(UserByGUIDTable.FieldModifyUserRealname, this.UserInfo.Realname);
            }
            sqlBuilder.SetDBNow(UserByGUIDTable.FieldModifyDate);
            // Only SQL Server with identity takes the value EndInsert returns as the new key, e.g.
            // a generated 42 becomes "42"; every other path ignores that value.
            if (this.DbHelper.CurrentDataBaseType == DataBaseType.SqlServer && identity)
            {
                returnResult = sqlBuilder.EndInsert().ToString();
            }
            else
            {
                sqlBuilder.EndInsert();
            }

            return returnResult;
        }

        /// <summary>
        /// Rewrites the ten data columns and the modifier audit columns of the row matching the
        /// entity's UserId; create columns are never touched, and EndUpdate's result is returned as
        /// is.
        /// </summary>
        public int UpdateEntity(UserByGUIDEntity userByGUIDEntity)
        {
            SQLBuilder sqlBuilder = new SQLBuilder(this.DbHelper);
            sqlBuilder.BeginUpdate(this.CurrentTableName);
            SetEntity(sqlBuilder, userByGUIDEntity);
            if (this.UserInfo != null)
            {
                sqlBuilder.SetValue(UserByGUIDTable.FieldModifyUserId, this.UserInfo.Id);
                sqlBuilder.SetValue(UserByGUIDTable.FieldModifyUserRealname, this.UserInfo.Realname);
            }
            sqlBuilder.SetDBNow(UserByGUIDTable.FieldModifyDate);
            sqlBuilder.SetWhere(UserByGUIDTable.FieldUserId, userByGUIDEntity.UserId);
            return sqlBuilder.EndUpdate();
        }

        /// <summary>
        /// Shared by insert and update, so any column added here is written by both; on update all
        /// ten columns are set from the entity, including properties the caller left unfilled.
        /// </summary>
        private void SetEntity(SQLBuilder sqlBuilder, UserByGUIDEntity userByGUIDEntity)
        {
            sqlBuilder.SetValue(UserByGUIDTable.FieldFullName, userByGUIDEntity.FullName);
            sqlBuilder.SetValue(UserByGUIDTable.FieldSalary, userByGUIDEntity.Salary);
            sqlBuilder.SetValue(UserByGUIDTable.FieldAge, userByGUIDEntity.Age);
            sqlBuilder.SetValue(UserByGUIDTable.FieldBirthday, userByGUIDEntity.Birthday);
            sqlBuilder.SetValue(UserByGUIDTable.FieldPhoto, userByGUIDEntity.Photo);
            sqlBuilder.SetValue(UserByGUIDTable.FieldAllowEdit, userByGUIDEntity.AllowEdit);
            sqlBuilder.SetValue(UserByGUIDTable.FieldAllowDelete, userByGUIDEntity.AllowDelete);
            sqlBuilder.SetValue(UserByGUIDTable.FieldEnabled, userByGUIDEntity.Enabled);
            sqlBuilder.SetValue(UserByGUIDTable.FieldDeleteMark, userByGUIDEntity.DeleteMark);
            sqlBuilder.SetValue(UserByGUIDTable.FieldDescription, userByGUIDEntity.Description);
        }

        /// <summary>
        /// 删除表中的一条记录，根据主键。
        /// </summary>
        /// <param name="id">值</param>
        /// <returns>影响行数</returns>
        public int Delete(string id)
        {
            // Delegates to the base Delete, matching on the UserId column.
            return this.Delete(UserByGUIDTable.FieldUserId, id);
        }

        /// <summary>
        /// 生成数据库列属性表数据
        /// </summary>
        /// <returns></returns>
        public int SetTableColumns()
        {
            // The result sums the rows removed by the delete and the value returned by each of the
            // 17 column registrations below.
            int result = 0;
            string tableName = this.CurrentTableName;
            string tableCode = "UserByGUID";
            SQLBuilder sqlBuilder = new SQLBuilder(DbHelper);
            // Clears earlier description rows whose TableCode equals UserByGUIDTable.TableName; a
            // rerun replaces the rows below only when that name equals tableCode.
            sqlBuilder.BeginDelete(BaseTableColumnsTable.TableName);
            sqlBuilder.SetWhere(BaseTableColumnsTable.FieldTableCode, UserByGUIDTable.TableName);
            result += sqlBuilder.EndDelete();
            // Each call registers one column under the current table name and the fixed code, with
            // its display label, in the order listed.
            result += this.SetTableColumns(tableName, tableCode, "UserId", "主键");
            result += this.SetTableColumns(tableName, tableCode, "FullName", "姓名");
            result += this.SetTableColumns(tableName, tableCode, "Salary", "薪资");
            result += this.SetTableColumns(tableName, tableCode, "Age", "年龄");
            result += this.SetTableColumns(tableName, tableCode, "Birthday", "生日");
            result += this.SetTableColumns(tableName, tableCode, "Photo", "照片");
            result += this.SetTableColumns(tableName, tableCode, "AllowEdit", "允许编辑");
            result += this.SetTableColumns(tableName, tableCode, "AllowDelete", "允许删除");
            result += this.SetTableColumns(tableName, tableCode, "Enabled", "有效");
            result += this.SetTableColumns(tableName, tableCode, "DeleteMark", "删除标志");
            result += this.SetTableColumns(tableName, tableCode, "Description", "备注");
            result += this.SetTableColumns(tableName, tableCode, "CreateDate", "创建日期");
            result += this.SetTableColumns(tableName, tableCode, "CreateUserId", "创建用户主键");
            result += this.SetTableColumns(tableName, tableCode, "CreateUserRealname", "创建用户");
            result += this.SetTableColumns(tableName, tableCode, "ModifyDate", "修改日期");
            result += this.SetTableColumns(tableName, tableCode, "ModifyUserId", "修改用户主键");
            result += this.SetTableColumns(tableName, tableCode, "ModifyUserRealname", "修改用户");
            return result;
        }

    }
}
