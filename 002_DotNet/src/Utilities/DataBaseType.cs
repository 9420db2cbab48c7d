namespace DotNet.Utilities
{
    /// <summary>
    /// 数据库类型
    /// </summary>   
    public enum DataBaseType
    {
        /// <summary>
        /// Oracle
        /// </summary>
        Oracle,
        /// <summary>
        /// SQL Server
        /// </summary>
        SqlServer,
        /// <summary>
        /// Access
        /// </summary>
        Access,
        /// <summary>
        /// DB2
        /// </summary>
        DB2,
        /// <summary>
        /// MySql
        /// </summary>
        MySql,
        /// <summary>
        /// SQLite
        /// </summary>
        SQLite
    }
}
