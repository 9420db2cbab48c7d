using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Common.Extensions;
using ServiceStack.Common.Utils;
using ServiceStack.Text;

namespace DotNet.Utilities.CommonRedis.Generic
{
    /// <summary>
    /// StackExchange 驱动的强类型客户端：经 StackExchangeRedisClient 存取，值与 ServiceStackTypedRedisClient 一样以 ServiceStack.Text 的 JSON 序列化。
    /// 实体以 URN 为键，序号在 seq:类型名，最近列表在 recents:类型名，关联实体在 ref:父类型/子类型:父主键。
    /// </summary>
    public class StackExchangeTypedRedisClient<T> : CommonTypedRedisClient<T>
    {
        private StackExchangeRedisClient _RedisClient = null;
        private readonly ITypeSerializer<T> serializer = new JsonSerializer<T>();

        internal StackExchangeTypedRedisClient(CommonRedisClient clientInstance)
            : base(clientInstance, RedisClientDriverType.StackExchange)
        {
            this._RedisClient = (StackExchangeRedisClient)clientInstance;
            this.SequenceKey = clientInstance.GetTypeSequenceKey<T>();
        }

        #region 序列化
        private static string S(T value)
        {
            return value.SerializeToString();
        }

        private T D(string value)
        {
            return string.IsNullOrEmpty(value) ? default(T) : this.serializer.DeserializeFromString(value);
        }

        private static List<T> ToList(List<string> values)
        {
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        private static HashSet<T> ToSet(HashSet<string> values)
        {
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        private static IDictionary<T, double> ToScores(IDictionary<string, double> values)
        {
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        private string RecentsKey
        {
            get { return this._RedisClient.NamespacePrefix + "recents:" + typeof(T).Name; }
        }

        private string RelatedKey<TChild>(object parentId)
        {
            return this._RedisClient.NamespacePrefix + "ref:" + typeof(T).Name + "/" + typeof(TChild).Name + ":" + parentId;
        }
        #endregion

        #region 属性
        public override T this[string key] { get => GetValue(key); set => SetEntry(key, value); }
        public override long Db { get => this._RedisClient.Db; set => this._RedisClient.Db = value; }
        public override ICommonRedisClient RedisClient => this._RedisClient;
        public override string SequenceKey { get; set; }
        public override HashSet<string> TypeIdsSet => this._RedisClient.GetAllItemsFromSet(this._RedisClient.GetTypeIdsSetKey<T>());
        public override List<T> GetList(string listId) => GetAllItemsFromList(listId);
        public override void SetListItem(string listId, T listItem) => AddItemToList(listId, listItem);
        public override HashSet<T> GetHashSet(string hashId) => GetAllItemsFromSet(hashId);
        public override void SetHashSetItem(string listId, T setItem) => AddItemToSet(listId, setItem);
        public override List<T> GetSortedSet(string listId) => GetAllItemsFromSortedSet(listId);
        public override void SetSortedSetItem(string listId, T setItem) => AddItemToSortedSet(listId, setItem);
        #endregion

        #region 字符串与计数
        public override T GetValue(string key) => D(this._RedisClient.GetValue(key));
        public override List<T> GetValues(List<string> keys) => this._RedisClient.GetValues(keys).Where(p => p != null).Select(D).ToList();
        public override T GetAndSetValue(string key, T value) => D(this._RedisClient.GetAndSetEntry(key, S(value)));
        public override void SetEntry(string key, T value) => this._RedisClient.SetEntry(key, S(value));
        public override void SetEntry(string key, T value, TimeSpan expireIn) => this._RedisClient.SetEntry(key, S(value), expireIn);
        public override bool SetEntryIfNotExists(string key, T value) => this._RedisClient.SetEntryIfNotExists(key, S(value));
        public override long IncrementValue(string key) => this._RedisClient.IncrementValue(key);
        public override long IncrementValueBy(string key, int count) => this._RedisClient.IncrementValueBy(key, count);
        public override long DecrementValue(string key) => this._RedisClient.DecrementValue(key);
        public override long DecrementValueBy(string key, int count) => this._RedisClient.DecrementValueBy(key, count);
        public override long GetNextSequence() => this._RedisClient.IncrementValue(SequenceKey);
        public override long GetNextSequence(int incrBy) => this._RedisClient.IncrementValueBy(SequenceKey, incrBy);
        public override void SetSequence(int value) => this._RedisClient.SetEntry(SequenceKey, value.ToString());
        #endregion

        #region 键与过期
        public override bool ContainsKey(string key) => this._RedisClient.ContainsKey(key);
        public override bool RemoveEntry(params string[] args) => this._RedisClient.RemoveEntry(args);
        public override bool RemoveEntry(string key) => this._RedisClient.RemoveEntry(key);
        public override bool ExpireIn(object id, TimeSpan expiresAt) => this._RedisClient.ExpireEntryIn(this._RedisClient.UrnKey<T>(id), expiresAt);
        public override bool ExpireAt(object id, DateTime dateTime) => this._RedisClient.ExpireEntryAt(this._RedisClient.UrnKey<T>(id), dateTime);
        public override bool ExpireEntryIn(string key, TimeSpan expiresAt) => this._RedisClient.ExpireEntryIn(key, expiresAt);
        public override bool ExpireEntryAt(string key, DateTime dateTime) => this._RedisClient.ExpireEntryAt(key, dateTime);
        public override TimeSpan GetTimeToLive(string key) => this._RedisClient.GetTimeToLive(key);
        public override List<string> GetAllKeys() => this._RedisClient.GetAllKeys();
        public override string GetRandomKey() => this._RedisClient.GetRandomKey();
        public override T[] SearchKeys(string pattern) => this._RedisClient.SearchKeys(pattern).Select(GetValue).ToArray();
        public override void FlushAll() => this._RedisClient.FlushAll();
        public override void FlushDb() => this._RedisClient.FlushDb();
        public override void Save() => this._RedisClient.Save();
        public override void SaveAsync() => this._RedisClient.SaveAsync();

        /// <summary>
        /// 键的类型，由服务器的 TYPE 命令给出
        /// </summary>
        public override CommonRedisKeyType GetEntryType(string key)
        {
            switch (this._RedisClient.ExecLuaAsString("return redis.call('TYPE', KEYS[1]).ok", new[] { key }, new string[0]))
            {
                case "string": return CommonRedisKeyType.String;
                case "list": return CommonRedisKeyType.List;
                case "set": return CommonRedisKeyType.Set;
                case "zset": return CommonRedisKeyType.SortedSet;
                case "hash": return CommonRedisKeyType.Hash;
                default: return CommonRedisKeyType.None;
            }
        }

        /// <summary>
        /// 锁的键为 lock:类型名
        /// </summary>
        public override IDisposable AcquireLock() => this._RedisClient.AcquireLock(this._RedisClient.NamespacePrefix + "lock:" + typeof(T).Name);
        public override IDisposable AcquireLock(TimeSpan timeOut) => this._RedisClient.AcquireLock(this._RedisClient.NamespacePrefix + "lock:" + typeof(T).Name, timeOut);
        #endregion

        #region 列表
        public override void AddItemToList(string listId, T value) => this._RedisClient.AddItemToList(listId, S(value));
        public override void PushItemToList(string fromListId, T item) => this._RedisClient.PushItemToList(fromListId, S(item));
        public override void PrependItemToList(string fromListId, T value) => this._RedisClient.PrependItemToList(fromListId, S(value));
        public override void EnqueueItemOnList(string listId, T item) => this._RedisClient.EnqueueItemOnList(listId, S(item));
        public override T DequeueItemFromList(string listId) => D(this._RedisClient.DequeueItemFromList(listId));
        public override T PopItemFromList(string fromListId) => D(this._RedisClient.PopItemFromList(fromListId));
        public override T RemoveEndFromList(string fromListId) => D(this._RedisClient.RemoveEndFromList(fromListId));
        public override T RemoveStartFromList(string fromListId) => D(this._RedisClient.RemoveStartFromList(fromListId));
        public override T PopAndPushItemBetweenLists(string fromListId, string toListId) => D(this._RedisClient.PopAndPushItemBetweenLists(fromListId, toListId));
        public override T BlockingDequeueItemFromList(string listId, TimeSpan? timeOut) => D(this._RedisClient.BlockingDequeueItemFromList(listId, timeOut));
        public override T BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut) => D(this._RedisClient.BlockingPopAndPushItemBetweenLists(fromListId, toListId, timeOut));
        public override T BlockingPopItemFromList(string listId, TimeSpan? timeOut) => D(this._RedisClient.BlockingPopItemFromList(listId, timeOut));
        public override T BlockingRemoveStartFromList(string listId, TimeSpan? timeOut) => D(this._RedisClient.BlockingRemoveStartFromList(listId, timeOut));
        public override List<T> GetAllItemsFromList(string listId) => ToList(this._RedisClient.GetAllItemsFromList(listId));
        public override List<T> GetRangeFromList(string listId, int startingFrom, int endingAt) => ToList(this._RedisClient.GetRangeFromList(listId, startingFrom, endingAt));
        public override List<T> SortList(string fromListId, int startingFrom, int endingAt) => ToList(this._RedisClient.GetRangeFromSortedList(fromListId, startingFrom, endingAt));
        public override T GetItemFromList(string listId, int listIndex) => D(this._RedisClient.GetItemFromList(listId, listIndex));
        public override void SetItemInList(string listId, int listIndex, T value) => this._RedisClient.SetItemInList(listId, listIndex, S(value));
        public override long GetListCount(string listId) => this._RedisClient.GetListCount(listId);
        public override void RemoveAllFromList(string fromListId) => this._RedisClient.RemoveAllFromList(fromListId);
        public override long RemoveItemFromList(string fromListId, T value) => this._RedisClient.RemoveItemFromList(fromListId, S(value));
        public override long RemoveItemFromList(string fromListId, T value, int noOfMatches) => this._RedisClient.RemoveItemFromList(fromListId, S(value), noOfMatches);
        public override void TrimList(string fromListId, int keepStartingFrom, int keepEndingAt) => this._RedisClient.TrimList(fromListId, keepStartingFrom, keepEndingAt);
        public override void InsertAfterItemInList(string listId, T pivot, T value) => InsertInList(listId, "AFTER", pivot, value);
        public override void InsertBeforeItemInList(string listId, T pivot, T value) => InsertInList(listId, "BEFORE", pivot, value);

        private void InsertInList(string listId, string where, T pivot, T value)
        {
            this._RedisClient.ExecLuaAsInt("return redis.call('LINSERT', KEYS[1], ARGV[1], ARGV[2], ARGV[3])", new[] { listId }, new[] { where, S(pivot), S(value) });
        }
        #endregion

        #region 集合
        public override void AddItemToSet(string setId, T value) => this._RedisClient.AddItemToSet(setId, S(value));
        public override HashSet<T> GetAllItemsFromSet(string setId) => ToSet(this._RedisClient.GetAllItemsFromSet(setId));
        public override long GetSetCount(string setId) => this._RedisClient.GetSetCount(setId);
        public override bool SetContainsItem(string setId, T item) => this._RedisClient.SetContainsItem(setId, S(item));
        public override void RemoveItemFromSet(string fromSetId, T item) => this._RedisClient.RemoveItemFromSet(fromSetId, S(item));
        public override T PopItemFromSet(string fromSetId) => D(this._RedisClient.PopItemFromSet(fromSetId));
        public override T GetRandomItemFromSet(string setId) => D(this._RedisClient.GetRandomItemFromSet(setId));
        public override void MoveBetweenSets(string fromSetId, string toSetId, T item) => this._RedisClient.MoveBetweenSets(fromSetId, toSetId, S(item));
        public override HashSet<T> GetDifferencesFromSet(string fromSetId, params string[] withSetIds) => ToSet(this._RedisClient.GetDifferencesFromSet(fromSetId, withSetIds));
        public override HashSet<T> GetIntersectFromSets(params string[] setIds) => ToSet(this._RedisClient.GetIntersectFromSets(setIds));
        public override HashSet<T> GetUnionFromSets(params string[] setIds) => ToSet(this._RedisClient.GetUnionFromSets(setIds));
        public override void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds) => this._RedisClient.StoreDifferencesFromSet(intoSetId, fromSetId, withSetIds);
        public override void StoreIntersectFromSets(string intoSetId, params string[] setIds) => this._RedisClient.StoreIntersectFromSets(intoSetId, setIds);
        public override void StoreUnionFromSets(string intoSetId, params string[] setIds) => this._RedisClient.StoreUnionFromSets(intoSetId, setIds);
        #endregion

        #region 有序集合
        public override void AddItemToSortedSet(string setId, T value) => this._RedisClient.AddItemToSortedSet(setId, S(value));
        public override void AddItemToSortedSet(string setId, T value, double score) => this._RedisClient.AddItemToSortedSet(setId, S(value), score);
        public override List<T> GetAllItemsFromSortedSet(string sortedSetId) => ToList(this._RedisClient.GetAllItemsFromSortedSet(sortedSetId));
        public override List<T> GetAllItemsFromSortedSetDesc(string sortedSetId) => ToList(this._RedisClient.GetAllItemsFromSortedSetDesc(sortedSetId));
        public override IDictionary<T, double> GetAllWithScoresFromSortedSet(string sortedSetId) => ToScores(this._RedisClient.GetAllWithScoresFromSortedSet(sortedSetId));
        public override long GetItemIndexInSortedSet(string setId, T value) => this._RedisClient.GetItemIndexInSortedSet(setId, S(value));
        public override long GetItemIndexInSortedSetDesc(string setId, T value) => this._RedisClient.GetItemIndexInSortedSetDesc(setId, S(value));
        public override double? GetItemScoreInSortedSet(string setId, T value) => this._RedisClient.GetItemScoreInSortedSet(setId, S(value));
        public override List<T> GetRangeFromSortedSet(string setId, int fromRank, int toRank) => ToList(this._RedisClient.GetRangeFromSortedSet(setId, fromRank, toRank));
        public override List<T> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank) => ToList(this._RedisClient.GetRangeFromSortedSetDesc(setId, fromRank, toRank));
        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore) => ToList(this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore));
        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore) => ToList(this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore));
        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take) => ToList(this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take));
        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) => ToList(this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take));
        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore) => ToList(this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore));
        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore) => ToList(this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore));
        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take) => ToList(this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take));
        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) => ToList(this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSet(setId, fromRank, toRank));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetDesc(setId, fromRank, toRank));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take));
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take) => ToScores(this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take));
        public override List<T> GetSortedEntryValues(string setId, int startingFrom, int endingAt) => ToList(this._RedisClient.GetSortedEntryValues(setId, startingFrom, endingAt));
        public override long GetSortedSetCount(string setId) => this._RedisClient.GetSortedSetCount(setId);
        public override double IncrementItemInSortedSet(string setId, T value, double incrementBy) => this._RedisClient.IncrementItemInSortedSet(setId, S(value), incrementBy);
        public override T PopItemWithHighestScoreFromSortedSet(string fromSetId) => D(this._RedisClient.PopItemWithHighestScoreFromSortedSet(fromSetId));
        public override T PopItemWithLowestScoreFromSortedSet(string fromSetId) => D(this._RedisClient.PopItemWithLowestScoreFromSortedSet(fromSetId));
        public override bool RemoveItemFromSortedSet(string fromSetId, T value) => this._RedisClient.RemoveItemFromSortedSet(fromSetId, S(value));
        public override long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank) => this._RedisClient.RemoveRangeFromSortedSet(setId, minRank, maxRank);
        public override long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore) => this._RedisClient.RemoveRangeFromSortedSetByScore(setId, fromScore, toScore);
        public override bool SortedSetContainsItem(string setId, T value) => this._RedisClient.SortedSetContainsItem(setId, S(value));
        public override long StoreIntersectFromSortedSets(string intoSetId, params string[] setItemIds) => this._RedisClient.StoreIntersectFromSortedSets(intoSetId, setItemIds);
        public override long StoreUnionFromSortedSets(string intoSetId, params string[] setIds) => this._RedisClient.StoreUnionFromSortedSets(intoSetId, setIds);

        /// <summary>
        /// 最近列表：以写入时刻为分数的有序集合
        /// </summary>
        public override void AddToRecentsList(T value) => this._RedisClient.AddItemToSortedSet(RecentsKey, S(value), DateTime.UtcNow.Ticks);
        public override List<T> GetLatestFromRecentsList(int skip, int take) => ToList(this._RedisClient.GetRangeFromSortedSetDesc(RecentsKey, skip, skip + take - 1));
        public override List<T> GetEarliestFromRecentsList(int skip, int take) => ToList(this._RedisClient.GetRangeFromSortedSet(RecentsKey, skip, skip + take - 1));
        #endregion

        #region 哈希
        public override Dictionary<TKey, T> GetAllEntriesFromHash<TKey>(string hashId) => ServiceStackTypedRedisClient<T>.ConvertEachTo<TKey, T>(this._RedisClient.GetAllEntriesFromHash(hashId));
        public override long GetHashCount<TKey>(string hashId) => this._RedisClient.GetHashCount(hashId);
        public override List<TKey> GetHashKeys<TKey>(string hashId) => TypedExtensions.ConvertEachTo<TKey>(this._RedisClient.GetHashKeys(hashId));
        public override List<T> GetHashValues<TKey>(string hashId) => ToList(this._RedisClient.GetHashValues(hashId));
        public override T GetValueFromHash<TKey>(string hashId, TKey key) => D(this._RedisClient.GetValueFromHash(hashId, key.SerializeToString()));
        public override bool HashContainsEntry<TKey>(string hashId, TKey key) => this._RedisClient.HashContainsEntry(hashId, key.SerializeToString());
        public override bool RemoveEntryFromHash<TKey>(string hashId, TKey key) => this._RedisClient.RemoveEntryFromHash(hashId, key.SerializeToString());
        public override bool SetEntryInHash<TKey>(string hashId, TKey key, T value) => this._RedisClient.SetEntryInHash(hashId, key.SerializeToString(), S(value));
        public override bool SetEntryInHashIfNotExists<TKey>(string hashId, TKey key, T value) => this._RedisClient.SetEntryInHashIfNotExists(hashId, key.SerializeToString(), S(value));
        public override void SetRangeInHash<TKey>(string hashId, IEnumerable<KeyValuePair<TKey, T>> keyValuePairs) => this._RedisClient.SetRangeInHash(hashId, keyValuePairs.Select(p => new KeyValuePair<string, string>(p.Key.SerializeToString(), S(p.Value))));
        public override void StoreAsHash(T entity) => this._RedisClient.StoreAsHash(entity);
        public override T GetFromHash(object id) => this._RedisClient.GetFromHash<T>(id);
        #endregion

        #region 关联实体
        public override void StoreRelatedEntities<TChild>(object parentId, List<TChild> children) => StoreRelatedEntities(parentId, children.ToArray());

        /// <summary>
        /// 子实体以其 URN 存储，其主键加入父实体的关联集合
        /// </summary>
        public override void StoreRelatedEntities<TChild>(object parentId, params TChild[] children)
        {
            foreach (TChild child in children)
            {
                this._RedisClient.SetEntry(this._RedisClient.UrnKey(child), child.SerializeToString());
                this._RedisClient.AddItemToSet(RelatedKey<TChild>(parentId), IdUtils.GetId(child).ToString());
            }
        }

        public override List<TChild> GetRelatedEntities<TChild>(object parentId)
        {
            return this._RedisClient.GetAllItemsFromSet(RelatedKey<TChild>(parentId))
                .Select(id => JsonSerializer.DeserializeFromString<TChild>(this._RedisClient.GetValue(this._RedisClient.UrnKey<TChild>((object)id)))).ToList();
        }

        public override long GetRelatedEntitiesCount<TChild>(object parentId) => this._RedisClient.GetSetCount(RelatedKey<TChild>(parentId));
        public override void DeleteRelatedEntity<TChild>(object parentId, object childId) => this._RedisClient.RemoveItemFromSet(RelatedKey<TChild>(parentId), childId.ToString());
        public override void DeleteRelatedEntities<TChild>(object parentId) => this._RedisClient.RemoveEntry(RelatedKey<TChild>(parentId));
        #endregion
    }
}
