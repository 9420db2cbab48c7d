// Stand-in for the ServiceStack.Redis driver's RedisClient: the members DotNet.Utilities calls,
// each handed on to StackExchange.Redis against a real Redis server. Values of T are stored as
// ServiceStack.Text JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ServiceStack.Common.Utils;
using ServiceStack.Redis.Generic;
using ServiceStack.Text;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    /// <summary>
    /// Imitates the ServiceStack.Redis RedisClient over a ConnectionMultiplexer that it receives
    /// from its creator and never closes. Each command reads Database afresh, so changing Db
    /// switches the database for later calls. Server-level calls go to the multiplexer's first
    /// endpoint. Typed reads give default(T) for a missing key. Sorted-set queries that take string
    /// scores first turn them into numbers with GetLexicalScore. SortOptions carries only Skip and
    /// Take, which become the SORT offset and count, with -1 meaning no limit.
    /// </summary>
    public class SortOptions
    {
        public int? Skip { get; set; }
        public int? Take { get; set; }
    }

    public partial class RedisClient : IDisposable
    {
        private readonly ConnectionMultiplexer connection;
        private readonly List<string> watchedKeys = new List<string>();

        internal RedisClient(ConnectionMultiplexer connection, string host, int port, string password, long db)
        {
            this.connection = connection;
            Host = host;
            Port = port;
            Password = password;
            Db = db;
        }

        internal IDatabase Database
        {
            get { return connection.GetDatabase((int)Db); }
        }

        private IServer Server
        {
            get { return connection.GetServer(connection.GetEndPoints()[0]); }
        }

        #region Settings
        public long Db { get; set; }
        public string Host { get; private set; }
        public int Port { get; private set; }
        public string Password { get; set; }
        /// <summary>
        /// These four settings are stored but never read in this stub, unlike ServiceStack.Redis,
        /// which uses its timeouts for its own socket connection. Here the multiplexer's own
        /// configuration decides connect and send behaviour.
        /// </summary>
        public int ConnectTimeout { get; set; }
        public int SendTimeout { get; set; }
        public int RetryTimeout { get; set; }
        public int RetryCount { get; set; }

        public bool HadExceptions
        {
            get { return !connection.IsConnected; }
        }

        public long DbSize
        {
            get { return Server.DatabaseSize((int)Db); }
        }

        public DateTime LastSave
        {
            get { return Server.LastSave(); }
        }

        public Dictionary<string, string> Info
        {
            get { return Server.Info().SelectMany(g => g).ToDictionary(p => p.Key, p => p.Value); }
        }

        public string this[string key]
        {
            get { return GetValue(key); }
            set { SetEntry(key, value); }
        }

        public void Save() { Server.Save(SaveType.ForegroundSave); }
        public void SaveAsync() { Server.Save(SaveType.BackgroundSave); }
        public void RewriteAppendOnlyFileAsync() { Server.Save(SaveType.BackgroundRewriteAppendOnlyFile); }
        public void Shutdown() { Server.Shutdown(); }
        public void FlushDb() { Server.FlushDatabase((int)Db); }
        public void FlushAll() { Server.FlushAllDatabases(); }

        /// <summary>
        /// A multiplexed connection cannot hold a WATCH; the keys are only remembered.
        /// </summary>
        public void Watch(params string[] keys) { watchedKeys.AddRange(keys); }
        public void UnWatch() { watchedKeys.Clear(); }

        /// <summary>
        /// Does nothing in this stub, unlike ServiceStack.Redis, whose Dispose closes the client's
        /// own socket. The multiplexer passed to the constructor stays open after this call.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region Helpers
        private static RedisKey[] Keys(IEnumerable<string> keys) { return keys.Select(k => (RedisKey)k).ToArray(); }
        private static RedisValue[] Values(IEnumerable<string> values) { return values.Select(v => (RedisValue)v).ToArray(); }
        private static List<string> Strings(IEnumerable<RedisValue> values) { return values.Select(v => (string)v).ToList(); }
        private static HashSet<string> StringSet(IEnumerable<RedisValue> values) { return new HashSet<string>(values.Select(v => (string)v)); }
        private static string Serialize<T>(T value) { return JsonSerializer.SerializeToString(value); }
        private static T Deserialize<T>(RedisValue value) { return value.IsNull ? default(T) : JsonSerializer.DeserializeFromString<T>(value); }

        /// <summary>
        /// Polls until fetch gives a value or the time runs out; null then.
        /// </summary>
        private static string Blocking(Func<RedisValue> fetch, TimeSpan? timeOut)
        {
            DateTime until = timeOut.HasValue ? DateTime.UtcNow.Add(timeOut.Value) : DateTime.MaxValue;
            while (true)
            {
                RedisValue value = fetch();
                if (!value.IsNull || DateTime.UtcNow >= until)
                    return value;
                // Each empty result costs a separate round trip followed by a 10 ms pause.
                // ServiceStack.Redis instead sends one blocking command such as BRPOP, which waits
                // on the server.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The score of an item added without one and the value of a string score: the first four
        /// characters packed most significant first, as StackExchangeRedisClient.GetLexicalScore
        /// computes it.
        /// </summary>
        internal static double GetLexicalScore(string value)
        {
            long score = 0;
            for (int i = 0; i < 4; i++)
                score = (score << 8) + (value != null && i < value.Length ? value[i] : 0);
            return score;
        }

        private SortedSetEntry[] RangeByScore(string setId, double from, double to, Exclude exclude, Order order, int? skip, int? take)
        {
            return Database.SortedSetRangeByScoreWithScores(setId, Math.Min(from, to), Math.Max(from, to), exclude, order, skip ?? 0, take ?? -1);
        }

        private SortedSetEntry[] RangeByScore(string setId, string from, string to, Order order, int? skip, int? take)
        {
            return RangeByScore(setId, GetLexicalScore(from), GetLexicalScore(to), Exclude.None, order, skip, take);
        }

        private static List<string> Members(SortedSetEntry[] entries) { return entries.Select(e => (string)e.Element).ToList(); }
        private static IDictionary<string, double> WithScores(SortedSetEntry[] entries) { return entries.ToDictionary(e => (string)e.Element, e => e.Score); }
        #endregion

        #region Strings and counters
        public string GetValue(string key) { return Database.StringGet(key); }
        public void SetEntry(string key, string value) { Database.StringSet(key, value); }
        public void SetEntry(string key, string value, TimeSpan expireIn) { Database.StringSet(key, value, expireIn); }
        public bool SetEntryIfNotExists(string key, string value) { return Database.StringSet(key, value, null, When.NotExists); }
        public bool SetEntryIfNotExists(string key, string value, TimeSpan expireIn) { return Database.StringSet(key, value, expireIn, When.NotExists); }
        public string GetAndSetEntry(string key, string value) { return Database.StringGetSet(key, value); }
        public long AppendToValue(string key, string value) { return Database.StringAppend(key, value); }
        public string GetSubstring(string key, int fromIndex, int toIndex) { return Database.StringGetRange(key, fromIndex, toIndex); }
        public List<string> GetValues(List<string> keys) { return Strings(Database.StringGet(Keys(keys))); }
        public List<T> GetValues<T>(List<string> keys) { return Database.StringGet(Keys(keys)).Where(v => !v.IsNull).Select(v => Deserialize<T>(v)).ToList(); }

        public Dictionary<string, string> GetValuesMap(List<string> keys)
        {
            RedisValue[] values = Database.StringGet(Keys(keys));
            return keys.Select((k, i) => new KeyValuePair<string, string>(k, values[i])).ToDictionary(p => p.Key, p => p.Value);
        }

        public Dictionary<string, T> GetValuesMap<T>(List<string> keys)
        {
            RedisValue[] values = Database.StringGet(Keys(keys));
            return keys.Select((k, i) => new KeyValuePair<string, T>(k, Deserialize<T>(values[i]))).ToDictionary(p => p.Key, p => p.Value);
        }

        public void SetAll(Dictionary<string, string> map) { Database.StringSet(map.Select(p => new KeyValuePair<RedisKey, RedisValue>(p.Key, p.Value)).ToArray()); }
        public void SetAll(IEnumerable<string> keys, IEnumerable<string> values) { SetAll(keys.Zip(values, (k, v) => new KeyValuePair<string, string>(k, v)).ToDictionary(p => p.Key, p => p.Value)); }
        public long IncrementValue(string key) { return Database.StringIncrement(key); }
        public long IncrementValueBy(string key, int count) { return Database.StringIncrement(key, count); }
        public long DecrementValue(string key) { return Database.StringDecrement(key); }
        public long DecrementValueBy(string key, int count) { return Database.StringDecrement(key, count); }
        public long Increment(string key, uint amount) { return Database.StringIncrement(key, amount); }
        public long Decrement(string key, uint amount) { return Database.StringDecrement(key, amount); }
        #endregion

        #region Keys and expiry
        public bool ContainsKey(string key) { return Database.KeyExists(key); }
        public bool RemoveEntry(params string[] keys) { return Database.KeyDelete(Keys(keys)) > 0; }
        public bool Remove(string key) { return Database.KeyDelete(key); }
        public void RemoveAll(IEnumerable<string> keys) { Database.KeyDelete(Keys(keys)); }
        public void RenameKey(string fromName, string toName) { Database.KeyRename(fromName, toName); }
        public bool ExpireEntryIn(string key, TimeSpan expireIn) { return Database.KeyExpire(key, expireIn); }
        public bool ExpireEntryAt(string key, DateTime expireAt) { return Database.KeyExpire(key, expireAt); }
        public TimeSpan GetTimeToLive(string key) { return Database.KeyTimeToLive(key) ?? TimeSpan.Zero; }
        public string GetRandomKey() { return Database.KeyRandom(); }
        public List<string> GetAllKeys() { return SearchKeys("*"); }
        public List<string> SearchKeys(string pattern) { return Server.Keys((int)Db, pattern).Select(k => (string)k).ToList(); }

        public RedisKeyType GetEntryType(string key)
        {
            switch (Database.KeyType(key))
            {
                case StackExchange.Redis.RedisType.String: return RedisKeyType.String;
                case StackExchange.Redis.RedisType.List: return RedisKeyType.List;
                case StackExchange.Redis.RedisType.Set: return RedisKeyType.Set;
                case StackExchange.Redis.RedisType.SortedSet: return RedisKeyType.SortedSet;
                case StackExchange.Redis.RedisType.Hash: return RedisKeyType.Hash;
                default: return RedisKeyType.None;
            }
        }
        #endregion

        #region Lists
        public void AddItemToList(string listId, string value) { Database.ListRightPush(listId, value); }
        public void AddRangeToList(string listId, List<string> values) { Database.ListRightPush(listId, Values(values)); }
        public void PushItemToList(string listId, string value) { Database.ListRightPush(listId, value); }
        public void PrependItemToList(string listId, string value) { Database.ListLeftPush(listId, value); }
        public void PrependRangeToList(string listId, List<string> values) { Database.ListLeftPush(listId, Values(Enumerable.Reverse(values))); }
        public void EnqueueItemOnList(string listId, string value) { Database.ListLeftPush(listId, value); }
        public string DequeueItemFromList(string listId) { return Database.ListRightPop(listId); }
        public string PopItemFromList(string listId) { return Database.ListRightPop(listId); }
        public string RemoveEndFromList(string listId) { return Database.ListRightPop(listId); }
        public string RemoveStartFromList(string listId) { return Database.ListLeftPop(listId); }
        public string PopAndPushItemBetweenLists(string fromListId, string toListId) { return Database.ListRightPopLeftPush(fromListId, toListId); }
        public string BlockingDequeueItemFromList(string listId, TimeSpan? timeOut) { return Blocking(() => Database.ListRightPop(listId), timeOut); }
        public string BlockingPopItemFromList(string listId, TimeSpan? timeOut) { return Blocking(() => Database.ListRightPop(listId), timeOut); }
        public string BlockingRemoveStartFromList(string listId, TimeSpan? timeOut) { return Blocking(() => Database.ListLeftPop(listId), timeOut); }
        public string BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut) { return Blocking(() => Database.ListRightPopLeftPush(fromListId, toListId), timeOut); }
        public List<string> GetAllItemsFromList(string listId) { return Strings(Database.ListRange(listId)); }
        public List<string> GetRangeFromList(string listId, int startingFrom, int endingAt) { return Strings(Database.ListRange(listId, startingFrom, endingAt)); }
        public string GetItemFromList(string listId, int listIndex) { return Database.ListGetByIndex(listId, listIndex); }
        public void SetItemInList(string listId, int listIndex, string value) { Database.ListSetByIndex(listId, listIndex, value); }
        public long GetListCount(string listId) { return Database.ListLength(listId); }
        public void RemoveAllFromList(string listId) { Database.KeyDelete(listId); }
        public long RemoveItemFromList(string listId, string value) { return Database.ListRemove(listId, value); }
        public long RemoveItemFromList(string listId, string value, int noOfMatches) { return Database.ListRemove(listId, value, noOfMatches); }
        public void TrimList(string listId, int keepStartingFrom, int keepEndingAt) { Database.ListTrim(listId, keepStartingFrom, keepEndingAt); }
        public List<string> GetRangeFromSortedList(string listId, int startingFrom, int endingAt) { return GetSortedEntryValues(listId, startingFrom, endingAt); }

        /// <summary>
        /// SORT key LIMIT startingFrom endingAt ALPHA.
        /// </summary>
        public List<string> GetSortedEntryValues(string key, int startingFrom, int endingAt)
        {
            return Strings(Database.Sort(key, startingFrom, endingAt, Order.Ascending, SortType.Alphabetic));
        }

        public byte[][] Sort(string listOrSetId, SortOptions sortOptions)
        {
            return Database.Sort(listOrSetId, sortOptions.Skip ?? 0, sortOptions.Take ?? -1, Order.Ascending, SortType.Alphabetic).Select(v => (byte[])v).ToArray();
        }

        public void LPush(string listId, byte[] value) { Database.ListLeftPush(listId, value); }
        public byte[] LPop(string listId) { return Database.ListLeftPop(listId); }
        public long LRem(string listId, int removeNoOfMatches, byte[] value) { return Database.ListRemove(listId, value, removeNoOfMatches); }
        public void LSet(string listId, int listIndex, byte[] value) { Database.ListSetByIndex(listId, listIndex, value); }
        public void LTrim(string listId, int keepStartingFrom, int keepEndingAt) { Database.ListTrim(listId, keepStartingFrom, keepEndingAt); }

        public void LInsert(string listId, bool insertBefore, byte[] pivot, byte[] value)
        {
            if (insertBefore)
                Database.ListInsertBefore(listId, pivot, value);
            else
                Database.ListInsertAfter(listId, pivot, value);
        }
        #endregion

        #region Sets
        public void AddItemToSet(string setId, string item) { Database.SetAdd(setId, item); }
        public void AddRangeToSet(string setId, List<string> items) { Database.SetAdd(setId, Values(items)); }
        public HashSet<string> GetAllItemsFromSet(string setId) { return StringSet(Database.SetMembers(setId)); }
        public long GetSetCount(string setId) { return Database.SetLength(setId); }
        public bool SetContainsItem(string setId, string item) { return Database.SetContains(setId, item); }
        public void RemoveItemFromSet(string setId, string item) { Database.SetRemove(setId, item); }
        public string PopItemFromSet(string setId) { return Database.SetPop(setId); }
        public string GetRandomItemFromSet(string setId) { return Database.SetRandomMember(setId); }
        public void MoveBetweenSets(string fromSetId, string toSetId, string item) { Database.SetMove(fromSetId, toSetId, item); }
        public HashSet<string> GetDifferencesFromSet(string fromSetId, params string[] withSetIds) { return StringSet(Database.SetCombine(SetOperation.Difference, Keys(new[] { fromSetId }.Concat(withSetIds)))); }
        public HashSet<string> GetIntersectFromSets(params string[] setIds) { return StringSet(Database.SetCombine(SetOperation.Intersect, Keys(setIds))); }
        public HashSet<string> GetUnionFromSets(params string[] setIds) { return StringSet(Database.SetCombine(SetOperation.Union, Keys(setIds))); }
        public void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds) { Database.SetCombineAndStore(SetOperation.Difference, intoSetId, Keys(new[] { fromSetId }.Concat(withSetIds))); }
        public void StoreIntersectFromSets(string intoSetId, params string[] setIds) { Database.SetCombineAndStore(SetOperation.Intersect, intoSetId, Keys(setIds)); }
        public void StoreUnionFromSets(string intoSetId, params string[] setIds) { Database.SetCombineAndStore(SetOperation.Union, intoSetId, Keys(setIds)); }
        public void SDiffStore(string intoSetId, string fromSetId, params string[] withSetIds) { StoreDifferencesFromSet(intoSetId, fromSetId, withSetIds); }
        public void SInterStore(string intoSetId, params string[] setIds) { StoreIntersectFromSets(intoSetId, setIds); }
        public void SUnionStore(string intoSetId, params string[] setIds) { StoreUnionFromSets(intoSetId, setIds); }
        public long SIsMember(string setId, byte[] value) { return Database.SetContains(setId, value) ? 1 : 0; }
        public void SRem(string setId, byte[] value) { Database.SetRemove(setId, value); }
        #endregion

        #region Sorted sets
        public bool AddItemToSortedSet(string setId, string value) { return AddItemToSortedSet(setId, value, GetLexicalScore(value)); }
        public bool AddItemToSortedSet(string setId, string value, double score) { return Database.SortedSetAdd(setId, value, score); }
        public bool AddRangeToSortedSet(string setId, List<string> values, double score) { return Database.SortedSetAdd(setId, values.Select(v => new SortedSetEntry(v, score)).ToArray()) > 0; }
        public List<string> GetAllItemsFromSortedSet(string setId) { return Strings(Database.SortedSetRangeByRank(setId)); }
        public List<string> GetAllItemsFromSortedSetDesc(string setId) { return Strings(Database.SortedSetRangeByRank(setId, 0, -1, Order.Descending)); }
        public IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId) { return WithScores(Database.SortedSetRangeByRankWithScores(setId)); }
        public List<string> GetRangeFromSortedSet(string setId, int fromRank, int toRank) { return Strings(Database.SortedSetRangeByRank(setId, fromRank, toRank)); }
        public List<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank) { return Strings(Database.SortedSetRangeByRank(setId, fromRank, toRank, Order.Descending)); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank) { return WithScores(Database.SortedSetRangeByRankWithScores(setId, fromRank, toRank)); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank) { return WithScores(Database.SortedSetRangeByRankWithScores(setId, fromRank, toRank, Order.Descending)); }
        public List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore) { return GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore, null, null); }
        public List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take) { return Members(RangeByScore(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip, take)); }
        public List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore) { return GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, null, null); }
        public List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) { return Members(RangeByScore(setId, fromStringScore, toStringScore, Order.Ascending, skip, take)); }
        public List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore) { return GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore, null, null); }
        public List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take) { return Members(RangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending, skip, take)); }
        public List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore) { return GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, null, null); }
        public List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) { return Members(RangeByScore(setId, fromStringScore, toStringScore, Order.Descending, skip, take)); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore) { return GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore, null, null); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take) { return WithScores(RangeByScore(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip, take)); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore) { return GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, null, null); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) { return WithScores(RangeByScore(setId, fromStringScore, toStringScore, Order.Ascending, skip, take)); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore) { return GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore, null, null); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take) { return WithScores(RangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending, skip, take)); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore) { return GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, null, null); }
        public IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) { return WithScores(RangeByScore(setId, fromStringScore, toStringScore, Order.Descending, skip, take)); }
        public long GetItemIndexInSortedSet(string setId, string value) { return Database.SortedSetRank(setId, value) ?? -1; }
        public long GetItemIndexInSortedSetDesc(string setId, string value) { return Database.SortedSetRank(setId, value, Order.Descending) ?? -1; }
        public double GetItemScoreInSortedSet(string setId, string value) { return Database.SortedSetScore(setId, value) ?? double.NaN; }
        public long GetSortedSetCount(string setId) { return Database.SortedSetLength(setId); }
        public long GetSortedSetCount(string setId, double fromScore, double toScore) { return Database.SortedSetLength(setId, fromScore, toScore); }

        public long GetSortedSetCount(string setId, string fromStringScore, string toStringScore) { return Database.SortedSetLength(setId, GetLexicalScore(fromStringScore), GetLexicalScore(toStringScore)); }

        public double IncrementItemInSortedSet(string setId, string value, double incrementBy) { return Database.SortedSetIncrement(setId, value, incrementBy); }
        public bool RemoveItemFromSortedSet(string setId, string value) { return Database.SortedSetRemove(setId, value); }
        public long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank) { return Database.SortedSetRemoveRangeByRank(setId, minRank, maxRank); }
        public long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore) { return Database.SortedSetRemoveRangeByScore(setId, fromScore, toScore); }
        public bool SortedSetContainsItem(string setId, string value) { return Database.SortedSetScore(setId, value).HasValue; }
        public string PopItemWithLowestScoreFromSortedSet(string setId) { return Database.SortedSetPop(setId, Order.Ascending)?.Element; }
        public string PopItemWithHighestScoreFromSortedSet(string setId) { return Database.SortedSetPop(setId, Order.Descending)?.Element; }
        public long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds) { return Database.SortedSetCombineAndStore(SetOperation.Intersect, intoSetId, Keys(setIds)); }
        public long StoreUnionFromSortedSets(string intoSetId, params string[] setIds) { return Database.SortedSetCombineAndStore(SetOperation.Union, intoSetId, Keys(setIds)); }
        #endregion

        #region Hashes
        public bool SetEntryInHash(string hashId, string key, string value) { return Database.HashSet(hashId, key, value); }
        public bool SetEntryInHashIfNotExists(string hashId, string key, string value) { return Database.HashSet(hashId, key, value, When.NotExists); }
        public void SetRangeInHash(string hashId, IEnumerable<KeyValuePair<string, string>> keyValuePairs) { Database.HashSet(hashId, keyValuePairs.Select(p => new HashEntry(p.Key, p.Value)).ToArray()); }
        public string GetValueFromHash(string hashId, string key) { return Database.HashGet(hashId, key); }
        public List<string> GetValuesFromHash(string hashId, params string[] keys) { return Strings(Database.HashGet(hashId, Values(keys))); }
        public Dictionary<string, string> GetAllEntriesFromHash(string hashId) { return Database.HashGetAll(hashId).ToDictionary(e => (string)e.Name, e => (string)e.Value); }
        public List<string> GetHashKeys(string hashId) { return Strings(Database.HashKeys(hashId)); }
        public List<string> GetHashValues(string hashId) { return Strings(Database.HashValues(hashId)); }
        public long GetHashCount(string hashId) { return Database.HashLength(hashId); }
        public bool HashContainsEntry(string hashId, string key) { return Database.HashExists(hashId, key); }
        public bool RemoveEntryFromHash(string hashId, string key) { return Database.HashDelete(hashId, key); }
        public long IncrementValueInHash(string hashId, string key, int incrementBy) { return Database.HashIncrement(hashId, key, incrementBy); }
        #endregion

        #region Lua
        public string CalculateSha1(string luaBody)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(luaBody))).ToLowerInvariant();
        }

        public string LoadLuaScript(string body) { return Convert.ToHexString(Server.ScriptLoad(body)).ToLowerInvariant(); }
        public bool HasLuaScript(string sha1Ref) { return Server.ScriptExists(Convert.FromHexString(sha1Ref)); }
        public Dictionary<string, bool> WhichLuaScriptsExists(params string[] sha1Refs) { return sha1Refs.Distinct().ToDictionary(s => s, HasLuaScript); }
        public void RemoveAllLuaScripts() { Server.ScriptFlush(); }
        public void KillRunningLuaScript() { Server.Execute("SCRIPT", "KILL"); }

        private StackExchange.Redis.RedisResult Lua(string luaBody, string[] keys, string[] args) { return Database.ScriptEvaluate(luaBody, Keys(keys), Values(args)); }
        private StackExchange.Redis.RedisResult LuaSha(string sha1, string[] keys, string[] args) { return Database.ScriptEvaluate(Convert.FromHexString(sha1), Keys(keys), Values(args)); }
        public long ExecLuaAsInt(string luaBody, params string[] args) { return ExecLuaAsInt(luaBody, new string[0], args); }
        public long ExecLuaAsInt(string luaBody, string[] keys, string[] args) { return (long)Lua(luaBody, keys, args); }
        public string ExecLuaAsString(string luaBody, params string[] args) { return ExecLuaAsString(luaBody, new string[0], args); }
        public string ExecLuaAsString(string luaBody, string[] keys, string[] args) { return (string)Lua(luaBody, keys, args); }
        public List<string> ExecLuaAsList(string luaBody, params string[] args) { return ExecLuaAsList(luaBody, new string[0], args); }
        public List<string> ExecLuaAsList(string luaBody, string[] keys, string[] args) { return ((string[])Lua(luaBody, keys, args)).ToList(); }
        public long ExecLuaShaAsInt(string sha1, params string[] args) { return ExecLuaShaAsInt(sha1, new string[0], args); }
        public long ExecLuaShaAsInt(string sha1, string[] keys, string[] args) { return (long)LuaSha(sha1, keys, args); }
        public string ExecLuaShaAsString(string sha1, params string[] args) { return ExecLuaShaAsString(sha1, new string[0], args); }
        public string ExecLuaShaAsString(string sha1, string[] keys, string[] args) { return (string)LuaSha(sha1, keys, args); }
        public List<string> ExecLuaShaAsList(string sha1, params string[] args) { return ExecLuaShaAsList(sha1, new string[0], args); }
        public List<string> ExecLuaShaAsList(string sha1, string[] keys, string[] args) { return ((string[])LuaSha(sha1, keys, args)).ToList(); }
        #endregion

        #region Locks and messages
        public IDisposable AcquireLock(string key) { return AcquireLock(key, TimeSpan.FromSeconds(60)); }

        /// <summary>
        /// Waits up to timeOut for the lock, which then expires after timeOut; TimeoutException when
        /// another holder keeps it.
        /// </summary>
        public IDisposable AcquireLock(string key, TimeSpan timeOut)
        {
            string token = Guid.NewGuid().ToString("N");
            DateTime until = DateTime.UtcNow.Add(timeOut);
            while (!Database.LockTake(key, token, timeOut))
            {
                if (DateTime.UtcNow >= until)
                    throw new TimeoutException(string.Format("Exceeded timeout of {0}", timeOut));
                Thread.Sleep(10);
            }
            return new Lock(Database, key, token);
        }

        private class Lock : IDisposable
        {
            private readonly IDatabase database;
            private readonly string key;
            private readonly string token;

            public Lock(IDatabase database, string key, string token)
            {
                this.database = database;
                this.key = key;
                this.token = token;
            }

            public void Dispose() { database.LockRelease(key, token); }
        }

        public long PublishMessage(string toChannel, string message) { return connection.GetSubscriber().Publish(RedisChannel.Literal(toChannel), message); }
        #endregion

        #region Typed values and entities
        public bool Add<T>(string key, T value) { return Database.StringSet(key, Serialize(value), null, When.NotExists); }
        public bool Add<T>(string key, T value, TimeSpan expiresIn) { return Database.StringSet(key, Serialize(value), expiresIn, When.NotExists); }
        public bool Add<T>(string key, T value, DateTime expiresAt) { return Add(key, value, expiresAt - DateTime.Now); }
        public bool Set<T>(string key, T value) { return Database.StringSet(key, Serialize(value)); }
        public bool Set<T>(string key, T value, TimeSpan expiresIn) { return Database.StringSet(key, Serialize(value), expiresIn); }
        public bool Set<T>(string key, T value, DateTime expiresAt) { return Set(key, value, expiresAt - DateTime.Now); }
        public bool Replace<T>(string key, T value) { return Database.StringSet(key, Serialize(value), null, When.Exists); }
        public bool Replace<T>(string key, T value, TimeSpan expiresIn) { return Database.StringSet(key, Serialize(value), expiresIn, When.Exists); }
        public bool Replace<T>(string key, T value, DateTime expiresAt) { return Replace(key, value, expiresAt - DateTime.Now); }
        public T Get<T>(string key) { return Deserialize<T>(Database.StringGet(key)); }
        public IDictionary<string, T> GetAll<T>(IEnumerable<string> keys) { return GetValuesMap<T>(keys.ToList()); }
        public void SetAll<T>(IDictionary<string, T> values) { Database.StringSet(values.Select(p => new KeyValuePair<RedisKey, RedisValue>(p.Key, Serialize(p.Value))).ToArray()); }

        /// <summary>
        /// Stores the entity under its URN key and adds its id to the type's ids set.
        /// </summary>
        public object StoreObject(object entity)
        {
            object id = IdUtils.GetId(entity);
            Database.StringSet(IdUtils.CreateUrn(entity.GetType(), id), JsonSerializer.SerializeToString(entity, entity.GetType()));
            Database.SetAdd("ids:" + entity.GetType().Name, id.ToString());
            return entity;
        }

        public void WriteAll<TEntity>(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities)
            {
                StoreObject(entity);
            }
        }

        /// <summary>
        /// Stores the entity's JSON, read as a string dictionary, as the fields of the hash under its URN key.
        /// </summary>
        public void StoreAsHash<T>(T entity)
        {
            var fields = JsonSerializer.DeserializeFromString<Dictionary<string, string>>(JsonSerializer.SerializeToString(entity))
                .Select(p => new HashEntry(p.Key, p.Value ?? "")).ToArray();
            Database.HashSet(IdUtils.CreateUrn(entity), fields);
            Database.SetAdd("ids:" + typeof(T).Name, IdUtils.GetId(entity).ToString());
        }

        /// <summary>
        /// Reads the hash as a string dictionary, then through JSON into T.
        /// </summary>
        public T GetFromHash<T>(object id)
        {
            var entries = Database.HashGetAll(IdUtils.CreateUrn<T>(id));
            if (entries.Length == 0)
                return default(T);
            var fields = entries.ToDictionary(e => (string)e.Name, e => (string)e.Value);
            return JsonSerializer.DeserializeFromString<T>(JsonSerializer.SerializeToString(fields));
        }

        public IRedisTypedClient<T> As<T>()
        {
            return new RedisTypedClient<T>(this);
        }
        #endregion
    }
}
