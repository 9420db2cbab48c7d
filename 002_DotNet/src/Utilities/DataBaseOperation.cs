namespace DotNet.Utilities
{
    /// <summary>
    /// 数据库操作类型
    /// </summary>   
    public enum DataBaseOperation
    {
        /// <summary>
        /// 查询
        /// </summary>
        Select,
        /// <summary>
        /// 插入
        /// </summary>
        Insert,
        /// <summary>
        /// 更新
        /// </summary>
        Update,
        /// <summary>
        /// 删除
        /// </summary>
        Delete,
        /// <summary>
        /// 截断
        /// </summary>
        Truncate
    }
}
