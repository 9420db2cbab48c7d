namespace DotNet.Utilities.DbUtilities
{
    /// <summary>
    /// 一个逻辑库的分库分表布局：分库字段、各分库的取值范围，以及各表的分表范围
    /// </summary>
    public class DbSpliteInfo
    {
        public string DbName { get; set; }

        /// <summary>
        /// 决定分库分表的字段（实体的属性名）
        /// </summary>
        public string SpliteField { get; set; }

        public DbSpliteRangeInfo[] Ranges { get; set; }

        public TableSpliteInfo[] Tables { get; set; }
    }

    /// <summary>
    /// 分库字段值在 [Min, Max] 内的数据所在的分库
    /// </summary>
    public class DbSpliteRangeInfo
    {
        public long Min { get; set; }

        public long Max { get; set; }

        public string SpliteDbName { get; set; }

        public string ConnStr { get; set; }
    }

    /// <summary>
    /// 一个表在各分库中的分表
    /// </summary>
    public class TableSpliteInfo
    {
        public string TableName { get; set; }

        public TableSpliteRangeInfo[] Ranges { get; set; }
    }

    /// <summary>
    /// 分库 SpliteDbName 中，分库字段值在 [Min, Max] 内的数据所在的分表
    /// </summary>
    public class TableSpliteRangeInfo
    {
        public string SpliteDbName { get; set; }

        public long Min { get; set; }

        public long Max { get; set; }

        public string SpliteTableName { get; set; }
    }
}
