/*
 * Declares the operations callers run against a Redis server through one client object. The
 * operations cover string values and counters, lists, sets, sorted sets and hashes, Lua scripts,
 * key and server management, generic typed get and set with expiry, key-naming helpers, pipelines,
 * transactions and geo queries. The interface extends IDisposable, so callers should dispose each
 * client they obtain, for example with a using block. It holds no state of its own. The connection
 * settings (Db, Password, ConnectTimeout, SendTimeout, RetryCount, RetryTimeout) are plain
 * properties, and what they do is decided by the implementing class.
 */
using System;
using System.Collections.Generic;
using DotNet.Model;
using DotNet.Utilities.CommonRedis.Generic;
using DotNet.Utilities.Redis;

namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// 通用Redis客户端：CommonRedisClientManager.GetClient() 交给调用者的接口
    /// </summary>
    public interface ICommonRedisClient : IDisposable
    {
        /// <summary>
        /// Indexer for plain string values, with a key in and a string value out. It is the same
        /// kind of access as GetValue and SetEntry, written in bracket form.
        /// </summary>
        string this[string key] { get; set; }
        int ConnectTimeout { get; set; }
        /// <summary>
        /// Db is writable, so one client can be pointed at another database number. DbSize and the
        /// other get-only members below report server or connection state and cannot be set.
        /// </summary>
        long Db { get; set; }
        long DbSize { get; }
        /// <summary>
        /// Read-only flag. Callers can check it after a call to see whether the client recorded an
        /// exception, since the interface itself throws nothing by contract.
        /// </summary>
        bool HadExceptions { get; }
        string Host { get; }
        Dictionary<string, string> Info { get; }
        DateTime LastSave { get; }
        string Password { get; set; }
        int Port { get; }
        int RetryCount { get; set; }
        int RetryTimeout { get; set; }
        int SendTimeout { get; set; }
        /// <summary>
        /// Returns an IDisposable handle for the lock on key, so the usual pattern is a using block
        /// around the guarded work. The second overload adds a timeout.
        /// </summary>
        IDisposable AcquireLock(string key);
        IDisposable AcquireLock(string key, TimeSpan timeOut);
        void AddItemToList(string listId, string value);
        void AddItemToSet(string setId, string item);
        bool AddItemToSortedSet(string setId, string value);
        bool AddItemToSortedSet(string setId, string value, double score);
        void AddRangeToList(string listId, List<string> values);
        void AddRangeToSet(string setId, List<string> items);
        /// <summary>
        /// Bulk sorted-set add. The whole values list gets one shared score, given as either a long
        /// or a double.
        /// </summary>
        bool AddRangeToSortedSet(string setId, List<string> values, long score);
        bool AddRangeToSortedSet(string setId, List<string> values, double score);
        long AppendToValue(string key, string value);
        /// <summary>
        /// The timeOut parameter is nullable, so null is accepted. What a null timeout means is
        /// left to the implementation.
        /// </summary>
        string BlockingDequeueItemFromList(string listId, TimeSpan? timeOut);
        string BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut);
        string BlockingPopItemFromList(string listId, TimeSpan? timeOut);
        string BlockingRemoveStartFromList(string listId, TimeSpan? timeOut);
        /// <summary>
        /// The Lua members use string SHA1 references. CalculateSha1 and LoadLuaScript produce
        /// them, HasLuaScript and WhichLuaScriptsExists check them, and the ExecLuaSha overloads
        /// run a script by reference instead of sending its body again.
        /// </summary>
        string CalculateSha1(string luaBody);
        bool ContainsKey(string key);
        long DecrementValue(string key);
        long DecrementValueBy(string key, int count);
        long DecrementValueInHash(string hashKey, string dataKey, int count);
        string DequeueItemFromList(string listId);
        void EnqueueItemOnList(string listId, string value);
        /// <summary>
        /// Each Lua result shape (long, List of string, string) has two overloads. One takes only
        /// params args. The other passes keys and args as separate arrays, which matches how Redis
        /// scripts tell KEYS apart from ARGV.
        /// </summary>
        long ExecLuaAsInt(string luaBody, params string[] args);
        long ExecLuaAsInt(string luaBody, string[] keys, string[] args);
        List<string> ExecLuaAsList(string luaBody, params string[] args);
        List<string> ExecLuaAsList(string luaBody, string[] keys, string[] args);
        string ExecLuaAsString(string luaBody, params string[] args);
        string ExecLuaAsString(string luaBody, string[] keys, string[] args);
        long ExecLuaShaAsInt(string sha1, params string[] args);
        long ExecLuaShaAsInt(string sha1, string[] keys, string[] args);
        List<string> ExecLuaShaAsList(string sha1, params string[] args);
        List<string> ExecLuaShaAsList(string sha1, string[] keys, string[] args);
        string ExecLuaShaAsString(string sha1, params string[] args);
        string ExecLuaShaAsString(string sha1, string[] keys, string[] args);
        /// <summary>
        /// ExpireEntryAt takes an absolute DateTime and ExpireEntryIn a relative TimeSpan. Both
        /// report success as bool.
        /// </summary>
        bool ExpireEntryAt(string key, DateTime expireAt);
        bool ExpireEntryIn(string key, TimeSpan expireIn);
        void FlushDb();
        Dictionary<string, string> GetAllEntriesFromHash(string hashId);
        List<string> GetAllItemsFromList(string listId);
        HashSet<string> GetAllItemsFromSet(string setId);
        List<string> GetAllItemsFromSortedSet(string setId);
        List<string> GetAllItemsFromSortedSetDesc(string setId);
        List<string> GetAllKeys();
        IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId);
        string GetAndSetEntry(string key, string value);
        HashSet<string> GetDifferencesFromSet(string fromSetId, params string[] withSetIds);
        /// <summary>
        /// Takes an entity id instead of a hash key. It is the reading side of
        /// StoreAsHash&lt;T&gt;, which takes the entity itself.
        /// </summary>
        T GetFromHash<T>(object id);
        long GetHashCount(string hashId);
        List<string> GetHashKeys(string hashId);
        List<string> GetHashValues(string hashId);
        HashSet<string> GetIntersectFromSets(params string[] setIds);
        string GetItemFromList(string listId, int listIndex);
        long GetItemIndexInSortedSet(string setId, string value);
        long GetItemIndexInSortedSetDesc(string setId, string value);
        double? GetItemScoreInSortedSet(string setId, string value);
        long GetListCount(string listId);
        string GetRandomItemFromSet(string setId);
        string GetRandomKey();
        /// <summary>
        /// List and rank ranges are given by int start and end positions, not by a start position
        /// and a count.
        /// </summary>
        List<string> GetRangeFromList(string listId, int startingFrom, int endingAt);
        List<string> GetRangeFromSortedList(string listId, int startingFrom, int endingAt);
        List<string> GetRangeFromSortedSet(string setId, int fromRank, int toRank);
        /// <summary>
        /// Score-range queries come in long, double and string bound forms, each with or without
        /// paging. In the paged forms, skip and take are nullable ints, so either can be left out
        /// with null.
        /// </summary>
        List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore);
        List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore);
        List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        List<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank);
        /// <summary>
        /// The WithScores variants return each member mapped to its score in an IDictionary,
        /// instead of a bare list of members.
        /// </summary>
        IDictionary<string, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank);
        long GetSetCount(string setId);
        List<string> GetSortedEntryValues(string key, int startingFrom, int endingAt);
        long GetSortedSetCount(string setId);
        long GetSortedSetCount(string setId, double fromScore, double toScore);
        long GetSortedSetCount(string setId, long fromScore, long toScore);
        long GetSortedSetCount(string setId, string fromStringScore, string toStringScore);
        string GetSubstring(string key, int fromIndex, int toIndex);
        /// <summary>
        /// Returns a non-nullable TimeSpan, so the result is always a TimeSpan value, even for a
        /// key with no expiry or a key that does not exist.
        /// </summary>
        TimeSpan GetTimeToLive(string key);
        HashSet<string> GetUnionFromSets(params string[] setIds);
        string GetValue(string key);
        string GetValueFromHash(string hashId, string key);
        /// <summary>
        /// String and generic forms of a multi-key read. The Map variants key each result by its
        /// Redis key instead of returning values in list order.
        /// </summary>
        List<string> GetValues(List<string> keys);
        List<T> GetValues<T>(List<string> keys);
        List<string> GetValuesFromHash(string hashId, params string[] keys);
        Dictionary<string, string> GetValuesMap(List<string> keys);
        Dictionary<string, T> GetValuesMap<T>(List<string> keys);
        bool HashContainsEntry(string hashId, string key);
        bool HasLuaScript(string sha1Ref);
        /// <summary>
        /// Sorted-set increments accept a long or a double step and return the new score as double.
        /// The plain value and hash counters use int steps and return long.
        /// </summary>
        double IncrementItemInSortedSet(string setId, string value, long incrementBy);
        double IncrementItemInSortedSet(string setId, string value, double incrementBy);
        long IncrementValue(string key);
        long IncrementValueBy(string key, int count);
        long IncrementValueInHash(string hashId, string key, int incrementBy);
        void KillRunningLuaScript();
        string LoadLuaScript(string body);
        void MoveBetweenSets(string fromSetId, string toSetId, string item);
        string PopAndPushItemBetweenLists(string fromListId, string toListId);
        string PopItemFromList(string listId);
        string PopItemFromSet(string setId);
        string PopItemWithHighestScoreFromSortedSet(string setId);
        string PopItemWithLowestScoreFromSortedSet(string setId);
        /// <summary>
        /// These overloads also take popTranHashKey and return a RedisPopTransactionLockObject. The
        /// popped member comes back through the itemValue out parameter, not through the return
        /// value.
        /// </summary>
        RedisPopTransactionLockObject PopItemWithLowestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue);
        RedisPopTransactionLockObject PopItemWithHighestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue);
        void PrependItemToList(string listId, string value);
        void PrependRangeToList(string listId, List<string> values);
        long PublishMessage(string toChannel, string message);
        void PushItemToList(string listId, string value);
        void RemoveAllFromList(string listId);
        void RemoveAllLuaScripts();
        string RemoveEndFromList(string listId);
        /// <summary>
        /// Takes any number of keys through params but reports a single bool for the whole call.
        /// </summary>
        bool RemoveEntry(params string[] args);
        bool RemoveEntryFromHash(string hashId, string key);
        long RemoveItemFromList(string listId, string value);
        /// <summary>
        /// Overload with noOfMatches, which gives the count of matches to remove instead of leaving
        /// it to the two-argument form.
        /// </summary>
        long RemoveItemFromList(string listId, string value, int noOfMatches);
        void RemoveItemFromSet(string setId, string item);
        bool RemoveItemFromSortedSet(string setId, string value);
        long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank);
        long RemoveRangeFromSortedSetByScore(string setId, long fromScore, long toScore);
        long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore);
        string RemoveStartFromList(string listId);
        void RenameKey(string fromName, string toName);
        void RewriteAppendOnlyFileAsync();
        void Save();
        void SaveAsync();
        List<string> SearchKeys(string pattern);
        /// <summary>
        /// Calling SearchKeys(pattern) with one argument binds to the one-parameter overload above,
        /// because C# prefers a candidate that needs no omitted optional parameters. This paged
        /// form therefore runs only when pageSize or pageOffset is passed, and then defaults to
        /// 10000 and 0.
        /// </summary>
        List<string> SearchKeys(string pattern, int pageSize = 10000, int pageOffset = 0);
        /// <summary>
        /// Callback form of the key search. Each found key is handed to keyFillProc, which returns
        /// a bool for each key.
        /// </summary>
        void SearchKeys(string pattern, Func<string, bool> keyFillProc);
        void SetAll(Dictionary<string, string> map);
        /// <summary>
        /// Bulk write from either a dictionary or from keys and values given as two separate
        /// sequences.
        /// </summary>
        void SetAll(IEnumerable<string> keys, IEnumerable<string> values);
        bool SetContainsItem(string setId, string item);
        void SetEntry(string key, string value);
        void SetEntry(string key, string value, TimeSpan expireIn);
        bool SetEntryIfNotExists(string key, string value);
        bool SetEntryIfNotExists(string key, string value, TimeSpan expireIn);
        bool SetEntryInHash(string hashId, string key, string value);
        bool SetEntryInHashIfNotExists(string hashId, string key, string value);
        void SetItemInList(string listId, int listIndex, string value);
        void SetRangeInHash(string hashId, IEnumerable<KeyValuePair<string, string>> keyValuePairs);
        void Shutdown();
        bool SortedSetContainsItem(string setId, string value);
        void StoreAsHash<T>(T entity);
        void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds);
        void StoreIntersectFromSets(string intoSetId, params string[] setIds);
        long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds);
        /// <summary>
        /// Returns object, not a typed value. Callers need to cast the result.
        /// </summary>
        object StoreObject(object entity);
        void StoreUnionFromSets(string intoSetId, params string[] setIds);
        long StoreUnionFromSortedSets(string intoSetId, params string[] setIds);
        void TrimList(string listId, int keepStartingFrom, int keepEndingAt);
        void UnWatch();
        void Watch(params string[] keys);
        Dictionary<string, bool> WhichLuaScriptsExists(params string[] sha1Refs);
        void WriteAll<TEntity>(IEnumerable<TEntity> entities);
        /// <summary>
        /// Add, Replace and Set each come in three forms: no expiry, a relative TimeSpan expiry, or
        /// an absolute DateTime expiry. All return bool.
        /// </summary>
        bool Add<T>(string key, T value);
        bool Add<T>(string key, T value, TimeSpan expiresIn);
        bool Add<T>(string key, T value, DateTime expiresAt);
        /// <summary>
        /// Increment and Decrement take an unsigned amount, so negative steps cannot be passed.
        /// IncrementValueBy and DecrementValueBy take a signed int count.
        /// </summary>
        long Decrement(string key, uint amount);
        void FlushAll();
        T Get<T>(string key);
        IDictionary<string, T> GetAll<T>(IEnumerable<string> keys);
        long Increment(string key, uint amount);
        bool Remove(string key);
        void RemoveAll(IEnumerable<string> keys);
        bool Replace<T>(string key, T value);
        bool Replace<T>(string key, T value, TimeSpan expiresIn);
        bool Replace<T>(string key, T value, DateTime expiresAt);
        bool Set<T>(string key, T value);
        bool Set<T>(string key, T value, TimeSpan expiresIn);
        bool Set<T>(string key, T value, DateTime expiresAt);
        void SetAll<T>(IDictionary<string, T> values);
        /// <summary>
        /// Returns a client typed to T from the Generic namespace, so callers can work with T
        /// values instead of strings.
        /// </summary>
        ICommonTypedRedisClient<T> GetTypedClient<T>();
        /// <summary>
        /// Settable key prefix. The members below build key names from a type and an id (UrnKey,
        /// GetTypeIdsSetKey, GetTypeSequenceKey).
        /// </summary>
        string NamespacePrefix { get; set; }
        string GetTypeSequenceKey<T>();
        string GetTypeIdsSetKey<T>();
        string GetTypeIdsSetKey(Type type);
        string UrnKey<T>(T value);
        string UrnKey<T>(object id);
        string UrnKey(Type type, object id);
        /// <summary>
        /// Pipeline control is split into three calls. BeginPipeline returns a
        /// RedisPiplineLockObject, ExcePipeline returns the raw results as object[], and
        /// EndPipeline takes an optional threadIdentify that defaults to 0.
        /// </summary>
        RedisPiplineLockObject BeginPipeline();
        object[] ExcePipeline();
        void EndPipeline(long threadIdentify = 0);
        /// <summary>
        /// Transaction control uses separate begin, commit, rollback and end calls. Like
        /// EndPipeline, EndTransaction takes an optional threadIdentify that defaults to 0.
        /// </summary>
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        void EndTransaction(long threadIdentify = 0);
        /// <summary>
        /// Longitude comes before latitude, which is the same order Redis GEOADD uses.
        /// </summary>
        bool GeoAdd(string key, double longitude, double latitude, string member);
        bool GeoRemove(string key, string member);
        /// <summary>
        /// Two overloads. This one measures between members stored under two different keys, and
        /// the next one between two members of one key. userMeters defaults to true.
        /// </summary>
        double? GeoDistance(string key1, string member1, string key2, string member2, bool userMeters = true);
        double? GeoDistance(string key, string member1, string member2, bool userMeters = true);
        string GeoHash(string key, string member);
        GeoPositionEntity GeoPosition(string key, string member);
        /// <summary>
        /// Radius search centred on an existing member. The next overload is centred on raw
        /// coordinates. count defaults to -1 and order to the text "ASC".
        /// </summary>
        List<GeoPositionResultEntity> GeoRadius(string key, string member, double radius, bool userMeters = true, int count = -1, string order = "ASC");
        List<GeoPositionResultEntity> GeoRadius(string key, double longitude, double latitude, double radius, bool userMeters = true, int count = -1, string order = "ASC");
    }
}
