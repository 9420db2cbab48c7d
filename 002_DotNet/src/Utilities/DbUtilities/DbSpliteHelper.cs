/*
 * Routes an entity, or a raw split-field value, to one physical MongoDB database. On each call the
 * layout file path is read from appSettings, and the file is parsed once per path, then cached in
 * Layouts for the life of the process. The entity's split field is parsed as a long and matched
 * against each range's inclusive Min..Max, and the first range that matches wins. That range's
 * connection string becomes MongoClientSettings, the optional sync delegate may adjust them, and
 * then T is built by reflection from the settings and the database name.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using MongoDB.Driver;

namespace DotNet.Utilities.DbUtilities
{
    /// <summary>
    /// 分库路由：按分库布局文件（appSettings 的 MongoSpliteConfig，默认为程序目录下的 MongoSplite.json）选择分库
    /// </summary>
    public static class DbSpliteHelper
    {
        private class SpliteLayout
        {
            public DbSpliteInfo[] Databases { get; set; }
        }

        /// <summary>
        /// 已读取的布局文件，按路径
        /// </summary>
        private static readonly ConcurrentDictionary<string, SpliteLayout> Layouts = new ConcurrentDictionary<string, SpliteLayout>();

        /// <summary>
        /// 逻辑库的布局；没有布局的库不分库，返回 null
        /// </summary>
        internal static DbSpliteInfo GetLayout(string dbName)
        {
            string file = ConfigurationHelper.AppSettings("MongoSpliteConfig");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(AppContext.BaseDirectory, "MongoSplite.json");
            // The parsed file is cached by path, so later edits to the file are not seen. If
            // reading or parsing throws, nothing is cached, and the next call tries again. Under
            // concurrent first access the factory may run more than once, but only one result is
            // kept.
            SpliteLayout layout = Layouts.GetOrAdd(file, p => JsonUtilities.FastFromJson<SpliteLayout>(File.ReadAllText(p)));
            // A null Databases gives null, the same as "not split". If two entries share a DbName,
            // the first one is used.
            return layout.Databases?.FirstOrDefault(p => p.DbName == dbName);
        }

        internal static DbSpliteInfo GetRequiredLayout(string dbName)
        {
            DbSpliteInfo info = GetLayout(dbName);
            if (info == null)
                throw new Exception(string.Format("找不到数据库 {0} 的分库信息。", dbName));
            return info;
        }

        /// <summary>
        /// 实体的分库字段值
        /// </summary>
        internal static string GetSplitFieldValue(DbSpliteInfo info, object entity)
        {
            var property = entity.GetType().GetProperty(info.SpliteField);
            if (property == null)
                throw new ArgumentException(string.Format("{0} 没有分库字段 {1}。", entity.GetType().Name, info.SpliteField));
            // A null property value becomes string.Empty here, so InRange then fails in long.Parse
            // with a FormatException.
            return Convert.ToString(property.GetValue(entity));
        }

        internal static bool InRange(long min, long max, string splitFieldValue)
        {
            // Both bounds are inclusive. For example, "150" with Min 100 and Max 199 gives true,
            // and so does "199". Text that is not a number, or that is outside the long range,
            // throws here.
            long value = long.Parse(splitFieldValue);
            return value >= min && value <= max;
        }

        private static DbSpliteRangeInfo GetRange(DbSpliteInfo info, string splitFieldValue)
        {
            // Ranges are checked in file order. If two ranges overlap, for example 0..99 and
            // 50..149, the value 60 goes to the first one.
            DbSpliteRangeInfo range = info.Ranges.FirstOrDefault(p => InRange(p.Min, p.Max, splitFieldValue));
            if (range == null)
                throw new Exception(string.Format("数据库 {0} 没有分库字段值 {1} 所在的分库。", info.DbName, splitFieldValue));
            return range;
        }

        public static DbSpliteInfo GetDbSpliteInfo(string dbName, object entity, out DbSpliteRangeInfo spliteRange)
        {
            DbSpliteInfo info = GetRequiredLayout(dbName);
            spliteRange = GetRange(info, GetSplitFieldValue(info, entity));
            return info;
        }

        /// <summary>
        /// 逻辑库的全部分库；没有布局时 spliteInfo 为 null
        /// </summary>
        public static DbSpliteRangeInfo[] GetDbSpliteInfo(string dbName, out DbSpliteInfo spliteInfo)
        {
            spliteInfo = GetLayout(dbName);
            // Returns null both when the database has no layout and when its Ranges is null.
            return spliteInfo?.Ranges;
        }

        public static T GetDbHelper<T>(string dbName, object entity, Action<object> sync)
        {
            DbSpliteRangeInfo range;
            GetDbSpliteInfo(dbName, entity, out range);
            return GetDbHelper<T>(range, sync);
        }

        public static T GetDbHelper<T>(string dbName, string splitFieldValue, Action<object> sync)
        {
            return GetDbHelper<T>(GetRange(GetRequiredLayout(dbName), splitFieldValue), sync);
        }

        /// <summary>
        /// 由分库的连接串生成其 MongoClientSettings，交给 sync 同步后，生成该分库的数据库帮助类
        /// </summary>
        public static T GetDbHelper<T>(DbSpliteRangeInfo spliteRange, Action<object> sync)
        {
            MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(spliteRange.ConnStr));
            if (sync != null)
                sync(mcs);
            // T must have a public constructor taking (MongoClientSettings, string), or Activator
            // throws. The sync delegate has already seen the same settings object, so any change
            // it made is passed on to the helper.
            return (T)Activator.CreateInstance(typeof(T), mcs, spliteRange.SpliteDbName);
        }
    }
}
