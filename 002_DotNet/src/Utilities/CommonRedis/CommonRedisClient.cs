/*
 * Provides the abstract base for Redis client wrappers that hide whether the ServiceStack or the
 * StackExchange driver is underneath. The constructor takes the manager object, draws one
 * driver-level client from it and keeps that client in _ClientInstance. Derived classes read it
 * back through GetClient<T> and implement the long list of abstract operations. Pipeline state is
 * tracked per managed thread: BeginPipeline records the calling thread, ExcePipeline and
 * EndPipeline require that record, and each step calls the matching protected pipeline hook.
 * Helper methods build namespaced sequence, id-set and URN keys, and Dispose releases the driver
 * client once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using DotNet.Model;
using DotNet.Utilities.CommonRedis.Generic;
using DotNet.Utilities.Redis;
using ServiceStack.Common.Utils;

namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// Redis客户端代理基类。
    /// </summary>
    public abstract class CommonRedisClient : ICommonRedisClient, IDisposable
    {
        /// <summary>
        /// The indexer and the abstract members down to GetTypedClient form the contract that each
        /// driver-specific subclass must implement; the base class gives none of them a body.
        /// </summary>
        public abstract string this[string key] { get; set; }
        public abstract int ConnectTimeout { get; set; }
        public abstract long Db { get; set; }
        public abstract long DbSize { get; }
        public abstract bool HadExceptions { get; }
        public abstract string Host { get; }
        public abstract Dictionary<string, string> Info { get; }
        public abstract DateTime LastSave { get; }
        public abstract string Password { get; set; }
        public abstract int Port { get; }
        public abstract int RetryCount { get; set; }
        public abstract int RetryTimeout { get; set; }
        public abstract int SendTimeout { get; set; }

        public abstract IDisposable AcquireLock(string key);
        public abstract IDisposable AcquireLock(string key, TimeSpan timeOut);
        public abstract void AddItemToList(string listId, string value);
        public abstract void AddItemToSet(string setId, string item);
        public abstract bool AddItemToSortedSet(string setId, string value);
        public abstract bool AddItemToSortedSet(string setId, string value, double score);
        public abstract void AddRangeToList(string listId, List<string> values);
        public abstract void AddRangeToSet(string setId, List<string> items);
        /// <summary>
        /// With an integer literal score, as in AddRangeToSortedSet(id, values, 5), C# overload
        /// resolution picks this long overload over the double one, because int converts better to
        /// long than to double.
        /// </summary>
        public abstract bool AddRangeToSortedSet(string setId, List<string> values, long score);
        public abstract bool AddRangeToSortedSet(string setId, List<string> values, double score);
        public abstract long AppendToValue(string key, string value);
        public abstract string BlockingDequeueItemFromList(string listId, TimeSpan? timeOut);
        public abstract string BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut);
        public abstract string BlockingPopItemFromList(string listId, TimeSpan? timeOut);
        public abstract string BlockingRemoveStartFromList(string listId, TimeSpan? timeOut);
        public abstract string CalculateSha1(string luaBody);
        public abstract bool ContainsKey(string key);
        public abstract long DecrementValue(string key);
        public abstract long DecrementValueBy(string key, int count);
        public abstract long DecrementValueInHash(string hashKey, string dataKey, int count);
        public abstract string DequeueItemFromList(string listId);
        public abstract void EnqueueItemOnList(string listId, string value);
        /// <summary>
        /// Each Lua and Lua-SHA execution comes in a params form and in a form with separate keys
        /// and args arrays; a call with two string arrays binds to the keys/args form, while loose
        /// strings or a single array bind to the params form.
        /// </summary>
        public abstract long ExecLuaAsInt(string luaBody, params string[] args);
        public abstract long ExecLuaAsInt(string luaBody, string[] keys, string[] args);
        public abstract List<string> ExecLuaAsList(string luaBody, params string[] args);
        public abstract List<string> ExecLuaAsList(string luaBody, string[] keys, string[] args);
        public abstract string ExecLuaAsString(string luaBody, params string[] args);
        public abstract string ExecLuaAsString(string luaBody, string[] keys, string[] args);
        public abstract long ExecLuaShaAsInt(string sha1, params string[] args);
        public abstract long ExecLuaShaAsInt(string sha1, string[] keys, string[] args);
        public abstract List<string> ExecLuaShaAsList(string sha1, params string[] args);
        public abstract List<string> ExecLuaShaAsList(string sha1, string[] keys, string[] args);
        public abstract string ExecLuaShaAsString(string sha1, params string[] args);
        public abstract string ExecLuaShaAsString(string sha1, string[] keys, string[] args);
        public abstract bool ExpireEntryAt(string key, DateTime expireAt);
        public abstract bool ExpireEntryIn(string key, TimeSpan expireIn);
        public abstract void FlushDb();
        public abstract Dictionary<string, string> GetAllEntriesFromHash(string hashId);
        public abstract List<string> GetAllItemsFromList(string listId);
        public abstract HashSet<string> GetAllItemsFromSet(string setId);
        public abstract List<string> GetAllItemsFromSortedSet(string setId);
        public abstract List<string> GetAllItemsFromSortedSetDesc(string setId);
        public abstract List<string> GetAllKeys();
        public abstract IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId);
        public abstract string GetAndSetEntry(string key, string value);
        public abstract HashSet<string> GetDifferencesFromSet(string fromSetId, params string[] withSetIds);
        public abstract T GetFromHash<T>(object id);
        public abstract long GetHashCount(string hashId);
        public abstract List<string> GetHashKeys(string hashId);
        public abstract List<string> GetHashValues(string hashId);
        public abstract HashSet<string> GetIntersectFromSets(params string[] setIds);
        public abstract string GetItemFromList(string listId, int listIndex);
        public abstract long GetItemIndexInSortedSet(string setId, string value);
        public abstract long GetItemIndexInSortedSetDesc(string setId, string value);
        public abstract double? GetItemScoreInSortedSet(string setId, string value);
        public abstract long GetListCount(string listId);
        public abstract string GetRandomItemFromSet(string setId);
        public abstract string GetRandomKey();
        public abstract List<string> GetRangeFromList(string listId, int startingFrom, int endingAt);
        public abstract List<string> GetRangeFromSortedList(string listId, int startingFrom, int endingAt);
        public abstract List<string> GetRangeFromSortedSet(string setId, int fromRank, int toRank);
        /// <summary>
        /// The score-range overloads repeat in long, double and string forms, each with an optional
        /// skip/take variant; int arguments such as (id, 0, 100) resolve to the long overload.
        /// </summary>
        public abstract List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore);
        public abstract List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        public abstract List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        public abstract List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        public abstract List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore);
        public abstract List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        public abstract List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        public abstract List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        public abstract List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract List<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank);
        public abstract long GetSetCount(string setId);
        public abstract List<string> GetSortedEntryValues(string key, int startingFrom, int endingAt);
        public abstract long GetSortedSetCount(string setId);
        public abstract long GetSortedSetCount(string setId, double fromScore, double toScore);
        public abstract long GetSortedSetCount(string setId, long fromScore, long toScore);
        public abstract long GetSortedSetCount(string setId, string fromStringScore, string toStringScore);
        public abstract string GetSubstring(string key, int fromIndex, int toIndex);
        public abstract TimeSpan GetTimeToLive(string key);
        public abstract HashSet<string> GetUnionFromSets(params string[] setIds);
        public abstract string GetValue(string key);
        public abstract string GetValueFromHash(string hashId, string key);
        public abstract List<string> GetValues(List<string> keys);
        public abstract List<T> GetValues<T>(List<string> keys);
        public abstract List<string> GetValuesFromHash(string hashId, params string[] keys);
        public abstract Dictionary<string, string> GetValuesMap(List<string> keys);
        public abstract Dictionary<string, T> GetValuesMap<T>(List<string> keys);
        public abstract bool HashContainsEntry(string hashId, string key);
        public abstract bool HasLuaScript(string sha1Ref);
        public abstract double IncrementItemInSortedSet(string setId, string value, long incrementBy);
        public abstract double IncrementItemInSortedSet(string setId, string value, double incrementBy);
        public abstract long IncrementValue(string key);
        public abstract long IncrementValueBy(string key, int count);
        public abstract long IncrementValueInHash(string hashId, string key, int incrementBy);
        public abstract void KillRunningLuaScript();
        public abstract string LoadLuaScript(string body);
        public abstract void MoveBetweenSets(string fromSetId, string toSetId, string item);
        public abstract string PopAndPushItemBetweenLists(string fromListId, string toListId);
        public abstract string PopItemFromList(string listId);
        public abstract string PopItemFromSet(string setId);
        public abstract string PopItemWithHighestScoreFromSortedSet(string setId);
        public abstract string PopItemWithLowestScoreFromSortedSet(string setId);
        /// <summary>
        /// Unlike the plain pop methods above, these overloads take an extra hash key, return a
        /// RedisPopTransactionLockObject and pass the item value out through itemValue.
        /// </summary>
        public abstract RedisPopTransactionLockObject PopItemWithLowestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue);
        public abstract RedisPopTransactionLockObject PopItemWithHighestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue);
        public abstract void PrependItemToList(string listId, string value);
        public abstract void PrependRangeToList(string listId, List<string> values);
        public abstract long PublishMessage(string toChannel, string message);
        public abstract void PushItemToList(string listId, string value);
        public abstract void RemoveAllFromList(string listId);
        public abstract void RemoveAllLuaScripts();
        public abstract string RemoveEndFromList(string listId);
        public abstract bool RemoveEntry(params string[] args);
        public abstract bool RemoveEntryFromHash(string hashId, string key);
        public abstract long RemoveItemFromList(string listId, string value);
        public abstract long RemoveItemFromList(string listId, string value, int noOfMatches);
        public abstract void RemoveItemFromSet(string setId, string item);
        public abstract bool RemoveItemFromSortedSet(string setId, string value);
        public abstract long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank);
        public abstract long RemoveRangeFromSortedSetByScore(string setId, long fromScore, long toScore);
        public abstract long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore);
        public abstract string RemoveStartFromList(string listId);
        public abstract void RenameKey(string fromName, string toName);
        public abstract void RewriteAppendOnlyFileAsync();
        public abstract void Save();
        public abstract void SaveAsync();
        public abstract List<string> SearchKeys(string pattern);
        /// <summary>
        /// A call with only a pattern binds to the one-parameter overload above, not to this one,
        /// because C# prefers the candidate that needs no default arguments; to reach this
        /// overload, pass pageSize explicitly.
        /// </summary>
        public abstract List<string> SearchKeys(string pattern, int pageSize = 10000, int pageOffset = 0);
        public abstract void SearchKeys(string pattern, Func<string, bool> keyFillProc);
        public abstract void SetAll(Dictionary<string, string> map);
        public abstract void SetAll(IEnumerable<string> keys, IEnumerable<string> values);
        public abstract bool SetContainsItem(string setId, string item);
        public abstract void SetEntry(string key, string value);
        public abstract void SetEntry(string key, string value, TimeSpan expireIn);
        public abstract bool SetEntryIfNotExists(string key, string value);
        public abstract bool SetEntryIfNotExists(string key, string value, TimeSpan expireIn);
        public abstract bool SetEntryInHash(string hashId, string key, string value);
        public abstract bool SetEntryInHashIfNotExists(string hashId, string key, string value);
        public abstract void SetItemInList(string listId, int listIndex, string value);
        public abstract void SetRangeInHash(string hashId, IEnumerable<KeyValuePair<string, string>> keyValuePairs);
        public abstract void Shutdown();
        public abstract bool SortedSetContainsItem(string setId, string value);
        public abstract void StoreAsHash<T>(T entity);
        public abstract void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds);
        public abstract void StoreIntersectFromSets(string intoSetId, params string[] setIds);
        public abstract long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds);
        public abstract object StoreObject(object entity);
        public abstract void StoreUnionFromSets(string intoSetId, params string[] setIds);
        public abstract long StoreUnionFromSortedSets(string intoSetId, params string[] setIds);
        public abstract void TrimList(string listId, int keepStartingFrom, int keepEndingAt);
        public abstract void UnWatch();
        public abstract void Watch(params string[] keys);
        public abstract Dictionary<string, bool> WhichLuaScriptsExists(params string[] sha1Refs);
        public abstract void WriteAll<TEntity>(IEnumerable<TEntity> entities);
        /// <summary>
        /// Add, Replace and Set each come with expiry overloads by TimeSpan and by DateTime;
        /// Increment and Decrement take uint, so a negative amount cannot be passed.
        /// </summary>
        public abstract bool Add<T>(string key, T value);
        public abstract bool Add<T>(string key, T value, TimeSpan expiresIn);
        public abstract bool Add<T>(string key, T value, DateTime expiresAt);
        public abstract long Decrement(string key, uint amount);
        public abstract void FlushAll();
        public abstract T Get<T>(string key);
        public abstract IDictionary<string, T> GetAll<T>(IEnumerable<string> keys);
        public abstract long Increment(string key, uint amount);
        public abstract bool Remove(string key);
        public abstract void RemoveAll(IEnumerable<string> keys);
        public abstract bool Replace<T>(string key, T value);
        public abstract bool Replace<T>(string key, T value, TimeSpan expiresIn);
        public abstract bool Replace<T>(string key, T value, DateTime expiresAt);
        public abstract bool Set<T>(string key, T value);
        public abstract bool Set<T>(string key, T value, TimeSpan expiresIn);
        public abstract bool Set<T>(string key, T value, DateTime expiresAt);
        public abstract void SetAll<T>(IDictionary<string, T> values);
        public abstract ICommonTypedRedisClient<T> GetTypedClient<T>();

        /// <summary>
        /// Per-thread pipeline flags keyed by managed thread id. A thread appears here only between
        /// BeginPipeline and EndPipeline. It is a ConcurrentDictionary, so several threads may
        /// begin and end pipelines on one instance at once.
        /// </summary>
        protected ConcurrentDictionary<long, bool> _ThreadPiplineModeStatus = new ConcurrentDictionary<long, bool>();
        /// <summary>
        /// This flag is never set to true; the transaction methods below do
        /// nothing or throw.
        /// </summary>
        protected bool _IsInTransaction = false;

        //创建批量操作
        protected abstract void CreatPipelineMode(long threadIdentify);
        //结束执行批量操作
        protected abstract object[] ExcePipeline(long threadIdentify);
        //关闭批量操作模式
        protected abstract void DisposePipelineMode(long threadIdentify);

        /// <summary>
        /// Holds the driver-level client taken from the manager in the constructor: a pooled
        /// ServiceStack client or a StackExchange database. Dispose sets it to null.
        /// </summary>
        protected object _ClientInstance = null;
        /// <summary>
        /// Stored as passed in; within this base class it is read only in the constructor.
        /// </summary>
        protected object _ClientManageInstance = null;
        /// <summary>
        /// Only a default; the constructor overwrites it before GetClient reads it.
        /// </summary>
        private RedisClientDriverType _ClientType = RedisClientDriverType.ServiceStack;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="clientManageInstance"></param>
        /// <param name="clientType"></param>
        internal CommonRedisClient(object clientManageInstance,RedisClientDriverType clientType)
        {
            // This must run before GetClient on the line below, whose switch reads _ClientType.
            // With the default ServiceStack value, a ConnectionMultiplexer would hit the
            // PooledRedisClientManager cast and throw InvalidCastException.
            this._ClientType = clientType;
            this._ClientManageInstance = clientManageInstance;
            this._ClientInstance = GetClient(clientManageInstance);
        }

        /// <summary>
        /// 获取具体类型的客户端
        /// </summary>
        /// <param name="clientManageInstance"></param>
        /// <returns></returns>
        private object GetClient(object clientManageInstance)
        {
            object result = null;
            switch (this._ClientType)
            {
                case RedisClientDriverType.ServiceStack:
                    // The cast is unchecked, so a manager of any other type throws
                    // InvalidCastException here, from inside the constructor.
                    result = ((ServiceStack.Redis.PooledRedisClientManager)clientManageInstance).GetClient();
                    break;
                case RedisClientDriverType.StackExchange:
                    // For StackExchange the stored client is the database object from the
                    // parameterless GetDatabase call on the shared multiplexer.
                    result = ((StackExchange.Redis.ConnectionMultiplexer)clientManageInstance).GetDatabase();
                    break;
                default:
                    // Reached for any enum value other than the two handled drivers.
                    throw new NotSupportedException(string.Format("不支持类型为 {0} 的Redis客户端驱动。",this._ClientType));
            }
            return result;
        }

        /// <summary>
        /// Derived classes call this to get the driver client as the type they expect. If the
        /// stored client is of another type, or is null after Dispose (null fails every is test),
        /// NotSupportedException is thrown instead of an invalid cast.
        /// </summary>
        protected T GetClient<T>()
        {
            if (!(this._ClientInstance is T))
                throw new NotSupportedException(string.Format("不支持类型为 {0} 的Redis客户端。", typeof(T)));
            return (T)this._ClientInstance;
        }

        #region Implement IDisposable
        #region IDisposable Support
        /// <summary>
        /// Makes Dispose idempotent: the second and later calls skip all work.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Prepended verbatim to every key built below. When it is null, string concatenation
        /// treats it as empty, so the keys carry no prefix.
        /// </summary>
        public string NamespacePrefix
        {
            get;
            set;
        }

        /// <summary>
        /// Releases the driver client only when disposing is true, but clears the reference and
        /// sets the flag in either case, so GetClient&lt;T&gt; fails afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_ClientInstance != null)
                    {
                        DisposeHelper.TryDispose(_ClientInstance);
                    }
                }
                _ClientInstance = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入上面的 Dispose(bool disposing) 中。
            Dispose(true);
        }

        public string GetTypeSequenceKey<T>()
        {
            // Example: with NamespacePrefix "app:" and T = Order this yields "app:seq:Order". Only
            // the short type name is used, so types with the same name in different namespaces
            // share one key.
            return NamespacePrefix + "seq:" + typeof(T).Name;
        }

        public string GetTypeIdsSetKey<T>()
        {
            // Same scheme with "ids:": prefix "app:" and type Order give "app:ids:Order". The Type
            // overload below builds the identical key from a runtime type.
            return NamespacePrefix + "ids:" + typeof(T).Name;
        }

        public string GetTypeIdsSetKey(Type type)
        {
            return NamespacePrefix + "ids:" + type.Name;
        }

        public string UrnKey<T>(T value)
        {
            // Prefixes the URN that ServiceStack's IdUtils.CreateUrn builds from the entity. The
            // overloads below build it from an id together with T, or with a runtime Type.
            return NamespacePrefix + IdUtils.CreateUrn<T>(value);
        }

        public string UrnKey<T>(object id)
        {
            return NamespacePrefix + IdUtils.CreateUrn<T>(id);
        }

        public string UrnKey(Type type, object id)
        {
            return NamespacePrefix + IdUtils.CreateUrn(type, id);
        }
        #endregion
        #endregion

        /// <summary>
        /// Redis批量操作（服务器上为原子操作）。
        /// </summary>
        /// <returns></returns>
        public virtual RedisPiplineLockObject BeginPipeline()
        {
            RedisPiplineLockObject _RedisPiplineLockObject = null;
            long threadIdentify = 0;
            // A thread may hold only one open pipeline. A second BeginPipeline on the same thread
            // before EndPipeline throws below; pipelines on other threads are unaffected.
            if (!IsInPipelineMode(out threadIdentify))
            {
                threadIdentify = Thread.CurrentThread.ManagedThreadId;
                // The returned object carries the thread id, which is the value EndPipeline
                // accepts when it is called from a different thread.
                _RedisPiplineLockObject = new RedisPiplineLockObject(this, threadIdentify);
                // The subclass hook runs before the flag is recorded, so if the hook throws, the
                // thread is not marked and can call BeginPipeline again.
                CreatPipelineMode(_RedisPiplineLockObject.ThreadIdentify);
                _ThreadPiplineModeStatus.TryAdd(threadIdentify, true);
            }
            else
            {
                throw new InvalidOperationException("上一个管道（批量）操作模式还没结束，不能开启新的管道（批量）操作模式。");
            }
            return _RedisPiplineLockObject;
        }

        /// <summary>
        /// 执行批量操作。
        /// </summary>
        /// <returns></returns>
        public virtual object[] ExcePipeline()
        {
            long threadIdentify = 0;
            // Only the calling thread's own pipeline can be executed; unlike EndPipeline, this
            // method takes no thread-id argument.
            if (!IsInPipelineMode(out threadIdentify))
            {
                throw new InvalidOperationException("当前不是管道（批量）操作模式，不能执行此方法。");
            }

            // Passes the id found for this thread to the protected abstract overload, which
            // performs the execution and supplies the result array.
            return ExcePipeline(threadIdentify);
        }

        /// <summary>
        /// 是否处于批量操作模式。
        /// </summary>
        /// <param name="threadIdentify"></param>
        /// <param name="pipThreadId"></param>
        /// <returns></returns>
        protected virtual bool IsInPipelineMode(out long threadIdentify,long pipThreadId = 0)
        {
            // With no entry for the thread, the method returns false and threadIdentify stays 0.
            // Otherwise threadIdentify is the looked-up id and the result is the stored flag,
            // which BeginPipeline stores as true.
            threadIdentify = 0;
            bool result = false;
            // Passing 0, the default, means the current thread; EndPipeline passes a non-zero id
            // to close another thread's pipeline.
            if (pipThreadId == 0)
                pipThreadId = Thread.CurrentThread.ManagedThreadId;
            if (_ThreadPiplineModeStatus.TryGetValue(pipThreadId, out result))
            {
                threadIdentify = pipThreadId;
            }

            return result;
        }

        /// <summary>
        /// 结束批量操作操作。
        /// </summary>
        /// <param name="threadIdentify"></param>
        public virtual void EndPipeline(long threadIdentify = 0)
        {
            long _threadIdentify = 0;
            // Example: thread 7 opened a pipeline. EndPipeline() on thread 7, or EndPipeline(7) on
            // any thread, finds the entry and closes it, while EndPipeline() on thread 9 throws.
            if (IsInPipelineMode(out _threadIdentify, threadIdentify))
            {
                // The hook runs before the entry is removed. If it throws, the entry stays, and
                // BeginPipeline on that thread keeps throwing until an EndPipeline call succeeds.
                DisposePipelineMode(_threadIdentify);
                _ThreadPiplineModeStatus.TryRemove(_threadIdentify, out _);
            }
            else
            {
                throw new InvalidOperationException("当前不是管道（批量）操作模式，不能执行此方法。");
            }
        }

        #region 事务操作处理

        public void BeginTransaction()
        {
        }

        public void CommitTransaction()
        {
        }

        public void RollbackTransaction()
        {
        }

        public void EndTransaction(long threadIdentify = 0)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 地理得位置

        public virtual bool GeoAdd(string key, double longitude, double latitude, string member)
        {
            throw new NotImplementedException();
        }

        public virtual bool GeoRemove(string key, string member)
        {
            throw new NotImplementedException();
        }

        public virtual double? GeoDistance(string key1, string member1, string key2, string member2, bool userMeters = true)
        {
            throw new NotImplementedException();
        }

        public virtual double? GeoDistance(string key, string member1, string member2, bool userMeters = true)
        {
            throw new NotImplementedException();
        }
        public virtual string GeoHash(string key, string member)
        {
            throw new NotImplementedException();
        }

        public virtual GeoPositionEntity GeoPosition(string key, string member)
        {
            throw new NotImplementedException();
        }

        public virtual List<GeoPositionResultEntity> GeoRadius(string key, string member, double radius, bool userMeters = true, int count = -1, string order = "ASC")
        {
            throw new NotImplementedException();
        }
        public virtual List<GeoPositionResultEntity> GeoRadius(string key, double longitude, double latitude, double radius, bool userMeters = true, int count = -1, string order = "ASC")
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
