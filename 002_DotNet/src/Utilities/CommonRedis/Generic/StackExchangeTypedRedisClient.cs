/*
 * Adapts one StackExchangeRedisClient to a strongly typed interface for T. Values go to Redis as
 * JSON text through the ServiceStack.Text SerializeToString extension and come back through a
 * JsonSerializer<T> or the shared ConvertEachTo helpers of ServiceStackTypedRedisClient, so both
 * typed clients write and read the same stored form. Almost every member forwards one call to the
 * wrapped client, serializing T arguments on the way in and deserializing string results on the
 * way out. Calls that take a T to find a member compare the exact JSON text. The wrapped client is
 * shared state: its Db, NamespacePrefix and keys are the same ones every other caller of that
 * instance sees.
 */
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
        #region Class Variables

        /// <summary>
        /// The wrapped client every call goes through. It is set once in the constructor, and the
        /// only Db setting is the one held here.
        /// </summary>
        private StackExchangeRedisClient _RedisClient = null;
        /// <summary>
        /// Used only for reading: it turns stored JSON strings back into T. Writing uses the
        /// SerializeToString extension instead.
        /// </summary>
        private readonly ITypeSerializer<T> serializer;

        #endregion Class Variables
        #region CTOR

        /// <summary>
        /// The cast below throws InvalidCastException when the instance passed in is not a
        /// StackExchangeRedisClient, so this typed client can only wrap that driver. The sequence
        /// key is computed once here and never recomputed, though SequenceKey stays settable
        /// afterwards.
        /// </summary>
        internal StackExchangeTypedRedisClient(CommonRedisClient clientInstance)
            : base(clientInstance, RedisClientDriverType.StackExchange)
        {
            this.serializer = new JsonSerializer<T>();
            this._RedisClient = (StackExchangeRedisClient)clientInstance;
            this.SequenceKey = clientInstance.GetTypeSequenceKey<T>();
        }

        #endregion

        #region Indexers

        /// <summary>
        /// The indexer reads and writes the key as given, with no URN or prefix added. client["a"]
        /// = x stores x's JSON at key "a", and client["a"] reads it back.
        /// </summary>
        public override T this[string key] { get => this.GetValue(key); set => this.SetEntry(key, value); }

        #endregion

        #region Properties

        /// <summary>
        /// Setting Db here sets it on the wrapped client, so the untyped client and any other typed
        /// client built on it switch databases too.
        /// </summary>
        public override long Db { get => this._RedisClient.Db; set => this._RedisClient.Db = value; }
        public override ICommonRedisClient RedisClient => this._RedisClient;
        public override String SequenceKey { get; set; }
        /// <summary>
        /// Returns the raw id strings held in the type's id set, not T values, and reads that set
        /// fresh from Redis on each access.
        /// </summary>
        public override HashSet<String> TypeIdsSet => this._RedisClient.GetAllItemsFromSet(this._RedisClient.GetTypeIdsSetKey<T>());

        /// <summary>
        /// GetList and the five members after it are aliases for the list, set and sorted-set
        /// methods below, with nothing added.
        /// </summary>
        public override List<T> GetList(string listId)
        {
            return GetAllItemsFromList(listId);
        }

        public override void SetListItem(string listId, T listItem)
        {
            AddItemToList(listId, listItem);
        }

        public override HashSet<T> GetHashSet(string hashId)
        {
            return GetAllItemsFromSet(hashId);
        }

        public override void SetHashSetItem(string listId, T setItem)
        {
            AddItemToSet(listId, setItem);
        }

        public override List<T> GetSortedSet(string listId)
        {
            return GetAllItemsFromSortedSet(listId);
        }

        public override void SetSortedSetItem(string listId, T setItem)
        {
            AddItemToSortedSet(listId, setItem);
        }

        #endregion

        #region Methods

        /// <summary>
        /// 锁的键为 lock:类型名
        /// </summary>
        public override IDisposable AcquireLock()
        {
            // The key depends only on the prefix and typeof(T).Name, so all typed clients for the
            // same type name share one lock. That includes types of the same name in different
            // namespaces.
            return this._RedisClient.AcquireLock(this._RedisClient.NamespacePrefix + "lock:" + typeof(T).Name);
        }

        public override IDisposable AcquireLock(TimeSpan timeOut)
        {
            // Same lock key as the overload above, with the timeout passed to the wrapped client's
            // lock call.
            return this._RedisClient.AcquireLock(this._RedisClient.NamespacePrefix + "lock:" + typeof(T).Name, timeOut);
        }

        public override void AddItemToList(string listId, T value)
        {
            // The list holds T's JSON text. Later calls that remove or find a value by T only
            // match when that value serializes to exactly the same text.
            this._RedisClient.AddItemToList(listId, value.SerializeToString());
        }

        public override void AddItemToSet(string setId, T value)
        {
            // Redis sets keep unique members, so adding a value whose JSON equals an existing
            // member leaves the set unchanged.
            this._RedisClient.AddItemToSet(setId, value.SerializeToString());
        }

        public override void AddItemToSortedSet(string setId, T value)
        {
            // This overload gives no score. The score used is whatever the wrapped client's
            // AddItemToSortedSet picks.
            this._RedisClient.AddItemToSortedSet(setId, value.SerializeToString());
        }

        public override void AddItemToSortedSet(string setId, T value, double score)
        {
            this._RedisClient.AddItemToSortedSet(setId, value.SerializeToString(), score);
        }

        /// <summary>
        /// 最近列表：以写入时刻为分数的有序集合
        /// </summary>
        public override void AddToRecentsList(T value)
        {
            // The score is the current UTC time in ticks. Later adds sort above earlier ones, and
            // adding an equal value again gives it a new score instead of a second entry. The
            // oldest-first and newest-first reads below depend on this ordering.
            this._RedisClient.AddItemToSortedSet(RecentsKey, value.SerializeToString(), DateTime.UtcNow.Ticks);
        }

        public override T BlockingDequeueItemFromList(string listId, TimeSpan? timeOut)
        {
            var value = this._RedisClient.BlockingDequeueItemFromList(listId, timeOut);
            // The value popped from the list is deserialized as T. What comes back when the wait
            // ends with nothing depends on how the serializer handles the wrapped client's result.
            return this.serializer.DeserializeFromString(value);
        }

        public override T BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut)
        {
            var value = this._RedisClient.BlockingPopAndPushItemBetweenLists(fromListId, toListId, timeOut);
            // The move between lists happens in Redis. Only the moved element's text is
            // deserialized here.
            return this.serializer.DeserializeFromString(value);
        }

        public override T BlockingPopItemFromList(string listId, TimeSpan? timeOut)
        {
            var value = this._RedisClient.BlockingPopItemFromList(listId, timeOut);
            return this.serializer.DeserializeFromString(value);
        }

        public override T BlockingRemoveStartFromList(string listId, TimeSpan? timeOut)
        {
            var value = this._RedisClient.BlockingRemoveStartFromList(listId, timeOut);
            return this.serializer.DeserializeFromString(value);
        }

        /// <summary>
        /// Checks the key exactly as given. No URN is built from it.
        /// </summary>
        public override bool ContainsKey(string key)
        {
            return this._RedisClient.ContainsKey(key);
        }

        public override long DecrementValue(string key)
        {
            return this._RedisClient.DecrementValue(key);
        }

        public override long DecrementValueBy(string key, int count)
        {
            return this._RedisClient.DecrementValueBy(key, count);
        }

        public override void DeleteRelatedEntities<TChild>(object parentId)
        {
            // Deletes only the parent's set of child ids. The children's own URN entries written
            // by StoreRelatedEntities are left in place.
            this._RedisClient.RemoveEntry(RelatedKey<TChild>(parentId));
        }

        public override void DeleteRelatedEntity<TChild>(object parentId, object childId)
        {
            // childId is matched by its ToString text. It must equal the
            // IdUtils.GetId(child).ToString() form that StoreRelatedEntities put into the set.
            this._RedisClient.RemoveItemFromSet(RelatedKey<TChild>(parentId), childId.ToString());
        }

        public override T DequeueItemFromList(string listId)
        {
            var value = this._RedisClient.DequeueItemFromList(listId);
            return this.serializer.DeserializeFromString(value);
        }

        public override void EnqueueItemOnList(string listId, T item)
        {
            this._RedisClient.EnqueueItemOnList(listId, item.SerializeToString());
        }

        public override bool ExpireAt(object id, DateTime dateTime)
        {
            // Unlike ExpireEntryAt, this builds the entity's URN key from id. It expires the
            // stored T entity, not an arbitrary key.
            return this._RedisClient.ExpireEntryAt(this._RedisClient.UrnKey<T>(id), dateTime);
        }

        public override bool ExpireEntryAt(string key, DateTime dateTime)
        {
            return this._RedisClient.ExpireEntryAt(key, dateTime);
        }

        public override bool ExpireEntryIn(string key, TimeSpan expiresAt)
        {
            return this._RedisClient.ExpireEntryIn(key, expiresAt);
        }

        public override bool ExpireIn(object id, TimeSpan expiresAt)
        {
            // Same URN-based key as ExpireAt, with a relative expiry instead of an absolute one.
            return this._RedisClient.ExpireEntryIn(this._RedisClient.UrnKey<T>(id), expiresAt);
        }

        public override void FlushAll()
        {
            // This clears every database on the server, not just T's keys.
            this._RedisClient.FlushAll();
        }

        public override void FlushDb()
        {
            // This clears the whole current database (see Db), including keys unrelated to T.
            this._RedisClient.FlushDb();
        }

        public override Dictionary<TKey, T> GetAllEntriesFromHash<TKey>(string hashId)
        {
            var values = this._RedisClient.GetAllEntriesFromHash(hashId);
            // Hash fields are converted to TKey and hash values to T with the shared helper. A
            // hash written by either typed client reads back the same way.
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<TKey, T>(values);
        }

        public override List<T> GetAllItemsFromList(string listId)
        {
            var items = this._RedisClient.GetAllItemsFromList(listId);
            // The list is read whole and each element is converted to T in list order.
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override HashSet<T> GetAllItemsFromSet(string setId)
        {
            var values = this._RedisClient.GetAllItemsFromSet(setId);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override List<T> GetAllItemsFromSortedSet(string sortedSetId)
        {
            var items = this._RedisClient.GetAllItemsFromSortedSet(sortedSetId);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetAllItemsFromSortedSetDesc(string sortedSetId)
        {
            var items = this._RedisClient.GetAllItemsFromSortedSetDesc(sortedSetId);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<string> GetAllKeys()
        {
            return this._RedisClient.GetAllKeys();
        }

        public override IDictionary<T, double> GetAllWithScoresFromSortedSet(string sortedSetId)
        {
            var values = this._RedisClient.GetAllWithScoresFromSortedSet(sortedSetId);
            // Members become dictionary keys after conversion to T, with their scores as values.
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override T GetAndSetValue(string key, T value)
        {
            // Writes the new JSON and returns the value it replaced, deserialized as T.
            var oldValue = this._RedisClient.GetAndSetEntry(key, value.SerializeToString());
            return this.serializer.DeserializeFromString(oldValue);
        }

        public override HashSet<T> GetDifferencesFromSet(string fromSetId, params string[] withSetIds)
        {
            var values = this._RedisClient.GetDifferencesFromSet(fromSetId, withSetIds);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override List<T> GetEarliestFromRecentsList(int skip, int take)
        {
            // Ranks are inclusive, so take items start at rank skip. For skip 10 and take 5 this
            // asks for ranks 10 to 14, the 11th to 15th oldest. With skip 0 and take 0 the end
            // rank is -1, which Redis reads as the last member.
            var items = this._RedisClient.GetRangeFromSortedSet(RecentsKey, skip, skip + take - 1);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        /// <summary>
        /// 键的类型，由服务器的 TYPE 命令给出
        /// </summary>
        public override CommonRedisKeyType GetEntryType(string key)
        {
            // The script runs TYPE on the key. In Redis Lua, TYPE returns a status reply whose
            // text sits in the ok field. Any reply other than the five cases below, including
            // "none" for a missing key, maps to None.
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

        public override T GetFromHash(object id)
        {
            // Delegates to the wrapped client's hash-based entity read. This is a different
            // storage shape from the JSON string entries that SetEntry writes.
            return this._RedisClient.GetFromHash<T>(id);
        }

        public override long GetHashCount<TKey>(string hashId)
        {
            // The TKey type argument plays no part here. Only the field count of hashId is
            // returned.
            return this._RedisClient.GetHashCount(hashId);
        }

        public override List<TKey> GetHashKeys<TKey>(string hashId)
        {
            var items = this._RedisClient.GetHashKeys(hashId);
            // Field names are converted to TKey through TypedExtensions, not the
            // ServiceStackTypedRedisClient helper used for values.
            return TypedExtensions.ConvertEachTo<TKey>(items);
        }

        public override List<T> GetHashValues<TKey>(string hashId)
        {
            var items = this._RedisClient.GetHashValues(hashId);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override HashSet<T> GetIntersectFromSets(params string[] setIds)
        {
            var values = this._RedisClient.GetIntersectFromSets(setIds);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override T GetItemFromList(string listId, int listIndex)
        {
            var value = this._RedisClient.GetItemFromList(listId, listIndex);
            return this.serializer.DeserializeFromString(value);
        }

        public override long GetItemIndexInSortedSet(string setId, T value)
        {
            // The member is found by its JSON text. The rank comes back as the wrapped client
            // reports it, including when the value is absent.
            return this._RedisClient.GetItemIndexInSortedSet(setId, value.SerializeToString());
        }

        public override long GetItemIndexInSortedSetDesc(string setId, T value)
        {
            return this._RedisClient.GetItemIndexInSortedSetDesc(setId, value.SerializeToString());
        }

        public override double? GetItemScoreInSortedSet(string setId, T value)
        {
            return this._RedisClient.GetItemScoreInSortedSet(setId, value.SerializeToString());
        }

        public override List<T> GetLatestFromRecentsList(int skip, int take)
        {
            // Newest first, because the recents set is scored by write time and read in descending
            // order. For skip 0 and take 3 this asks for ranks 0 to 2, the three most recent
            // entries.
            var items = this._RedisClient.GetRangeFromSortedSetDesc(RecentsKey, skip, skip + take - 1);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override long GetListCount(string listId)
        {
            return this._RedisClient.GetListCount(listId);
        }

        public override long GetNextSequence()
        {
            // Increments the per-type counter at SequenceKey. After SetSequence(100), a call here
            // returns 101, provided no other client has incremented it in between.
            return this._RedisClient.IncrementValue(SequenceKey);
        }

        public override long GetNextSequence(int incrBy)
        {
            // Same counter, advanced by incrBy in one step. From 100, GetNextSequence(5) returns
            // 105.
            return this._RedisClient.IncrementValueBy(SequenceKey, incrBy);
        }

        public override T GetRandomItemFromSet(string setId)
        {
            var value = this._RedisClient.GetRandomItemFromSet(setId);
            // Reads one random member without removing it and deserializes it.
            return this.serializer.DeserializeFromString(value);
        }

        public override string GetRandomKey()
        {
            return this._RedisClient.GetRandomKey();
        }

        public override List<T> GetRangeFromList(string listId, int startingFrom, int endingAt)
        {
            // startingFrom and endingAt go to the wrapped client unchanged and are read as list
            // indexes.
            var items = this._RedisClient.GetRangeFromList(listId, startingFrom, endingAt);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSet(string setId, int fromRank, int toRank)
        {
            var items = this._RedisClient.GetRangeFromSortedSet(setId, fromRank, toRank);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            // The double and string score overloads below differ only in the bound types passed
            // through. The string form lets callers pass bounds the double form cannot express.
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            var items = this._RedisClient.GetRangeFromSortedSetDesc(setId, fromRank, toRank);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSet(setId, fromRank, toRank);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetDesc(setId, fromRank, toRank);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override List<TChild> GetRelatedEntities<TChild>(object parentId)
        {
            // Reads the parent's set of child ids, then loads and deserializes each child from its
            // own URN key, which costs one extra round trip per child. Set members have no order,
            // so the list order is not fixed. The (object) cast selects the id-based UrnKey
            // overload instead of the entity one.
            return this._RedisClient.GetAllItemsFromSet(RelatedKey<TChild>(parentId))
                .Select(id => JsonSerializer.DeserializeFromString<TChild>(this._RedisClient.GetValue(this._RedisClient.UrnKey<TChild>((object)id)))).ToList();
        }

        public override long GetRelatedEntitiesCount<TChild>(object parentId)
        {
            // Counts the ids in the parent's related set. A child whose URN entry was removed
            // separately is still counted.
            return this._RedisClient.GetSetCount(RelatedKey<TChild>(parentId));
        }

        public override long GetSetCount(string setId)
        {
            return this._RedisClient.GetSetCount(setId);
        }

        public override List<T> GetSortedEntryValues(string setId, int startingFrom, int endingAt)
        {
            var items = this._RedisClient.GetSortedEntryValues(setId, startingFrom, endingAt);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override long GetSortedSetCount(string setId)
        {
            return this._RedisClient.GetSortedSetCount(setId);
        }

        public override TimeSpan GetTimeToLive(string key)
        {
            // Passes the key through unchanged. How a missing key or a key with no expiry shows up
            // in the TimeSpan is decided by the wrapped client.
            return this._RedisClient.GetTimeToLive(key);
        }

        public override HashSet<T> GetUnionFromSets(params string[] setIds)
        {
            var values = this._RedisClient.GetUnionFromSets(setIds);
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(values);
        }

        public override T GetValue(string key)
        {
            var value = this._RedisClient.GetValue(key);
            // Reads the key exactly as given and deserializes its text as T.
            return this.serializer.DeserializeFromString(value);
        }

        public override T GetValueFromHash<TKey>(string hashId, TKey key)
        {
            // The hash field name is TKey's JSON text, as in the other hash methods, so reads and
            // writes must use the same TKey type to hit the same field.
            var value = this._RedisClient.GetValueFromHash(hashId, key.SerializeToString());
            return this.serializer.DeserializeFromString(value);
        }

        public override List<T> GetValues(List<string> keys)
        {
            // Null results are dropped before deserializing. Keys that do not exist simply vanish,
            // so the list can be shorter than keys and its positions do not line up with them.
            return this._RedisClient.GetValues(keys).Where(p => p != null).Select(p => this.serializer.DeserializeFromString(p)).ToList();
        }

        public override bool HashContainsEntry<TKey>(string hashId, TKey key)
        {
            // The field is looked up by the key's JSON text, the same form SetEntryInHash writes.
            return this._RedisClient.HashContainsEntry(hashId, key.SerializeToString());
        }

        public override double IncrementItemInSortedSet(string setId, T value, double incrementBy)
        {
            // Adds incrementBy to the member's score and returns the new score. Redis adds the
            // member when it is absent.
            return this._RedisClient.IncrementItemInSortedSet(setId, value.SerializeToString(), incrementBy);
        }

        public override long IncrementValue(string key)
        {
            return this._RedisClient.IncrementValue(key);
        }

        public override long IncrementValueBy(string key, int count)
        {
            return this._RedisClient.IncrementValueBy(key, count);
        }

        public override void InsertAfterItemInList(string listId, T pivot, T value)
        {
            // Both insert methods go through InsertInList, which takes the position word and the
            // pivot value.
            InsertInList(listId, "AFTER", pivot, value);
        }

        public override void InsertBeforeItemInList(string listId, T pivot, T value)
        {
            InsertInList(listId, "BEFORE", pivot, value);
        }

        public override void MoveBetweenSets(string fromSetId, string toSetId, T item)
        {
            // The member is moved by its JSON text. The move only happens if that exact text is in
            // the source set.
            this._RedisClient.MoveBetweenSets(fromSetId, toSetId, item.SerializeToString());
        }

        public override T PopAndPushItemBetweenLists(string fromListId, string toListId)
        {
            var value = this._RedisClient.PopAndPushItemBetweenLists(fromListId, toListId);
            // The popped text is deserialized after the wrapped client has already pushed it onto
            // toListId.
            return this.serializer.DeserializeFromString(value);
        }

        public override T PopItemFromList(string fromListId)
        {
            var value = this._RedisClient.PopItemFromList(fromListId);
            return this.serializer.DeserializeFromString(value);
        }

        public override T PopItemFromSet(string fromSetId)
        {
            var value = this._RedisClient.PopItemFromSet(fromSetId);
            return this.serializer.DeserializeFromString(value);
        }

        public override T PopItemWithHighestScoreFromSortedSet(string fromSetId)
        {
            var value = this._RedisClient.PopItemWithHighestScoreFromSortedSet(fromSetId);
            return this.serializer.DeserializeFromString(value);
        }

        public override T PopItemWithLowestScoreFromSortedSet(string fromSetId)
        {
            var value = this._RedisClient.PopItemWithLowestScoreFromSortedSet(fromSetId);
            return this.serializer.DeserializeFromString(value);
        }

        public override void PrependItemToList(string fromListId, T value)
        {
            // Prepend and push both send JSON text. Which end each one uses is decided by the
            // wrapped client.
            this._RedisClient.PrependItemToList(fromListId, value.SerializeToString());
        }

        public override void PushItemToList(string fromListId, T item)
        {
            this._RedisClient.PushItemToList(fromListId, item.SerializeToString());
        }

        public override void RemoveAllFromList(string fromListId)
        {
            // Clears the list at fromListId. The key itself is the wrapped client's to handle.
            this._RedisClient.RemoveAllFromList(fromListId);
        }

        public override T RemoveEndFromList(string fromListId)
        {
            var value = this._RedisClient.RemoveEndFromList(fromListId);
            return this.serializer.DeserializeFromString(value);
        }

        public override bool RemoveEntry(params string[] args)
        {
            // Keys are passed exactly as given, with no prefix or URN added.
            return this._RedisClient.RemoveEntry(args);
        }

        public override bool RemoveEntry(string key)
        {
            return this._RedisClient.RemoveEntry(key);
        }

        public override bool RemoveEntryFromHash<TKey>(string hashId, TKey key)
        {
            return this._RedisClient.RemoveEntryFromHash(hashId, key.SerializeToString());
        }

        public override long RemoveItemFromList(string fromListId, T value)
        {
            // Every occurrence matching the JSON text is removed, and the count removed is
            // returned.
            return this._RedisClient.RemoveItemFromList(fromListId, value.SerializeToString());
        }

        public override long RemoveItemFromList(string fromListId, T value, int noOfMatches)
        {
            // noOfMatches limits how many matching occurrences are removed.
            return this._RedisClient.RemoveItemFromList(fromListId, value.SerializeToString(), noOfMatches);
        }

        public override void RemoveItemFromSet(string fromSetId, T item)
        {
            this._RedisClient.RemoveItemFromSet(fromSetId, item.SerializeToString());
        }

        public override bool RemoveItemFromSortedSet(string fromSetId, T value)
        {
            return this._RedisClient.RemoveItemFromSortedSet(fromSetId, value.SerializeToString());
        }

        public override long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank)
        {
            // Ranks are passed through. The count of removed members is returned.
            return this._RedisClient.RemoveRangeFromSortedSet(setId, minRank, maxRank);
        }

        public override long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore)
        {
            return this._RedisClient.RemoveRangeFromSortedSetByScore(setId, fromScore, toScore);
        }

        public override T RemoveStartFromList(string fromListId)
        {
            var value = this._RedisClient.RemoveStartFromList(fromListId);
            return this.serializer.DeserializeFromString(value);
        }

        public override void Save()
        {
            this._RedisClient.Save();
        }

        public override void SaveAsync()
        {
            this._RedisClient.SaveAsync();
        }

        public override T[] SearchKeys(string pattern)
        {
            // Each key matching the pattern is read and deserialized as T with its own GetValue
            // call. Every match must hold a string value that is T's JSON.
            return this._RedisClient.SearchKeys(pattern).Select(GetValue).ToArray();
        }

        public override bool SetContainsItem(string setId, T item)
        {
            // Membership is tested on the JSON text of item.
            return this._RedisClient.SetContainsItem(setId, item.SerializeToString());
        }

        public override void SetEntry(string key, T value)
        {
            // Overwrites the key with T's JSON. Any earlier expiry is handled by the wrapped
            // client's SetEntry.
            this._RedisClient.SetEntry(key, value.SerializeToString());
        }

        public override void SetEntry(string key, T value, TimeSpan expireIn)
        {
            this._RedisClient.SetEntry(key, value.SerializeToString(), expireIn);
        }

        public override bool SetEntryIfNotExists(string key, T value)
        {
            // Returns whether the value was written. False means the key already existed and its
            // value is unchanged.
            return this._RedisClient.SetEntryIfNotExists(key, value.SerializeToString());
        }

        public override bool SetEntryInHash<TKey>(string hashId, TKey key, T value)
        {
            // Both the field name and the value are stored as JSON text. The bool comes from the
            // wrapped client's reply.
            return this._RedisClient.SetEntryInHash(hashId, key.SerializeToString(), value.SerializeToString());
        }

        public override bool SetEntryInHashIfNotExists<TKey>(string hashId, TKey key, T value)
        {
            // Writes the field only when it is absent. The existing value stays when it is
            // present.
            return this._RedisClient.SetEntryInHashIfNotExists(hashId, key.SerializeToString(), value.SerializeToString());
        }

        public override void SetItemInList(string listId, int listIndex, T value)
        {
            // The element at listIndex is replaced by T's JSON.
            this._RedisClient.SetItemInList(listId, listIndex, value.SerializeToString());
        }

        public override void SetRangeInHash<TKey>(string hashId, IEnumerable<KeyValuePair<TKey, T>> keyValuePairs)
        {
            // Each pair is serialized the same way SetEntryInHash does, then sent to the wrapped
            // client in one call.
            this._RedisClient.SetRangeInHash(hashId, keyValuePairs.Select(p => new KeyValuePair<string, string>(p.Key.SerializeToString(), p.Value.SerializeToString())));
        }

        public override void SetSequence(int value)
        {
            // The counter is written as decimal text so the increment calls in GetNextSequence can
            // keep working on it. Only int values fit this overload.
            this._RedisClient.SetEntry(SequenceKey, value.ToString());
        }

        public override bool SortedSetContainsItem(string setId, T value)
        {
            return this._RedisClient.SortedSetContainsItem(setId, value.SerializeToString());
        }

        /// <summary>
        /// 与 ServiceStack 驱动一样按文本排序列表：SORT 列表 LIMIT startingFrom endingAt ALPHA
        /// </summary>
        public override List<T> SortList(string fromListId, int startingFrom, int endingAt)
        {
            // In Redis SORT, LIMIT takes an offset and a count, so endingAt is used as the number
            // of elements. startingFrom 5 with endingAt 10 returns up to 10 elements starting at
            // the sixth. ALPHA sorts the stored JSON as text, so "10" comes before "9".
            var items = this._RedisClient.ExecLuaAsList("return redis.call('SORT', KEYS[1], 'LIMIT', ARGV[1], ARGV[2], 'ALPHA')", new[] { fromListId }, new[] { startingFrom.ToString(), endingAt.ToString() });
            return ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
        }

        public override void StoreAsHash(T entity)
        {
            // Stores the entity in hash form through the wrapped client. GetFromHash reads this
            // form, while GetValue does not.
            this._RedisClient.StoreAsHash(entity);
        }

        public override void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds)
        {
            // The result set is built in Redis under intoSetId. Nothing is deserialized here.
            this._RedisClient.StoreDifferencesFromSet(intoSetId, fromSetId, withSetIds);
        }

        public override void StoreIntersectFromSets(string intoSetId, params string[] setIds)
        {
            this._RedisClient.StoreIntersectFromSets(intoSetId, setIds);
        }

        public override long StoreIntersectFromSortedSets(string intoSetId, params string[] setItemIds)
        {
            // Returns the size of the stored result set as reported by the wrapped client.
            return this._RedisClient.StoreIntersectFromSortedSets(intoSetId, setItemIds);
        }

        /// <summary>
        /// 子实体以其 URN 存储，其主键加入父实体的关联集合
        /// </summary>
        public override void StoreRelatedEntities<TChild>(object parentId, params TChild[] children)
        {
            // Each child takes two separate writes. Its JSON goes to its own URN key, then its id
            // goes into the parent's set. An empty array writes nothing, and a repeated id
            // overwrites the child while the set stays the same.
            foreach (TChild child in children)
            {
                // The entity overload of UrnKey is used here, so the URN comes from the child
                // itself.
                this._RedisClient.SetEntry(this._RedisClient.UrnKey(child), child.SerializeToString());
                // The id text stored here is what DeleteRelatedEntity and GetRelatedEntities later
                // compare against and look up.
                this._RedisClient.AddItemToSet(RelatedKey<TChild>(parentId), IdUtils.GetId(child).ToString());
            }
        }

        public override void StoreRelatedEntities<TChild>(object parentId, List<TChild> children)
        {
            // The list is copied to an array and handled by the params overload. A null list
            // throws on the ToArray call.
            StoreRelatedEntities(parentId, children.ToArray());
        }

        public override void StoreUnionFromSets(string intoSetId, params string[] setIds)
        {
            this._RedisClient.StoreUnionFromSets(intoSetId, setIds);
        }

        public override long StoreUnionFromSortedSets(string intoSetId, params string[] setIds)
        {
            return this._RedisClient.StoreUnionFromSortedSets(intoSetId, setIds);
        }

        public override void TrimList(string fromListId, int keepStartingFrom, int keepEndingAt)
        {
            // Keeps the inclusive range from keepStartingFrom to keepEndingAt and drops the other
            // elements.
            this._RedisClient.TrimList(fromListId, keepStartingFrom, keepEndingAt);
        }

        #endregion

        /// <summary>
        /// 最近列表的键 recents:类型名
        /// </summary>
        private string RecentsKey
        {
            // Rebuilt on every access from the client's current NamespacePrefix, so a later prefix
            // change moves the recents set to a different key.
            get { return this._RedisClient.NamespacePrefix + "recents:" + typeof(T).Name; }
        }

        /// <summary>
        /// 关联实体集合的键 ref:父类型/子类型:父主键
        /// </summary>
        private string RelatedKey<TChild>(object parentId)
        {
            // parentId is joined as text. With an empty prefix, T Order, TChild Line and parentId
            // 7, this gives "ref:Order/Line:7". A null parentId adds nothing after the colon.
            return this._RedisClient.NamespacePrefix + "ref:" + typeof(T).Name + "/" + typeof(TChild).Name + ":" + parentId;
        }

        private void InsertInList(string listId, string where, T pivot, T value)
        {
            // LINSERT finds the first element equal to the pivot's JSON text and inserts next to
            // it. The integer reply, which shows a missing pivot or key, is discarded, so callers
            // cannot tell whether an insert happened.
            this._RedisClient.ExecLuaAsInt("return redis.call('LINSERT', KEYS[1], ARGV[1], ARGV[2], ARGV[3])", new[] { listId }, new[] { where, pivot.SerializeToString(), value.SerializeToString() });
        }
    }
}
