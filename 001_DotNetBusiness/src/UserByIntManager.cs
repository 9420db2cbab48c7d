/*
 * Manages rows of a user table with an integer UserId key. Add and Update forward to AddEntity and
 * UpdateEntity, GetEntity and Delete find a row by UserId through BaseManager, and SetTableColumns
 * rebuilds the column-description rows. Both writes pass through SetEntity for the ten data
 * columns, then set modifier fields from UserInfo when present and database-side timestamps
 * always. AddEntity chooses how to set the key from the manager's Identity and ReturnId flags and
 * the database type only, never from whether the entity already has a UserId. The parameterless
 * constructor also sets PrimaryKey, which constructors chaining through it inherit.
 */
namespace DotNet.Business
{
    using DotNet.DbUtilities;
	using DotNet.Manager;
	using DotNet.Model;
	using DotNet.Utilities;
	using System;

	/// <summary>
    /// UserByInt
    /// </summary>
    public class UserByIntManager : BaseManager, IBaseManager
    {
		/// <summary>
		/// Sets both table name and PrimaryKey; constructors that chain through this() get both.
		/// </summary>
		public UserByIntManager()
            : base()
        {
			CurrentTableName = UserByIntTable.TableName;
			PrimaryKey = "UserId";
		}
		
		/// <summary>
		/// Calls base() directly, so PrimaryKey keeps whatever BaseManager gives it and only the
		/// table name is set here.
		/// </summary>
		public UserByIntManager(string tableName)
            : base()
        {
			CurrentTableName = tableName;
        }
        
        public UserByIntManager(IDbHelper dbHelper)
            : this()
        {
            this.DbHelper = dbHelper;
        }

        public UserByIntManager(BaseUserInfo userInfo)
            : this()
        {
            this.UserInfo = userInfo;
        }

        public UserByIntManager(IDbHelper dbHelper, BaseUserInfo userInfo)
            : this(dbHelper)
        {
            this.UserInfo = userInfo;
        }

        /// <summary>
        /// The table name is set after the chain and overrides the default, while PrimaryKey stays
        /// UserId.
        /// </summary>
        public UserByIntManager(IDbHelper dbHelper, BaseUserInfo userInfo, string tableName)
            : this(dbHelper, userInfo)
        {
            this.CurrentTableName = tableName;
        }

         /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="userByIntEntity">实体</param>
        /// <returns>主键</returns>
        public string Add(UserByIntEntity userByIntEntity)
        {
            return this.AddEntity(userByIntEntity);
        }

        /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="userByIntEntity">实体</param>
        /// <param name="identity">自增量方式</param>
        /// <returns>主键</returns>
        public string Add(UserByIntEntity userByIntEntity, bool identity)
        {
            // Stored on the manager, so this flag also governs every later Add on the same
            // instance.
            this.Identity = identity;
            return this.AddEntity(userByIntEntity);
        }

        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="userByIntEntity">实体</param>
        /// <returns>影响行数</returns>
        public int Update(UserByIntEntity userByIntEntity)
        {
            return this.UpdateEntity(userByIntEntity);
        }

        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public UserByIntEntity GetEntity(int id)
        {
            // Looks up the integer key through the base Get and maps the result through the
            // entity's constructor.
            UserByIntEntity userByIntEntity = new UserByIntEntity(this.Get(UserByIntTable.FieldUserId, id));
            return userByIntEntity;
        }
		
        public string AddEntity(UserByIntEntity userByIntEntity)
        {
            // Stays string.Empty unless the SQL Server identity branch below fills it, so other
            // databases return no key even when the insert succeeds.
            string returnResult = string.Empty;

            SQLBuilder sqlBuilder = new SQLBuilder(this.DbHelper, this.Identity,this.ReturnId);
            sqlBuilder.BeginInsert(this.CurrentTableName, UserByIntTable.FieldUserId);
            // With Identity off, the entity's own UserId is inserted, so the caller must supply
            // the key.
            if (!this.Identity)
            {
                sqlBuilder.SetValue(UserByIntTable.FieldUserId, userByIntEntity.UserId);
            }
            else
            {
                // Oracle without ReturnId takes the key from the sequence named after the table,
                // e.g. a CurrentTableName of UserByInt gives SEQ_USERBYINT.NEXTVAL.
                if (!this.ReturnId && this.DbHelper.CurrentDataBaseType == DataBaseType.Oracle)
                {
                    sqlBuilder.SetFormula(UserByIntTable.FieldUserId, "SEQ_" + this.CurrentTableName.ToUpper() + ".NEXTVAL ");
                }
                else
                {
                    // Oracle with ReturnId inserts the entity's UserId; other databases with
                    // Identity on set no UserId value here.
                    if (this.Identity && this.DbHelper.CurrentDataBaseType == DataBaseType.Oracle)
                    {
                        sqlBuilder.SetValue(UserByIntTable.FieldUserId, userByIntEntity.UserId);
                    }
                }
            }
            SetEntity(sqlBuilder, userByIntEntity);
            // Creator and modifier ids and names come from UserInfo only when it is set; both
            // dates are set on every insert via SetDBNow.
            if (this.UserInfo != null)
            {
                sqlBuilder.SetValue(UserByIntTable.FieldCreateUserId, this.UserInfo.Id);
                sqlBuilder.SetValue(UserByIntTable.FieldCreateUserRealname, this.UserInfo.Realname);
            }
            sqlBuilder.SetDBNow(UserByIntTable.FieldCreateDate);
            if (this.UserInfo != null)
            {
                sqlBuilder.SetValue(UserByIntTable.FieldModifyUserId, this.UserInfo.Id);
                sqlBuilder.SetValue(UserByIntTable.FieldModifyUserRealname, this.UserInfo.Realname);
            }
            sqlBuilder.SetDBNow(UserByIntTable.FieldModifyDate);
            // SQL Server with Identity turns EndInsert's result into the returned key, e.g. 7
            // becomes "7"; other paths discard it.
            if (this.DbHelper.CurrentDataBaseType == DataBaseType.SqlServer && this.Identity)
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
        /// Updates by the entity's UserId: data columns and modifier fields change, create fields
        /// do not, and EndUpdate's result is returned unchanged.
        /// </summary>
        public int UpdateEntity(UserByIntEntity userByIntEntity)
        {
            SQLBuilder sqlBuilder = new SQLBuilder(this.DbHelper);
            sqlBuilder.BeginUpdate(this.CurrentTableName);
            SetEntity(sqlBuilder, userByIntEntity);
            if (this.UserInfo != null)
            {
                sqlBuilder.SetValue(UserByIntTable.FieldModifyUserId, this.UserInfo.Id);
                sqlBuilder.SetValue(UserByIntTable.FieldModifyUserRealname, this.UserInfo.Realname);
            }
            sqlBuilder.SetDBNow(UserByIntTable.FieldModifyDate);
            sqlBuilder.SetWhere(UserByIntTable.FieldUserId, userByIntEntity.UserId);
            return sqlBuilder.EndUpdate();
        }

        /// <summary>
        /// Used by both insert and update, so every update sets all ten data columns from the
        /// entity, whether filled or not.
        /// </summary>
        private void SetEntity(SQLBuilder sqlBuilder, UserByIntEntity userByIntEntity)
        {
            sqlBuilder.SetValue(UserByIntTable.FieldFullName, userByIntEntity.FullName);
            sqlBuilder.SetValue(UserByIntTable.FieldSalary, userByIntEntity.Salary);
            sqlBuilder.SetValue(UserByIntTable.FieldAge, userByIntEntity.Age);
            sqlBuilder.SetValue(UserByIntTable.FieldBirthday, userByIntEntity.Birthday);
            sqlBuilder.SetValue(UserByIntTable.FieldPhoto, userByIntEntity.Photo);
            sqlBuilder.SetValue(UserByIntTable.FieldAllowEdit, userByIntEntity.AllowEdit);
            sqlBuilder.SetValue(UserByIntTable.FieldAllowDelete, userByIntEntity.AllowDelete);
            sqlBuilder.SetValue(UserByIntTable.FieldEnabled, userByIntEntity.Enabled);
            sqlBuilder.SetValue(UserByIntTable.FieldDeleteMark, userByIntEntity.DeleteMark);
            sqlBuilder.SetValue(UserByIntTable.FieldDescription, userByIntEntity.Description);
        }

        /// <summary>
        /// 删除表中的一条记录，根据主键。
        /// </summary>
        /// <param name="id">值</param>
        /// <returns>影响行数</returns>
        public int Delete(int id)
        {
            // Matches on UserId through the base Delete.
            return this.Delete(UserByIntTable.FieldUserId, id);
        }

        /// <summary>
        /// 生成数据库列属性表数据
        /// </summary>
        /// <returns></returns>
        public int SetTableColumns()
        {
            // The result is the deleted row count plus the value returned by each of the 17
            // registrations below.
            int result = 0;
            string tableName = this.CurrentTableName;
            string tableCode = "UserByInt";
            SQLBuilder sqlBuilder = new SQLBuilder(DbHelper);
            // Removes earlier rows whose TableCode equals UserByIntTable.TableName before
            // registering, so a rerun replaces them only when that name equals tableCode.
            sqlBuilder.BeginDelete(BaseTableColumnsTable.TableName);
            sqlBuilder.SetWhere(BaseTableColumnsTable.FieldTableCode, UserByIntTable.TableName);
            result += sqlBuilder.EndDelete();
            // Columns are registered under the current table name and the fixed code, each with
            // its display label.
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
