/*
 * Wraps one MongoDB database for inserts, updates, deletes, paged queries, collection and index
 * creation, and sharding chunk commands. It uses the legacy MongoDatabase API and the
 * IMongoDatabase API side by side on a single client. Many operations take a split flag. When it
 * is set, DbSpliteHelper supplies a helper for the target database and TableSpliteHelper the
 * target table name, chosen from the entity or from splitFieldValue, and the method calls itself
 * on that helper with split off. Bulk insert and delete group entities by database and table,
 * write each group in parallel and merge the results. The paged GetList overloads instead fan out
 * over every split database and table when no split value is given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Builders;

using DotNet.Utilities;
using DotNet.Utilities.DbUtilities;

namespace DotNet.Utilities
{
    /// <summary>
    /// 用于操作MongoDB数据库的类。
    /// </summary>
    public class MongoDbHelper
    {
        #region CollationDefine辅助类
        /// <summary>
        /// 用于反序列化查询表CollationDefine索引编码的方法返回值信息的类型定义。
        /// </summary>
        [Serializable]
        [DataContract]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
        public class CollationDefine
        {
            /// <summary>
            /// Starts as a LocaleDefine whose locale is "zh", so a document without a collation
            /// element still yields a usable locale; BsonIgnoreExtraElements lets the returned
            /// document carry other fields without failing deserialization.
            /// </summary>
            private MongoDbHelper.LocaleDefine _collation = new MongoDbHelper.LocaleDefine();
            public MongoDbHelper.LocaleDefine collation
            {
                get { return _collation; }
                set { _collation = value; }
            }
        }
        /// <summary>
        /// 用于反序列化查询表CollationDefine索引编码的方法返回值信息的类型定义。
        /// </summary>
        public class LocaleDefine
        {
            /// <summary>
            /// The "zh" default stays when the deserialized document has no locale element.
            /// </summary>
            private string _locale = "zh";
            public string locale
            {
                get { return _locale; }
                set { _locale = value; }
            }
        }
        #endregion

        #region 私有成员
        private string _ConnectionString = "";
        /// <summary>
        /// Set by both constructors; it names the database for both handles and is the lookup key
        /// for split information in BulkWrite, Delete and GetList.
        /// </summary>
        private string _DbName = "";

        /// <summary>
        /// The one client behind both database handles; ClientSettings exposes its settings and
        /// SyncConnectSetting copies its SocketTimeout into split connections.
        /// </summary>
        private MongoClient _ClientInstance = null;
        
        /// <summary>
        /// _Database is the legacy handle from GetServer, used by most single-document operations
        /// and by index and collection creation; _IDatabase is the interface handle used by the
        /// filter and expression GetList overloads and by Max and Min. Both address the same
        /// database name.
        /// </summary>
        private MongoDatabase _Database = null;
        private IMongoDatabase _IDatabase = null;
        #endregion
        #region 构造方法
        /// <summary>
        /// Builds one client from the connection string and opens both the legacy and the interface
        /// handle on dbName, so every method below can use either API.
        /// </summary>
        public MongoDbHelper(string connectionString, string dbName)
        {
            _ClientInstance = new MongoClient(connectionString);
            _DbName = dbName;

            _Database = _ClientInstance.GetServer().GetDatabase(_DbName);
            _IDatabase = _ClientInstance.GetDatabase(_DbName);
        }
        /// <summary>
        /// Same as the string constructor but from prepared settings; GetList uses this form after
        /// SyncConnectSetting has adjusted the settings for a split database.
        /// </summary>
        public MongoDbHelper(MongoClientSettings mcs, string dbName)
        {
            _ClientInstance = new MongoClient(mcs);
            _DbName = dbName;

            _Database = _ClientInstance.GetServer().GetDatabase(_DbName);
            _IDatabase = _ClientInstance.GetDatabase(_DbName);
        }
        #endregion

        /// <summary>
        /// Returns the live settings of this client, the same object SyncConnectSetting reads the
        /// socket timeout from.
        /// </summary>
        public MongoClientSettings ClientSettings
        {
            get
            {
                return _ClientInstance.Settings;
            }
        }

        #region 1、增加操作支持：mongoCollection.Insert<T>(entity);
        /// <summary>
        /// 插入数据到指定的MongoDB数据表。
        /// </summary>
        /// <typeparam name="T">插入数据实体类（数据表映射类）。</typeparam>
        /// <param name="tableName">要插入数据的数据表名。</param>
        /// <param name="entity">插入的数据实体类（数据表映射类）。</param>
        /// <param name="split">是否进行了分库。</param>
        /// <returns>插入数据后的返回信息。</returns>
        public WriteConcernResult Insert<T>(string tableName, T entity, bool split = false)
        {
            WriteConcernResult wcr = null;
            if (split)
            {
                // With split set, the entity itself picks the target: DbSpliteHelper returns a
                // helper for its database and TableSpliteHelper the table name derived from it.
                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name, entity, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName, entity);

                // The recursive call leaves split at its default false, so the target helper ends
                // in the else branch and does a plain insert into the split table.
                wcr = dbHelper.Insert(spliteTableName, entity);
            }
            else
            {
                var mongoCollection = _Database.GetCollection<T>(tableName);
                // WriteConcern(1) waits for acknowledgment from the primary, so a rejected insert,
                // such as a duplicate _id, is reported to the caller instead of passing unnoticed.
                wcr = mongoCollection.Insert(entity, new WriteConcern(1));
            }
            return wcr;
        }
        #endregion

        #region 2、更新或插入操作支持：mongoCollection.Update<T>(entity, query, update, WriteConcern.Acknowledged);
        /// <summary>
        /// 更新指定实体的属性到指定的MongoDB数据表，如果不存在，则进行插入操作。
        /// </summary>
        /// <typeparam name="T">更新或插入数据实体类（数据表映射类）。</typeparam>
        /// <param name="tableName">要更新或插入数据的数据表名。</param>
        /// <param name="query">IMongoQuery的实现。</param>
        /// <param name="update">IMongoUpdate的实现。</param>
        /// <param name="split">是否进行了分库。</param>
        /// <param name="splitFieldValue"></param>
        /// <returns></returns>
        public WriteConcernResult UpdateOrInsert<T>(string tableName
            , IMongoQuery query
            , IMongoUpdate update
            , bool split = false
            , string splitFieldValue = "")
        {
            // Upsert makes the server insert a document built from the query and the update when
            // nothing matches; without the Multi flag only the first matching document is updated.
            MongoUpdateOptions muo = new MongoUpdateOptions
            {
                Flags = UpdateFlags.Upsert,
                WriteConcern = new WriteConcern(1),
            };

            WriteConcernResult wcr = null;
            if (split)
            {
                // Query and update carry no entity to route by, so a split call must supply
                // splitFieldValue; an empty value throws before any routing.
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name
                    , splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name
                    , tableName, splitFieldValue);

                // Passing split false makes the target helper run the plain upsert on the split
                // table with the same options.
                wcr = dbHelper.UpdateOrInsert<T>(spliteTableName, query, update, false, "");
            }
            else
            {
                var mongoCollection = _Database.GetCollection<T>(tableName);
                wcr = mongoCollection.Update(query, update, muo);
            }
            return wcr;
        }
        #endregion

        #region 3、安全插入方式支持：mongoCollection.Insert<T>(entity, WriteConcern.Acknowledged);
        /// <summary>
        /// 以安全方式插入数据到指定的MongoDB数据表。
        /// <remarks>
        /// 插入的数据实体类主键需要被关联到ObjectId。
        /// </remarks>
        /// </summary>
        /// <typeparam name="T">更新的数据实体类（数据表映射类）。</typeparam>
        /// <param name="tableName">要插入数据的数据表名。</param>
        /// <param name="entity"></param>
        /// <param name="split">是否进行了分库。</param>
        /// <returns>插入数据后的返回信息。</returns>
        public WriteConcernResult SafeInsert<T>(string tableName, T entity, bool split = false)
        {
            // Delegates to Insert, so it routes and acknowledges exactly as Insert does.
            return Insert<T>(tableName, entity, split);
        }
        #endregion
        #region 4、BulkWrite批量写操作支持
        /// <summary>
        /// 批量增加数据集。
        /// MongoCollection提供了BulkWrite实现批量操作的接口，本函数返回的是操作结果。
        /// bulkWriteResult.DeletedCount：删除数据的条数( bulkWriteResult.DeletedCount)
        ///	bulkWriteResult.InsertedCount：插入数据的条数(bulkWriteResult.InsertedCount)
        ///	bulkWriteResult.MatchedCount：查询到删除数据的条数(bulkWriteResult.MatchedCount)
        /// bulkWriteResult.RequestId：请求ID
        /// 以下两个功能删除操作中没有看到实现的代码:
        /// bulkWriteResult.ModifiedCount：更新数据的条数(bulkWriteResult.ModifiedCount)
        /// bulkWriteResult.Upserts：浏览所有更新和插入的数据(bulkWriteResult.Upserts)
        /// </summary>
        /// <param name="tableName">要批量操作数据的数据表名。</param>
        /// <param name="list">要批量操作的数据集。</param>
        /// <returns>批量操作数据集后返回的操作结果信息。</returns>
        public BulkWriteResult BulkWrite<T>(string tableName, List<T> list, bool split = false)
        {
            BulkWriteResult result = null;
            if (split)
            {
                // key : value --> spliteDbName|spliteTableName : BulkWriteModels
                ConcurrentDictionary<string, MongoDbHelper> splitDbs = new ConcurrentDictionary<string, MongoDbHelper>();
                // splitDbs holds one helper per key and splitBulks one bag of insert models per
                // key; both are concurrent collections because the loop below fills them from many
                // threads.
                ConcurrentDictionary<string, ConcurrentBag<WriteModel<T>>> splitBulks
                    = new ConcurrentDictionary<string, ConcurrentBag<WriteModel<T>>>();

                // Phase one groups the list: each entity is routed independently and in parallel,
                // by database through DbSpliteHelper and by table through TableSpliteHelper.
                Parallel.For(0, list.Count, (i) =>
                {
                    T entity = list[i];

                    DbSpliteRangeInfo spliteDbsri = null;
                    // spliteDbsri, filled through the out parameter, describes the split database;
                    // its SpliteDbName forms the first half of the group key and the same object
                    // builds the helper.
                    DbSpliteInfo spliteDbsInfo = DbSpliteHelper.GetDbSpliteInfo(_DbName, entity, out spliteDbsri);
                    string spliteTableName = TableSpliteHelper.GetSpliteTableName(
                        _DbName, tableName, entity);

                    string spliteInfo = string.Format("{0}|{1}", spliteDbsri.SpliteDbName, spliteTableName);
                    // ContainsKey followed by TryAdd can let two threads each build a helper for
                    // one key; TryAdd keeps only the first, and the other helper is dropped.
                    if (!splitDbs.ContainsKey(spliteInfo))
                    {
                        MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(spliteDbsri, SyncConnectSetting);
                        splitDbs.TryAdd(spliteInfo, dbHelper);
                    }
                    // The indexer after TryAdd finds the bag whichever thread added it, so every
                    // entity lands in its group's bag. Bags keep no order, so insert order within
                    // a group need not follow the list.
                    if (!splitBulks.ContainsKey(spliteInfo))
                        splitBulks.TryAdd(spliteInfo, new ConcurrentBag<WriteModel<T>>());
                    splitBulks[spliteInfo].Add(new InsertOneModel<T>(list[i]));
                });

                // Phase two runs one bulk write per key, at most 16 at a time; each results[i] is
                // written by exactly one iteration, so the array needs no lock.
                string[] tableKeys = splitDbs.Keys.ToArray();
                BulkWriteResult[] results = new BulkWriteResult[tableKeys.Length];
                Parallel.For(0, tableKeys.Length, new ParallelOptions { MaxDegreeOfParallelism = 16 }
                , (i) =>
                    {
                        string spliteInfo = tableKeys[i];
                        MongoDbHelper dbHelper = splitDbs[spliteInfo];

                        WriteModel<T>[] modelArray = splitBulks[spliteInfo].ToArray();
                        // Split('|')[1] takes the table half of the key, e.g. "db1|tab1" gives
                        // "tab1", which holds as long as the database name contains no '|'. This
                        // overload writes to the helper's own database.
                        BulkWriteResult bwr = dbHelper.BulkWrite<T>(spliteInfo.Split('|')[1], modelArray);
                        results[i] = bwr;
                    });

                // An empty list yields no keys, so result stays null.
                if(results.Length > 0)
                    result = MergeBulkWriteResults<T>(results);
            }
            else
            {
                // Each index is written once by its own iteration, so the model array keeps list
                // order. BulkWrite with default options is ordered and stops at the first failing
                // insert.
                WriteModel<T>[] bulkModels = new WriteModel<T>[list.Count];
                Parallel.For(0, list.Count, (i) =>
                    {
                        bulkModels[i] = new InsertOneModel<T>(list[i]);
                    });

                // The non-split path writes through an IMongoDatabase taken from the client and
                // returns the driver's result as is, without merging.
                result = _ClientInstance.GetDatabase(_DbName).GetCollection<T>(tableName).BulkWrite(bulkModels);
            }

            return result;
        }
        /// <summary>
        /// 合并各分库分表批量操作的返回信息，各项计数为所有分组之和。
        /// </summary>
        /// <param name="results">各分组批量操作的返回信息。</param>
        /// <returns>合并后的批量操作返回信息。</returns>
        private static BulkWriteResult MergeBulkWriteResults<T>(BulkWriteResult[] results)
        {
            // Each element is cast to BulkWriteResult<T>, so every part must be of that type or
            // Cast throws. Counts are summed; for example, groups inserting 3 and 5 give an
            // InsertedCount of 8. ModifiedCount is summed only when every part reports it,
            // otherwise it is null, and processed requests and upserts are concatenated in results
            // order.
            BulkWriteResult<T>[] typedResults = results.Cast<BulkWriteResult<T>>().ToArray();
            return new BulkWriteResult<T>.Acknowledged(typedResults.Sum(r => r.RequestCount)
                , typedResults.Sum(r => r.MatchedCount), typedResults.Sum(r => r.DeletedCount)
                , typedResults.Sum(r => r.InsertedCount)
                , typedResults.All(r => r.IsModifiedCountAvailable) ? typedResults.Sum(r => r.ModifiedCount) : (long?)null
                , typedResults.SelectMany(r => r.ProcessedRequests).ToList()
                , typedResults.SelectMany(r => r.Upserts).ToList());
        }
        /// <summary>
        /// 查询某MongoDB集合的数据行数。
        /// </summary>
        /// <param name="collectName"></param>
        /// <returns></returns>
        public long GetCollectionRecordCount(string collectName)
        {
            // Counts every document in the collection through the legacy handle, with no filter
            // and no split routing.
            return this._Database.GetCollection(collectName).Count();
        }
        /// <summary>
        /// 获取当前数据库中所有数据表的集合名称。
        /// </summary>
        /// <returns>当前数据库中所有数据表的集合名称。</returns>
        public List<string> GetTableNames()
        {
            // Lists the collection names of this helper's own database only, not those of any
            // split database.
            return _Database.GetCollectionNames().ToList();
        }

        /// <summary>
        /// 执行批量操作。
        /// MongoCollection提供了BulkWrite实现批量操作的接口，本函数返回的是操作结果。
        /// </summary>
        /// <param name="tableName">要批量操作的数据表。</param>
        /// <param name="bulkModels">批量写操作模型。</param>
        /// <returns>批量操作返回信息。</returns>
        public BulkWriteResult BulkWrite<T>(string tableName, WriteModel<T>[] bulkModels)
        {
            BulkWriteResult result = null;

            // No split routing happens here: writes go to tableName in this helper's database,
            // which is how the split BulkWrite reaches each group's target.
            result = _ClientInstance.GetDatabase(_DbName).GetCollection<T>(tableName).BulkWrite(bulkModels);
            return result;
        }
        /// <summary>
        /// 更新指定集合中的指定实体类的信息。
        /// </summary>
        /// <typeparam name="T">泛型实体类。</typeparam>
        /// <param name="tableName">要更新的集合的名称。</param>
        /// <param name="query">匹配更新查询。</param>
        /// <param name="update">更新。</param>
        /// <param name="split">是否进行了分库。</param>
        /// <param name="splitFieldValue">分库字段的值。</param>
        /// <returns>执行更新操作后的返回信息。</returns>
        public WriteConcernResult Update<T>(string tableName, IMongoQuery query, IMongoUpdate update
            , bool split = false, string splitFieldValue = "")
        {
            WriteConcernResult wcr = null;
            if (split)
            {
                // As in UpdateOrInsert, splitFieldValue alone chooses database and table; an empty
                // value throws before any routing.
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                wcr = dbHelper.Update<T>(spliteTableName, query, update);
            }
            else
            {
                MongoCollection mongoCollection = _Database.GetCollection<T>(tableName);
                // Without update flags the legacy Update changes only the first matching document
                // and inserts nothing when there is no match.
                wcr = mongoCollection.Update(query, update, new WriteConcern(1));
            }
            return wcr;
        }
        /// <summary>
        /// 从指定的table中删除符合条件的记录。
        /// 此方法最快。
        /// </summary>
        /// <typeparam name="T">删除的数据实体类（数据表映射类）。</typeparam>
        /// <param name="tableName">要从中删除数据的数据表名。</param>
        /// <param name="list">需要删除的记录的id属性的集合。默认情况下，该集合类型下的每个项的类型下都含有一个Id属性。</param>
        /// <param name="split">是否已经进行了分库。</param>
        /// <returns></returns>
        public BulkWriteResult Delete<T>(string tableName, List<T> list, bool split = false)
        {
            BulkWriteResult result = null;
            // An empty list returns null at once, so callers get null rather than a zero-count
            // result.
            if (list.Count < 1) return result;

            if (split)
            {
                // key : value --> spliteDbName|spliteTableName : EntityList
                ConcurrentDictionary<string, ConcurrentBag<T>> splitBulks
                    = new ConcurrentDictionary<string, ConcurrentBag<T>>();
                // Same grouping as BulkWrite, but each bag holds the entities themselves, because
                // the per-group Delete builds its own remove operations from their Id.
                ConcurrentDictionary<string, MongoDbHelper> splitDbs = new ConcurrentDictionary<string, MongoDbHelper>();
                
                Parallel.For(0, list.Count, (i) =>
                {
                    T entity = list[i];

                    DbSpliteRangeInfo spliteDbsri = null;
                    DbSpliteInfo spliteDbsInfo = DbSpliteHelper.GetDbSpliteInfo(_DbName, entity, out spliteDbsri);
                    string spliteTableName = TableSpliteHelper.GetSpliteTableName(
                        _DbName, tableName, entity);

                    string spliteInfo = string.Format("{0}|{1}", spliteDbsri.SpliteDbName, spliteTableName);
                    if (!splitDbs.ContainsKey(spliteInfo))
                    {
                        MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(spliteDbsri, SyncConnectSetting);
                        splitDbs.TryAdd(spliteInfo, dbHelper);
                    }

                    if (!splitBulks.ContainsKey(spliteInfo))
                        splitBulks.TryAdd(spliteInfo, new ConcurrentBag<T>());
                    splitBulks[spliteInfo].Add(entity);
                });
                
                string[] dbHelperKeys = splitDbs.Keys.ToArray();
                BulkWriteResult[] results = new BulkWriteResult[dbHelperKeys.Length];
                // Each group is deleted by a recursive Delete on its helper with split left false,
                // so it runs the ordered removal below in that database; at most 16 groups run at
                // once.
                Parallel.For(0, dbHelperKeys.Length, new ParallelOptions { MaxDegreeOfParallelism = 16 }
                , (i) =>
                {
                    string spliteInfo = dbHelperKeys[i];
                    MongoDbHelper dbHelper = splitDbs[spliteInfo];
                    T[] entities = splitBulks[spliteInfo].ToArray();

                    BulkWriteResult subBwr = dbHelper.Delete(
                        spliteInfo.Split('|')[1], new List<T>(entities));

                    results[i] = subBwr;
                });
                
                // The list held at least one entity, and each entity adds a key, so results is
                // non-empty and the merge runs on this path.
                if (results.Length > 0)
                    result = MergeBulkWriteResults<T>(results);
            }
            else
            {
                // The ordered bulk runs the removals in list order and stops at the first error.
                BulkWriteOperation<T> bulk = _Database.GetCollection<T>(tableName).InitializeOrderedBulkOperation();
                foreach (var item in list)
                {
                    // Id is read by reflection, so T needs a public Id property with a non-null
                    // value, or GetValue or ToString throws. The filter compares _id with that
                    // string, so it matches documents whose _id is stored as that string.
                    // RemoveOne deletes at most one document per entity.
                    bulk.Find(Query.EQ("_id", typeof(T).GetProperty("Id").GetValue(item).ToString())).RemoveOne();//传递字符串值
                }
                // Execute sends all queued removals with acknowledgment from the primary and
                // returns their counts.
                result = bulk.Execute(new WriteConcern(1));
            }
            return result;
        }


        /// <summary>
        /// 从指定的数据表中删除符合条件的记录。
        /// </summary>
        /// <param name="tableName">要删除的记录的数据表名。</param>
        /// <param name="listQuery">查询条件集合。</param>
        /// <param name="split">是否已经进行了分库。</param>
        /// <param name="removeOne">是否只删除匹配到的第一条记录。</param>
        /// <returns>服务器响应结果信息。</returns>
        public WriteConcernResult Remove(string tableName, List<IMongoQuery> listQuery
            , bool split = false, string splitFieldValue = "", bool removeOne = false)
        {
            if (split)
            {
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                // The recursive call passes split false, so splitFieldValue is ignored there,
                // while removeOne carries through to the target table.
                return dbHelper.Remove(spliteTableName, listQuery, false, splitFieldValue, removeOne);
            }
            else
            {
                // All queries are combined with AND. With removeOne, RemoveFlags.Single deletes
                // only the first matching document; otherwise every matching document is deleted.
                return removeOne ? _Database.GetCollection(tableName).Remove(
                    Query.And(listQuery.ToArray()), RemoveFlags.Single, new WriteConcern(1)) :
                    _Database.GetCollection(tableName).Remove(
                    Query.And(listQuery.ToArray()), new WriteConcern(1));
            }
        }
        /// <summary>
        /// 从指定的数据表中，删除所有的记录。
        /// </summary>
        /// <param name="tableName">要删除的数据表名。</param>
        /// <returns>服务器响应结果信息。</returns>
        public WriteConcernResult RemoveAll(string tableName)
        {
            // Deletes every document through an empty query; the collection itself and its indexes
            // remain, unlike with DropCollection.
            return this._Database.GetCollection(tableName).RemoveAll();
        }

        /// <summary>
        /// 查询满足特定条件的第一个对象。
        /// </summary>
        /// <typeparam name="T">泛型实体类</typeparam>
        /// <param name="tableName">要查询的集合的名称。</param>
        /// <param name="listQuery">创建或组合多个查询</param>
        /// <param name="split">是否进行了分库。</param>
        /// <param name="splitFieldValue"></param>
        /// <returns>返回查找到的满足特定条件的第一个对象。</returns>
        public T FirstOrDefault<T>(string tableName, List<IMongoQuery> listQuery
            , bool split = false, string splitFieldValue = "")
        {
            T result = default(T);
            if (split)
            {
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                // The split target is queried with the same listQuery; only the database and table
                // change.
                result = dbHelper.FirstOrDefault<T>(spliteTableName, listQuery);
            }
            else
            {
                // A null or empty query list returns default(T) without querying, instead of
                // returning some arbitrary first document.
                if (listQuery != null && listQuery.Count > 0)
                {
                    // Conditions are combined with AND, and with no sort applied the first
                    // document comes in the server's natural order.
                    var query = Query.And(listQuery.ToArray());
                    result = _Database.GetCollection<T>(tableName).Find(query).FirstOrDefault();
                }
            }
            return result;
        }

        /// <summary>
        /// 通过Id查找对象。实体类需要有Id属性。
        /// </summary>
        /// <typeparam name="T">泛型实体类</typeparam>
        /// <param name="tableName">要查询的集合的名称。</param>
        /// <param name="idValue">Id属性的值。</param>
        /// <param name="split">是否进行了分库。</param>
        /// <param name="splitFieldValue"></param>
        /// <returns>返回查找到的对象。</returns>
        public T FindEntityById<T>(string tableName, string idValue, bool split = false
            , string splitFieldValue = "")
        {
            T result = default(T);
            if (split)
            {
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                // The split target is looked up by the same idValue; splitFieldValue only chooses
                // where to look.
                result = dbHelper.FindEntityById<T>(spliteTableName, idValue);
            }
            else
            {
                // FindOneById wraps the string as a BsonString, so it finds a document whose _id
                // is that string, not an ObjectId with the same hex text. A miss returns
                // default(T).
                result = _Database.GetCollection<T>(tableName).FindOneById(idValue);
            }
            return result;
        }

        /// <summary>
        /// 查找符合条件的文档的第一个文档的所有字段信息。
        /// </summary>
        /// <typeparam name="T">泛型实体类的类型</typeparam>
        /// <param name="tableName">要查询的集合的名称。</param>
        /// <param name="billCode">查询语句中用于呈堂检定的文档的Id的字符串形式。</param>
        /// <param name="split">是否进行了分库。</param>
        /// <param name="splitFieldValue"></param>
        /// <returns></returns>
        public BsonDocument FirstOrDefaultExculdList<T>(string tableName, string billCode
            , bool split = false, string splitFieldValue = "")
        {
            BsonDocument bsonDoc = null;
            // billCode is checked first, so a blank value throws even on the split path.
            if (string.IsNullOrWhiteSpace(billCode))
                throw new ArgumentNullException("billCode");

            if (split)
            {
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                // The recursive call checks billCode again and runs the projected find in the
                // split table.
                bsonDoc = dbHelper.FirstOrDefaultExculdList<T>(spliteTableName, billCode);
            }
            else
            {
                var collection = _ClientInstance.GetDatabase(_DbName).GetCollection<T>(tableName);

                var filter = Builders<T>.Filter.Eq("Id", billCode);
                // The filter matches Id equal to billCode and the projection drops the eight list
                // fields. Reading the result as BsonDocument rather than T returns just the
                // remaining fields, or null when no document matches.
                var p = Builders<T>.Projection
                    .Exclude("ScanRecList")//装车单扫描记录集合
                    .Exclude("ScanSendList")//发车单扫描记录集合
                    .Exclude("ScanComeList")//到车单扫描记录集合
                    .Exclude("ScanDispList")//派件单扫描记录集合
                    .Exclude("SignList")//签收单列表
                    .Exclude("ProblemList")//问题件列表
                    .Exclude("OtherList")//其它单列表
                    .Exclude("BagList")//包列表                    
                    ;

                 bsonDoc = collection.Find(filter).Project<BsonDocument>(p).FirstOrDefault();
            }

            return bsonDoc;
        }
        /// <summary>
        /// 指定的条件下查询对象存不存在。
        /// </summary>
        /// <typeparam name="T">泛型实体类</typeparam>
        /// <param name="tableName">要查询的集合的名称。</param>
        /// <param name="listQuery">创建或组合多个查询</param>
        /// <param name="split">是否进行了分库。</param>
        /// <param name="splitFieldValue"></param>
        /// <returns>指定的条件下查询对象存不存在。</returns>
        public bool Exists<T>(string tableName, List<IMongoQuery> listQuery
            , bool split = false, string splitFieldValue = "")
        {
            bool result = false;
            if (split)
            {
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");

                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                result = dbHelper.Exists<T>(spliteTableName, listQuery);
            }
            else
            {
                if (listQuery != null && listQuery.Count > 0)
                {
                    var query = Query.And(listQuery.ToArray());
                    // Find(...).Count() counts every match on the server and does not stop at the
                    // first; any count above zero gives true, and a null or empty query list gives
                    // false without a query.
                    result = _Database.GetCollection<T>(tableName).Find(query).Count() > 0;
                }
            }
            return result;
        }

        /// <summary>
        /// 同步连接设置。
        /// </summary>
        /// <param name="mongoClientSettings"></param>
        private void SyncConnectSetting(object mongoClientSettings)
        {
            // Takes object so it can be passed as the callback to DbSpliteHelper.GetDbHelper; any
            // argument that is not a MongoClientSettings is ignored.
            MongoClientSettings mcs = mongoClientSettings as MongoClientSettings;
            if (mcs != null)
            {
                try
                {
                    // Only SocketTimeout is synchronized: the split settings take this client's
                    // value, e.g. 30 s here and 10 s in mcs leaves mcs at 30 s. The log line shows
                    // the old split value first, then the new one.
                    if (_ClientInstance.Settings.SocketTimeout != mcs.SocketTimeout)
                    {
                        LogUtilities.WriteLine("将分库连接的 SocketTimeout 从 {0} 同步为 {1}。", mcs.SocketTimeout, _ClientInstance.Settings.SocketTimeout);

                        mcs.SocketTimeout = _ClientInstance.Settings.SocketTimeout;
                    }
                }
                catch(Exception ex)
                {
                    // Any exception is logged and swallowed, so the calling operation continues
                    // with whatever settings it has.
                    LogUtilities.WriteLine("同步客户端连接信息发生异常：{0}", ex);
                }
            }
        }

        /// <summary>
        /// 判断在指定的表里是否存在指定的实体类对象。
        /// </summary>
        /// <typeparam name="T">泛型实体类</typeparam>
        /// <param name="tableName">要查询的集合的名称。</param>
        /// <param name="idField">名称为_id的文档的其中一个属性的名称，或名称为_id的文档的字段名。</param>
        /// <param name="idValue">指定的文档的其中一个属性值。</param>
        /// <param name="split">是否已经进行了分库。</param>
        /// <param name="splitFieldValue"></param>
        /// <returns>判断在指定的表里是否存在指定的实体类对象。</returns>
        public bool Exists<T>(string tableName, string idField, object idValue, bool split = false
            , string splitFieldValue = "")
        {
            // The split check is repeated here so a missing value fails before the query is built.
            if (split && string.IsNullOrEmpty(splitFieldValue))
                throw new ArgumentNullException("splitFieldValue");

            List<IMongoQuery> lstQuery = new List<IMongoQuery>();
            // BsonValue.Create keeps the .NET type, so a string idValue becomes a BsonString; a
            // string "5" therefore does not match a field that stores the number 5.
            lstQuery.Add(Query.EQ(idField, BsonValue.Create((idValue))));

            // Delegates to the list overload, which does the split routing.
            return Exists<T>(tableName, lstQuery, split, splitFieldValue);
        }
        /// <summary>
        /// 将指定的数据实体类（数据表映射类）的实体保存到指定的数据表。
        /// </summary>
        /// <typeparam name="T">数据实体类（数据表映射类）。</typeparam>
        /// <param name="tableName">要保存数据的数据表名。</param>
        /// <param name="entity">要保存数据的数据表映射实体。</param>
        /// <returns>保存数据后的返回信息。</returns>
        public WriteConcernResult Save<T>(string tableName, T entity, bool split = false
            , string splitFieldValue = "")
        {
            WriteConcernResult wcr = null;
            if (split)
            {
                if (string.IsNullOrEmpty(splitFieldValue))
                    throw new ArgumentNullException("splitFieldValue");
                
                // Routing here uses splitFieldValue, not the entity as Insert does.
                MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name,
                    splitFieldValue, SyncConnectSetting);

                string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name, tableName,
                    splitFieldValue);

                wcr = dbHelper.Save(spliteTableName, entity);
            }
            else
            {
                // The legacy Save replaces the document that has the entity's _id, or inserts the
                // entity when no such document exists or its id is unset.
                wcr = _Database.GetCollection<T>(tableName).Save(entity, new WriteConcern(1));
            }
            return wcr;
        }
        #endregion
        #region 8、遍历整个数据集合查询数据信息
        /// <summary>
        /// 获取满足特定条件的数据集合，只能满足2E以内的数据量。
        /// </summary>
        /// <typeparam name="T">返回的数据实体类型。</typeparam>
        /// <param name="tableName">要查询的数据表名。</param>
        /// <param name="listQuery">查询条件集合。</param>
        /// <param name="pageIndex">分页条件 -- 当前页码。</param>
        /// <param name="pageSize">分页条件 -- 每页的记录数。</param>
        /// <param name="split">是否进行了分库（分表）。</param>
        /// <param name="splitFieldValue">分库（分表）字段。</param>
        /// <returns>查询所得到的数据集合。</returns>
        [Obsolete("此方法已过期,请使用其它方法。")]
        public List<T> GetList<T>(string tableName, List<IMongoQuery> listQuery = null
            , int pageIndex = 0, int pageSize = 500
            , bool split = false, string splitFieldValue = "")
        {
            // Collects results from every queried table; on the fan-out path it is filled under a
            // lock from parallel threads.
            List<T> lstAllEntities = new List<T>();

            if (split)
            {
                // Without splitFieldValue the query fans out to all split databases, at most eight
                // at a time, and within each database to all its split tables, again at most
                // eight, so up to 64 sub-queries can run at once.
                if (string.IsNullOrEmpty(splitFieldValue))
                {
                    DbSpliteInfo spliteDbInfo = null;
                    // When the split information is missing or the range list is empty, the else
                    // branch below throws instead of returning an empty list.
                    DbSpliteRangeInfo[] spliteDbs = DbSpliteHelper.GetDbSpliteInfo(_DbName, out spliteDbInfo);
                    if (spliteDbInfo != null && spliteDbs != null && spliteDbs.Length > 0)
                    {
                        Parallel.For(0, spliteDbs.Length, new ParallelOptions
                        {
                            MaxDegreeOfParallelism = spliteDbs.Length > 8 ? 8 : spliteDbs.Length,
                        }, (di) =>
                        {
                            DbSpliteRangeInfo dsri = spliteDbs[di];
                            TableSpliteRangeInfo[] spliteTables = TableSpliteHelper.GetSpliteTableRanges(this._DbName
                                , dsri.SpliteDbName, tableName, out _);
                            // A database with split tables is queried table by table; a database
                            // without them is queried under the unsplit tableName in the else
                            // branch.
                            if (spliteTables != null && spliteTables.Length > 0)
                            {
                                Parallel.For(0, spliteTables.Length, new ParallelOptions
                                {
                                    MaxDegreeOfParallelism = spliteTables.Length > 8 ? 8 : spliteTables.Length,
                                }, (ti) =>
                                 {
                                     // Each table gets a new client built from the split
                                     // database's connection string, after SyncConnectSetting
                                     // aligns its socket timeout with this client.
                                     MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(dsri.ConnStr));
                                     SyncConnectSetting(mcs);

                                     MongoDbHelper subDbHelper = new MongoDbHelper(mcs, dsri.SpliteDbName);
                                     TableSpliteRangeInfo subTableSplitInfo = spliteTables[ti];

                                     // Every sub-query gets the same pageIndex and pageSize, so
                                     // paging applies per table. With pageIndex 2, pageSize 500
                                     // and three tables, each table skips 500 documents, and the
                                     // merged list can hold up to 1500 entities in no fixed order.
                                     List<T> subList = subDbHelper.GetList<T>(subTableSplitInfo.SpliteTableName
                                            , listQuery, pageIndex, pageSize);

                                     // List<T> is not thread-safe, so the appends from parallel
                                     // iterations lock on the list itself.
                                     lock (lstAllEntities)
                                     {
                                         lstAllEntities.AddRange(subList.ToArray());
                                     }
                                 });
                            }
                            else
                            {
                                // Same per-database client as above, but the query runs on
                                // tableName itself, because no split tables are listed for this
                                // database.
                                MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(dsri.ConnStr));
                                SyncConnectSetting(mcs);

                                MongoDbHelper subDbHelper = new MongoDbHelper(mcs, dsri.SpliteDbName);
                                List<T> subList = subDbHelper.GetList<T>(tableName, listQuery, pageIndex, pageSize);

                                lock (lstAllEntities)
                                {
                                    lstAllEntities.AddRange(subList.ToArray());
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new Exception(string.Format("找不到数据库 {0} 的分库信息。", _DbName));
                    }
                }
                else
                {
                    // With splitFieldValue, only the one database and table it selects is queried,
                    // which returns a single normal page.
                    MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_Database.Name
                        , splitFieldValue, SyncConnectSetting);

                    string spliteTableName = TableSpliteHelper.GetSpliteTableName(_Database.Name
                        , tableName, splitFieldValue);

                    lstAllEntities = dbHelper.GetList<T>(spliteTableName, listQuery, pageIndex, pageSize);
                }
            }
            else
            {
                // Page numbers are 1-based, and 0 and 1 both read the first page. For example,
                // pageIndex 3 with pageSize 500 becomes 2, which skips 1000 documents and takes up
                // to 500.
                if (pageIndex > 0)
                {
                    pageIndex -= 1;
                }

                try
                {
                    MongoCursor<T> result = null;
                    // With no query list the whole collection is read, subject to skip and limit;
                    // otherwise the conditions are combined with AND.
                    if (listQuery == null || listQuery.Count == 0)
                    {
                        result = _Database.GetCollection<T>(tableName)
                            .FindAll().SetSkip(pageIndex * pageSize).SetLimit(pageSize);
                    }
                    else //listQuery.Count > 0
                    {
                        var query = Query.And(listQuery);
                        result = _Database.GetCollection<T>(tableName)
                            .Find(query).SetSkip(pageIndex * pageSize).SetLimit(pageSize);
                    }

                    // Size() counts with skip and limit applied; when it is zero, the empty list
                    // created at the start is returned.
                    if (result != null && result.Size() > 0)
                    {
                        lstAllEntities = result.ToList();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged with the database and table names and then rethrown
                    // unchanged.
                    LogUtilities.WriteLine("DbName={0},TableName={1},异常", _Database.Name, tableName);
                    LogUtilities.WriteException(ex);
                    throw;
                }
            }
            return lstAllEntities;
        }
        /// <summary>
        /// 获取满足特定条件的数据集合，只能满足2E以内的数据量。
        /// </summary>
        /// <typeparam name="T">返回的数据实体类型。</typeparam>
        /// <param name="tableName">要查询的数据表名。</param>
        /// <param name="filter">查询条件。</param>
        /// <param name="pageIndex">分页条件 -- 当前页码。</param>
        /// <param name="pageSize">分页条件 -- 每页的记录数。</param>
        /// <param name="split">是否进行了分库（分表）。</param>
        /// <param name="splitFieldValue">分库（分表）字段。</param>
        /// <returns>查询所得到的数据集合。</returns>
        public List<T> GetList<T>(string tableName, FilterDefinition<T> filter
            , int pageIndex = 0, int pageSize = 500
            , bool split = false, string splitFieldValue = "")
        {
            List<T> lstAllEntities = new List<T>();

            if (split)
            {
                // Fans out exactly as the IMongoQuery overload does: all split databases, then all
                // split tables, eight at a time each, with the same per-table paging.
                if (string.IsNullOrEmpty(splitFieldValue))
                {
                    DbSpliteInfo spliteDbInfo = null;
                    DbSpliteRangeInfo[] spliteDbs = DbSpliteHelper.GetDbSpliteInfo(_DbName, out spliteDbInfo);
                    if (spliteDbInfo != null && spliteDbs != null && spliteDbs.Length > 0)
                    {
                        Parallel.For(0, spliteDbs.Length, new ParallelOptions
                        {
                            MaxDegreeOfParallelism = spliteDbs.Length > 8 ? 8 : spliteDbs.Length,
                        }, (di) =>
                        {
                            DbSpliteRangeInfo dsri = spliteDbs[di];
                            TableSpliteRangeInfo[] spliteTables = TableSpliteHelper.GetSpliteTableRanges(this._DbName
                                , dsri.SpliteDbName, tableName, out _);
                            if (spliteTables != null && spliteTables.Length > 0)
                            {
                                Parallel.For(0, spliteTables.Length, new ParallelOptions
                                {
                                    MaxDegreeOfParallelism = spliteTables.Length > 8 ? 8 : spliteTables.Length,
                                }, (ti) =>
                                {
                                    // Each sub-helper is a new MongoDbHelper with its own client;
                                    // the same filter object is shared unchanged across the
                                    // parallel sub-queries.
                                    MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(dsri.ConnStr));
                                    SyncConnectSetting(mcs);

                                    MongoDbHelper subDbHelper = new MongoDbHelper(mcs, dsri.SpliteDbName);
                                    TableSpliteRangeInfo subTableSplitInfo = spliteTables[ti];

                                    List<T> subList = subDbHelper.GetList<T>(subTableSplitInfo.SpliteTableName
                                           , filter, pageIndex, pageSize);

                                    lock (lstAllEntities)
                                    {
                                        lstAllEntities.AddRange(subList.ToArray());
                                    }
                                });
                            }
                            else
                            {
                                MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(dsri.ConnStr));
                                SyncConnectSetting(mcs);

                                MongoDbHelper subDbHelper = new MongoDbHelper(mcs, dsri.SpliteDbName);
                                List<T> subList = subDbHelper.GetList<T>(tableName, filter, pageIndex, pageSize);

                                lock (lstAllEntities)
                                {
                                    lstAllEntities.AddRange(subList.ToArray());
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new Exception(string.Format("找不到数据库 {0} 的分库信息。", _DbName));
                    }
                }
                else
                {
                    // This overload routes with _DbName, which equals _Database.Name because both
                    // come from the constructor's dbName.
                    MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_DbName
                        , splitFieldValue, SyncConnectSetting);

                    string spliteTableName = TableSpliteHelper.GetSpliteTableName(_DbName
                        , tableName, splitFieldValue);

                    lstAllEntities = dbHelper.GetList<T>(spliteTableName, filter, pageIndex, pageSize);
                }
            }
            else
            {
                // The same 1-based page rule applies: pageIndex 0 or 1 skips nothing.
                if (pageIndex > 0)
                {
                    pageIndex -= 1;
                }

                try
                {
                    if (filter == null)
                    {
                        // The empty filter reads the whole collection, subject to skip and limit.
                        lstAllEntities = _IDatabase.GetCollection<T>(tableName).Find(Builders<T>.Filter.Empty)
                            .Skip(pageIndex * pageSize).Limit(pageSize).ToListAsync().Result;
                    }
                    else
                    {
                        // ToListAsync().Result blocks until the whole page is read; a failure
                        // surfaces as an AggregateException, which the catch logs and rethrows.
                        lstAllEntities = _IDatabase.GetCollection<T>(tableName).Find(filter)
                            .Skip(pageIndex * pageSize).Limit(pageSize).ToListAsync().Result;
                    }
                }
                catch (Exception ex)
                {
                    LogUtilities.WriteLine("DbName={0},TableName={1},异常", _DbName, tableName);
                    LogUtilities.WriteException(ex);
                    throw;
                }
            }
            return lstAllEntities;
        }
        /// <summary>
        /// 获取满足特定条件的数据集合，只能满足2E以内的数据量。
        /// </summary>
        /// <typeparam name="T">返回的数据实体类型。</typeparam>
        /// <param name="tableName">要查询的数据表名。</param>
        /// <param name="func">查询条件表达式。</param>
        /// <param name="pageIndex">分页条件 -- 当前页码。</param>
        /// <param name="pageSize">分页条件 -- 每页的记录数。</param>
        /// <param name="split">是否进行了分库（分表）。</param>
        /// <param name="splitFieldValue">分库（分表）字段。</param>
        /// <returns>查询所得到的数据集合。</returns>
        public List<T> GetList<T>(string tableName, Expression<Func<T, bool>> func
            , int pageIndex = 0, int pageSize = 500
            , bool split = false, string splitFieldValue = "")
        {
            List<T> lstAllEntities = new List<T>();

            if (split)
            {
                // Same fan-out as the other overloads; the expression object is passed unchanged
                // to each sub-query, which translates it on its own.
                if (string.IsNullOrEmpty(splitFieldValue))
                {
                    DbSpliteInfo spliteDbInfo = null;
                    DbSpliteRangeInfo[] spliteDbs = DbSpliteHelper.GetDbSpliteInfo(_DbName, out spliteDbInfo);
                    if (spliteDbInfo != null && spliteDbs != null && spliteDbs.Length > 0)
                    {
                        Parallel.For(0, spliteDbs.Length, new ParallelOptions
                        {
                            MaxDegreeOfParallelism = spliteDbs.Length > 8 ? 8 : spliteDbs.Length,
                        }, (di) =>
                        {
                            DbSpliteRangeInfo dsri = spliteDbs[di];
                            TableSpliteRangeInfo[] spliteTables = TableSpliteHelper.GetSpliteTableRanges(this._DbName
                                , dsri.SpliteDbName, tableName, out _);
                            if (spliteTables != null && spliteTables.Length > 0)
                            {
                                Parallel.For(0, spliteTables.Length, new ParallelOptions
                                {
                                    MaxDegreeOfParallelism = spliteTables.Length > 8 ? 8 : spliteTables.Length,
                                }, (ti) =>
                                {
                                    MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(dsri.ConnStr));
                                    SyncConnectSetting(mcs);

                                    MongoDbHelper subDbHelper = new MongoDbHelper(mcs, dsri.SpliteDbName);
                                    TableSpliteRangeInfo subTableSplitInfo = spliteTables[ti];

                                    List<T> subList = subDbHelper.GetList<T>(subTableSplitInfo.SpliteTableName
                                           , func, pageIndex, pageSize);

                                    lock (lstAllEntities)
                                    {
                                        lstAllEntities.AddRange(subList.ToArray());
                                    }
                                });
                            }
                            else
                            {
                                MongoClientSettings mcs = MongoClientSettings.FromUrl(MongoUrl.Create(dsri.ConnStr));
                                SyncConnectSetting(mcs);

                                MongoDbHelper subDbHelper = new MongoDbHelper(mcs, dsri.SpliteDbName);
                                List<T> subList = subDbHelper.GetList<T>(tableName, func, pageIndex, pageSize);

                                lock (lstAllEntities)
                                {
                                    lstAllEntities.AddRange(subList.ToArray());
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new Exception(string.Format("找不到数据库 {0} 的分库信息。", _DbName));
                    }
                }
                else
                {
                    MongoDbHelper dbHelper = DbSpliteHelper.GetDbHelper<MongoDbHelper>(_DbName
                        , splitFieldValue, SyncConnectSetting);

                    string spliteTableName = TableSpliteHelper.GetSpliteTableName(_DbName
                        , tableName, splitFieldValue);

                    lstAllEntities = dbHelper.GetList<T>(spliteTableName, func, pageIndex, pageSize);
                }
            }
            else
            {
                if (pageIndex > 0)
                {
                    pageIndex -= 1;
                }

                try
                {
                    // A null expression falls back to the empty filter, so the call returns one
                    // page of the whole collection.
                    if (func == null)
                    {
                        lstAllEntities = _IDatabase.GetCollection<T>(tableName).Find(Builders<T>.Filter.Empty)
                            .Skip(pageIndex * pageSize).Limit(pageSize).ToListAsync().Result;
                    }
                    else
                    {
                        // Find(func) has the driver translate the lambda into a server-side
                        // filter, so the lambda may use only members and operations the driver can
                        // translate.
                        lstAllEntities = _IDatabase.GetCollection<T>(tableName).Find(func)
                            .Skip(pageIndex * pageSize).Limit(pageSize).ToListAsync().Result;
                    }
                }
                catch (Exception ex)
                {
                    LogUtilities.WriteLine("DbName={0},TableName={1},异常", _DbName, tableName);
                    LogUtilities.WriteException(ex);
                    throw;
                }
            }
            return lstAllEntities;
        }
        /// <summary>
        /// 获取表中某字段的极大值。
        /// </summary>
        /// <typeparam name="T">实体类的类型。</typeparam>
        /// <param name="tableName">表名。</param>
        /// <param name="fieldName">字段名。</param>
        /// <returns>表中某字段的极大值</returns>
        public T Max<T>(string tableName, string fieldName)
        {
            // Returns the whole document with the largest fieldName, not the field value, by
            // sorting descending and keeping one. An empty collection gives default(T), and no
            // split routing takes place.
            T result = default(T);

            var sortBuilder = new SortDefinitionBuilder<T>();
            var sort = sortBuilder.Descending(fieldName);

            var filter = Builders<T>.Filter.Empty;
            // Documents lacking the field compare as null, the lowest BSON value, so in this
            // descending order they come last.
            var tmpResult = _IDatabase.GetCollection<T>(tableName).Find(filter)
                .Sort(sort).Limit(1).ToListAsync().Result;
            if (tmpResult.Count > 0)
            {
                result = tmpResult[0];
            }

            return result;
        }
        /// <summary>
        /// 获取表中某字段的极小值。
        /// </summary>
        /// <typeparam name="T">实体类的类型。</typeparam>
        /// <param name="tableName">表名。</param>
        /// <param name="fieldName">字段名。</param>
        /// <returns>表中某字段的极小值</returns>
        public T Min<T>(string tableName, string fieldName)
        {
            // Mirrors Max with an ascending sort and returns the document with the smallest value.
            // Documents lacking the field compare as null and come first, so one of them is
            // returned before any real value.
            T result = default(T);

            var sortBuilder = new SortDefinitionBuilder<T>();
            var sort = sortBuilder.Ascending(fieldName);

            var filter = Builders<T>.Filter.Empty;
            var tmpResult = _IDatabase.GetCollection<T>(tableName).Find(filter)
                .Sort(sort).Limit(1).ToListAsync().Result;
            if (tmpResult.Count > 0)
            {
                result = tmpResult[0];
            }

            return result;
        }
        #endregion
        #region 索引操作相关
        /// <summary>
        /// 创建指定名称的数据表。
        /// </summary>
        /// <param name="tableName">要创建的数据表名。</param>
        /// <returns>数据库服务器返回的结果信息。</returns>
        public CommandResult CreateTable(string tableName)
        {
            // Creates the collection with default options in this helper's database; unlike the
            // overload below, it does not drop an existing collection.
            return this._Database.CreateCollection(tableName);
        }
        /// <summary>
        /// 创建指定名称的数据表，设置验证步骤的提问次数和拒绝通过的次数。
        /// </summary>
        /// <param name="dbName">数据库的名称</param>
        /// <param name="tableName">要创建的数据表名。</param>
        /// <param name="autoIndexId">是否自动增加（未指定时）_id字段的索引。</param>
        /// <param name="collation">指定语言，没有指定时为zh-CN。zh:中文 en:英语</param>
        /// <param name="capped">是否封顶（达到最大行数后，将自动删除旧的数据。）</param>
        /// <param name="maxDocs">封顶数量。</param>
        /// <param name="maxSize">字节数。</param>
        /// <param name="validator">过滤器，没有指定则为无过滤器。</param>
        /// <param name="dvl">through-true,warn-stucd,strict-false.</param>
        /// <param name="dva">数据校验失败后所要执行的操作。</param>
        /// <returns>数据库服务器返回的结果信息。</returns>
        public CommandResult CreateTable(string dbName, string tableName, bool autoIndexId = true
            , string collation = "zh"
            , bool capped = false , long maxDocs = 0, long maxSize = 0
            , string validator = ""
            , DocumentValidationLevel dvl = DocumentValidationLevel.Off
            , DocumentValidationAction dva = DocumentValidationAction.Error
            )
        {
            // Works in dbName, which may differ from this helper's own database.
            var mongoDatabase = _ClientInstance.GetServer().GetDatabase(dbName);
            var collectOptions = new CollectionOptionsBuilder();
            // An existing collection with that name is dropped first, so its documents and indexes
            // are lost before the new collection is created.
            if (mongoDatabase.CollectionExists(tableName))
                mongoDatabase.DropCollection(tableName);
            
            collectOptions.SetAutoIndexId(autoIndexId);

            collectOptions.SetCapped(capped);
            // maxDocs and maxSize are applied only for a capped collection; the server requires a
            // size for capped collections, so maxSize must then be positive.
            if (capped)
            {
                collectOptions.SetMaxDocuments(maxDocs);
                collectOptions.SetMaxSize(maxSize);
            }

            // The validator is a JSON query string parsed into a document. Action and level are
            // set only together with it, so without a validator dvl and dva have no effect.
            if (!string.IsNullOrEmpty(validator))
            {
                collectOptions.SetValidator(new QueryDocument(BsonDocument.Parse(validator)));
                collectOptions.SetValidationAction(dva);
                collectOptions.SetValidationLevel(dvl);
            }

            return mongoDatabase.CreateCollection(tableName, collectOptions);
        }

        /// <summary>
        /// 创建索引。
        /// </summary>
        /// <param name="tableName">要为其创建索引的表名。</param>
        /// <param name="indexName">索引的名称。</param>
        /// <param name="ascFields">采用升序排序的字段的集合。</param>
        /// <param name="descFields">采用降序排序的字段的集合。</param>
        /// <param name="background">是在后台创建还是在前台创建。true：后台；false：前台。</param>
        /// <param name="unique">索引是否记录重复值。</param>
        /// <param name="dropDups">是否丢弃重复的索引字段。</param>
        /// <param name="timeToLive">eTimeSpan结果的正确性取决于机器键上的时间进步。</param>
        /// <param name="textLanguage">数据库的text全文索引的默认语言。默认值是："zh"。</param>
        /// <param name="languageOverride"></param>
        /// <returns></returns>
        public WriteConcernResult CreateIndex(string tableName
            , string indexName
            , string[] ascFields
            , string[] descFields
            , bool background = false
            , bool unique = false
            , bool dropDups = false
            , TimeSpan? timeToLive = null
            , string textLanguage = "zh"
            , string languageOverride = ""
            )
        {
            // Descending fields are added before ascending ones, so the compound key lists them
            // first: ascFields ["A"] with descFields ["B"] gives { B: -1, A: 1 }, and that order
            // decides which query prefixes the index can serve.
            MongoCollection<BsonDocument> collec = this._Database.GetCollection<BsonDocument>(tableName);

            IndexKeysBuilder keys = new IndexKeysBuilder();
            if (null != descFields && descFields.Length > 0)
                keys.Descending(descFields);
            if (null != ascFields && ascFields.Length > 0)
                keys.Ascending(ascFields);

            IndexOptionsBuilder options = new IndexOptionsBuilder();
            options.SetName(indexName);
            options.SetBackground(background);
            options.SetDropDups(dropDups);
            options.SetUnique(false);//这个可能会导致索引创建的时候，导入数据不完整的问题。
            // The TTL is set only when given; the server then removes documents once the indexed
            // date is older than this span.
            if (timeToLive != null)
                options.SetTimeToLive(timeToLive.Value);
            // Text language options are added only when non-empty, so the default language "zh" is
            // sent unless textLanguage is empty.
            if (!string.IsNullOrEmpty(textLanguage))
                options.SetTextDefaultLanguage(textLanguage);
            if (!string.IsNullOrEmpty(languageOverride))
                options.SetTextLanguageOverride(languageOverride);

            // Returns the driver's result for the index command on this helper's database.
            return collec.CreateIndex(keys, options);
        }
        /// <summary>
        /// 创建索引。
        /// </summary>
        /// <param name="tableName">要为其创建索引的表名。</param>
        /// <param name="fieldName">要为其创建索引的字段名。</param>
        /// <returns>针对指定的数据表创建指定字段的索引的执行结果。</returns>
        public WriteConcernResult CreateIndex(string tableName,string fieldName)
        {
            // Builds a single-field ascending index with default options through the legacy
            // handle.
            MongoCollection<BsonDocument> collec = this._Database.GetCollection<BsonDocument>(tableName);
            return collec.CreateIndex(fieldName);
        }
        #endregion
        #region 其它常用函数
        /// <summary>
        /// 执行一个移动块操作。
        /// </summary>
        /// <param name="ns">数据库.数据表 的字符串形式，如：Test.people。</param>
        /// <param name="chunkIdField">块列表里的属性名，用于对应chunkIdValue的。</param>
        /// <param name="chunkIdValue">与chunkIdField相对应的值，所搜索到的文档的其中一个属性的值。</param>
        /// <param name="toShardName">要移动到的目标碎片服务，如：s03。</param>
        public CommandResult MoveChunk(string ns, string chunkIdField, string chunkIdValue, string toShardName)
        {
            CommandResult cr = null;
            // Builds { moveChunk: ns, find: { chunkIdField: chunkIdValue }, to: toShardName }. The
            // server moves the chunk containing that shard key value to the named shard, and the
            // value is sent as a string.
            BsonDocument bd = new BsonDocument{ 
                { "moveChunk", ns }, 
                { 
                    "find",
                    new BsonDocument
                    {
                        { chunkIdField, chunkIdValue} 
                    }
                
                }, 
                { "to", toShardName}
            };
            // The command document is logged before it runs, so the exact request appears in the
            // log even if the command fails.
            LogUtilities.WriteLine(bd.ToString());

            CommandDocument cd = new CommandDocument(bd);
            // Sharding commands run against the admin database, regardless of which database this
            // helper opened.
            MongoDatabase mdb = this._ClientInstance.GetServer().GetDatabase("admin");
            cr = mdb.RunCommand(cd);

            return cr;
        }
        /// <summary>
        /// 执行一个分块操作。
        /// </summary>
        /// <param name="ns">数据库.数据表 的字符串形式，如：Test.people。</param>
        /// <param name="chunkIdField">块列表里的属性名，用于对应chunkIdValue的。</param>
        /// <param name="chunkIdValue">与chunkIdField相对应的值，所搜索到的文档的其中一个属性的值。</param>
        public CommandResult SplitChunk(string ns, string chunkIdField, string chunkIdValue)
        {
            CommandResult cr = null;
            // Builds { split: ns, middle: { chunkIdField: chunkIdValue } }, which splits the chunk
            // containing that value into two at exactly that point; the value is sent as a string.
            BsonDocument bd = new BsonDocument{      
                { "split", ns }, 
                { 
                    "middle",
                    new BsonDocument
                    {
                        { chunkIdField, chunkIdValue} 
                    }                
                }               
            };
            LogUtilities.WriteLine(bd.ToString());

            CommandDocument cd = new CommandDocument(bd);
            // Also runs on admin, and the returned CommandResult carries the server's reply.
            MongoDatabase mdb = this._ClientInstance.GetServer().GetDatabase("admin");
            cr = mdb.RunCommand(cd);

            return cr;
        }
        #endregion
    }

}
