/*
 * Adapts a ServiceStack Redis connection to the CommonTypedRedisClient<T> contract, so callers
 * read and write values of T in plain keys, lists, sets, sorted sets and hashes. Each call takes
 * one of three routes: straight to the ServiceStack typed client made with As<T>(), to the
 * ServicStackRedisClient wrapper with values passed as strings, or to the wrapper's inner native
 * client with values passed as UTF-8 bytes from SerializeValue. Replies that come back as strings
 * or byte arrays are turned into T by the JsonSerializer<T> field or the static ConvertEachTo
 * helpers. The constructor sets up both clients from one instance, and Dispose releases both and
 * clears the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ServiceStack.Common.Extensions;
using ServiceStack.Redis;
using ServiceStack.Redis.Generic;
using ServiceStack.Text;

namespace DotNet.Utilities.CommonRedis.Generic
{
    public class ServiceStackTypedRedisClient<T> : CommonTypedRedisClient<T>
    {
        #region Class Variables

        /// <summary>
        /// Used as the LREM count in the two-argument RemoveItemFromList. A count of zero makes
        /// Redis remove every element equal to the value, not just the first one.
        /// </summary>
        private const int FirstElement = 0;
        private const int LastElement = -1;
        /// <summary>
        /// The wrapper this adapter was built from. String-based calls go through it, and its
        /// _InternalRedisClient serves the byte-level calls. Dispose sets it to null.
        /// </summary>
        private ServicStackRedisClient _RedisClient = null;
        /// <summary>
        /// ServiceStack typed client made with As&lt;T&gt;() over the wrapper's inner client. It
        /// serializes T itself, so calls delegated to it never touch the serializer field.
        /// </summary>
        private IRedisTypedClient<T> _RedisTypedClient = null;
        /// <summary>
        /// Turns strings read through the wrapper back into T. SerializeValue also uses it to get
        /// the text it encodes as UTF-8 for the native calls.
        /// </summary>
        private readonly ITypeSerializer<T> serializer;

        #endregion Class Variables
        #region CTOR

        /// <summary>
        /// The casts throw InvalidCastException if clientInstance is any other kind of
        /// CommonRedisClient, so only a ServicStackRedisClient can back this adapter.
        /// </summary>
        internal ServiceStackTypedRedisClient(CommonRedisClient clientInstance)
            : base(clientInstance, RedisClientDriverType.ServiceStack)
        {
            this.serializer = new JsonSerializer<T>();
            this._RedisClient = ((ServicStackRedisClient)clientInstance);
            // Both fields come from the same clientInstance, which is why Dispose releases them
            // together.
            this._RedisTypedClient = ((ServicStackRedisClient)clientInstance)._InternalRedisClient.As<T>();
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Reads and writes a whole value of T under a key through the typed client's indexer. No
        /// conversion happens in this class.
        /// </summary>
        public override T this[string key] { get => this._RedisTypedClient[key]; set => this._RedisTypedClient[key] = value; }

        #endregion

        #region Properties

        public override long Db { get => this._RedisTypedClient.Db; set => this._RedisTypedClient.Db = value; }
        public override ICommonRedisClient RedisClient => this._RedisClient;
        public override String SequenceKey { get => this._RedisTypedClient.SequenceKey; set => this._RedisTypedClient.SequenceKey = value; }
        /// <summary>
        /// Each access calls GetAll on the typed client's id set. Read it once and keep the result
        /// rather than touching the property in a loop.
        /// </summary>
        public override HashSet<String> TypeIdsSet => this._RedisTypedClient.TypeIdsSet.GetAll();

        /// <summary>
        /// The collection members in this region use the typed client's Lists, Sets and SortedSets
        /// views, which serialize T themselves. The AddItemTo... and GetAllItemsFrom... methods
        /// further down go through the wrapper with string values instead.
        /// </summary>
        public override List<T> GetList(string listId)
        {
            return this._RedisTypedClient.Lists[listId].GetAll();
        }

        public override void SetListItem(string listId, T listItem)
        {
            this._RedisTypedClient.Lists[listId].Add(listItem);
        }

        public override HashSet<T> GetHashSet(string hashId)
        {
            return this._RedisTypedClient.Sets[hashId].GetAll();
        }

        /// <summary>
        /// listId here names a Redis set key, the same as hashId in GetHashSet.
        /// </summary>
        public override void SetHashSetItem(string listId, T setItem)
        {
            this._RedisTypedClient.Sets[listId].Add(setItem);
        }

        public override List<T> GetSortedSet(string listId)
        {
            return this._RedisTypedClient.SortedSets[listId].GetAll();
        }

        public override void SetSortedSetItem(string listId, T setItem)
        {
            this._RedisTypedClient.SortedSets[listId].Add(setItem);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The lock is held until the returned IDisposable is disposed, so wrap the call in a using
        /// block. The overload below bounds how long acquisition may wait.
        /// </summary>
        public override IDisposable AcquireLock()
        {
            return this._RedisTypedClient.AcquireLock();
        }

        public override IDisposable AcquireLock(TimeSpan timeOut)
        {
            return this._RedisTypedClient.AcquireLock(timeOut);
        }

        /// <summary>
        /// Like the other wrapper-bound writes, this stores value as text. The wrapper never sees
        /// T, so all typing stays in this class.
        /// </summary>
        public override void AddItemToList(string listId, T value)
        {
            this._RedisClient.AddItemToList(listId, value.SerializeToString());
        }

        public override void AddItemToSet(string setId, T value)
        {
            this._RedisClient.AddItemToSet(setId, value.SerializeToString());
        }

        public override void AddItemToSortedSet(string setId, T value)
        {
            this._RedisClient.AddItemToSortedSet(setId, value.SerializeToString());
        }

        public override void AddItemToSortedSet(string setId, T value, double score)
        {
            this._RedisClient.AddItemToSortedSet(setId, value.SerializeToString(), score);
        }

        /// <summary>
        /// The typed client keeps this recents list itself. GetLatestFromRecentsList and
        /// GetEarliestFromRecentsList page over it with skip and take.
        /// </summary>
        public override void AddToRecentsList(T value)
        {
            this._RedisTypedClient.AddToRecentsList(value);
        }

        /// <summary>
        /// A null or empty reply yields default(T) and never reaches the serializer: null for a
        /// class T, 0 for T = int. With T = int, a stored 0 and an empty reply therefore both
        /// return 0, and callers cannot tell them apart.
        /// </summary>
        public override T BlockingDequeueItemFromList(string listId, TimeSpan? timeOut)
        {
            T result = default(T);
            var equeuedItem = this._RedisClient.BlockingDequeueItemFromList(listId, timeOut);
            if (!string.IsNullOrEmpty(equeuedItem))
                result = this.serializer.DeserializeFromString(equeuedItem);
            return result;
        }

        /// <summary>
        /// Uses the same empty-reply rule as BlockingDequeueItemFromList. The wrapper moves the
        /// item between the two lists, and only the returned text is deserialized here.
        /// </summary>
        public override T BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut)
        {
            T result = default(T);
            var equeuedItem = this._RedisClient.BlockingPopAndPushItemBetweenLists(fromListId, toListId, timeOut);
            if (!string.IsNullOrEmpty(equeuedItem))
                result = this.serializer.DeserializeFromString(equeuedItem);
            return result;
        }

        /// <summary>
        /// Uses the same null-or-empty guard as the other blocking reads.
        /// </summary>
        public override T BlockingPopItemFromList(string listId, TimeSpan? timeOut)
        {
            T result = default(T);
            var equeuedItem = this._RedisClient.BlockingPopItemFromList(listId, timeOut);
            if (!string.IsNullOrEmpty(equeuedItem))
                result = this.serializer.DeserializeFromString(equeuedItem);
            return result;
        }

        public override T BlockingRemoveStartFromList(string listId, TimeSpan? timeOut)
        {
            T result = default(T);
            var equeuedItem = this._RedisClient.BlockingRemoveStartFromList(listId, timeOut);
            if (!string.IsNullOrEmpty(equeuedItem))
                result = this.serializer.DeserializeFromString(equeuedItem);
            return result;
        }

        public override bool ContainsKey(string key)
        {
            return this._RedisTypedClient.ContainsKey(key);
        }

        public override long DecrementValue(string key)
        {
            return this._RedisTypedClient.DecrementValue(key);
        }

        public override long DecrementValueBy(string key, int count)
        {
            return this._RedisTypedClient.DecrementValueBy(key, count);
        }

        /// <summary>
        /// Children are filed under parentId by the typed client. These deletes, the related-entity
        /// reads and StoreRelatedEntities meet only when they use the same TChild and parentId.
        /// </summary>
        public override void DeleteRelatedEntities<TChild>(object parentId)
        {
            this._RedisTypedClient.DeleteRelatedEntities<TChild>(parentId);
        }

        public override void DeleteRelatedEntity<TChild>(object parentId, object childId)
        {
            this._RedisTypedClient.DeleteRelatedEntity<TChild>(parentId, childId);
        }

        /// <summary>
        /// Unlike the other non-blocking reads in this class, this one also screens out a null or
        /// empty reply and returns default(T).
        /// </summary>
        public override T DequeueItemFromList(string listId)
        {
            T result = default(T);
            var equeuedItem = this._RedisClient.DequeueItemFromList(listId);
            if (!string.IsNullOrEmpty(equeuedItem))
                result = this.serializer.DeserializeFromString(equeuedItem);
            return result;
        }

        /// <summary>
        /// LPUSH inserts at the head of the list. A later RemoveStartFromList, which pops the head
        /// with LPOP, therefore returns the item enqueued most recently. The stored element is the
        /// serializer's JSON text for item, encoded as UTF-8.
        /// </summary>
        public override void EnqueueItemOnList(string listId, T item)
        {
            this._RedisClient._InternalRedisClient.LPush(listId, this.SerializeValue(item));
        }

        /// <summary>
        /// ExpireAt and ExpireIn take an entity id and let the typed client find the key for it.
        /// ExpireEntryAt and ExpireEntryIn take the Redis key directly.
        /// </summary>
        public override bool ExpireAt(object id, DateTime dateTime)
        {
            return this._RedisTypedClient.ExpireAt(id, dateTime);
        }

        public override bool ExpireEntryAt(string key, DateTime dateTime)
        {
            return this._RedisTypedClient.ExpireEntryAt(key, dateTime);
        }

        public override bool ExpireEntryIn(string key, TimeSpan expiresAt)
        {
             return this._RedisTypedClient.ExpireEntryIn(key, expiresAt);
        }

        public override bool ExpireIn(object id, TimeSpan expiresAt)
        {
            return this._RedisTypedClient.ExpireIn(id, expiresAt);
        }
        
        /// <summary>
        /// FlushAll clears every database on the server and FlushDb clears the selected one.
        /// Neither is limited to keys that hold T.
        /// </summary>
        public override void FlushAll()
        {
            this._RedisTypedClient.FlushAll();
        }

        public override void FlushDb()
        {
            this._RedisTypedClient.FlushDb();
        }

        /// <summary>
        /// The wrapper returns string keys and values, and ConvertEachTo&lt;TKey, T&gt; parses both
        /// with JsonSerializer. For example, with TKey = int a field named "42" becomes the key 42.
        /// </summary>
        public override Dictionary<TKey, T> GetAllEntriesFromHash<TKey>(string hashId)
        {
            var values = this._RedisClient.GetAllEntriesFromHash(hashId);
            return ConvertEachTo<TKey, T>(values);
        }

        /// <summary>
        /// The result keeps the wrapper's order. Every element is parsed, and none is filtered out.
        /// </summary>
        public override List<T> GetAllItemsFromList(string listId)
        {
            var values = this._RedisClient.GetAllItemsFromList(listId);
            return ConvertEachTo<T>(values);
        }

        public override HashSet<T> GetAllItemsFromSet(string setId)
        {
            var values = this._RedisClient.GetAllItemsFromSet(setId);
            return ConvertEachTo<T>(values);
        }

        public override List<T> GetAllItemsFromSortedSet(string sortedSetId)
        {
            var values = this._RedisClient.GetAllItemsFromSortedSet(sortedSetId);
            return ConvertEachTo<T>(values);
        }

        public override List<T> GetAllItemsFromSortedSetDesc(string sortedSetId)
        {
            var values = this._RedisClient.GetAllItemsFromSortedSetDesc(sortedSetId);
            return ConvertEachTo<T>(values);
        }

        public override List<String> GetAllKeys()
        {
            return this._RedisTypedClient.GetAllKeys();
        }

        /// <summary>
        /// The score-map overload of ConvertEachTo uses Dictionary.Add. If two members' text
        /// deserializes to equal T values, it throws ArgumentException instead of letting one
        /// overwrite the other.
        /// </summary>
        public override IDictionary<T, double> GetAllWithScoresFromSortedSet(string sortedSetId)
        {
            var values = this._RedisClient.GetAllWithScoresFromSortedSet(sortedSetId);
            return ConvertEachTo<T>(values);
        }

        public override T GetAndSetValue(string key, T value)
        {
            return this._RedisTypedClient.GetAndSetValue(key, value);
        }

        public override HashSet<T> GetDifferencesFromSet(string fromSetId, params string[] withSetIds)
        {
            var values = this._RedisClient.GetDifferencesFromSet(fromSetId, withSetIds);
            return ConvertEachTo<T>(values);
        }

        public override List<T> GetEarliestFromRecentsList(int skip, int take)
        {
            return this._RedisTypedClient.GetEarliestFromRecentsList(skip, take);
        }

        /// <summary>
        /// The base class's static ConvertRedisKeyType maps the ServiceStack key type to the common
        /// enum.
        /// </summary>
        public override CommonRedisKeyType GetEntryType(string key)
        {
            return CommonTypedRedisClient<T>.ConvertRedisKeyType(this._RedisTypedClient.GetEntryType(key));
        }

        public override T GetFromHash(object id)
        {
            return this._RedisTypedClient.GetFromHash(id);
        }

        public override long GetHashCount<TKey>(string hashId)
        {
            return this._RedisClient.GetHashCount(hashId);
        }

        /// <summary>
        /// Starting from an empty list means a null reply from the wrapper gives an empty result.
        /// Otherwise TypedExtensions.ConvertEachTo parses each field name into TKey.
        /// </summary>
        public override List<TKey> GetHashKeys<TKey>(string hashId)
        {
            List<TKey> result = new List<TKey>();
            var items = this._RedisClient.GetHashKeys(hashId);
            if (items != null)
                result = TypedExtensions.ConvertEachTo<TKey>(items);
            return result;
        }

        /// <summary>
        /// Uses the same null guard as GetHashKeys. Values are parsed into T with this class's own
        /// list overload of ConvertEachTo.
        /// </summary>
        public override List<T> GetHashValues<TKey>(string hashId)
        {
            List<T> result = new List<T>();
            var items = this._RedisClient.GetHashValues(hashId);
            if (items != null)
                result = ServiceStackTypedRedisClient<T>.ConvertEachTo<T>(items);
            return result;
        }

        public override HashSet<T> GetIntersectFromSets(params string[] setIds)
        {
            var values = this._RedisClient.GetIntersectFromSets(setIds);
            return ConvertEachTo<T>(values);
        }

        /// <summary>
        /// The element text goes to the serializer without the null-or-empty check the blocking
        /// reads make. Whatever the wrapper returns for an index outside the list reaches
        /// DeserializeFromString as is.
        /// </summary>
        public override T GetItemFromList(string listId, int listIndex)
        {
            return this.serializer.DeserializeFromString(this._RedisClient.GetItemFromList(listId, listIndex));
        }

        /// <summary>
        /// The member is found by its serialized text, so value must serialize to exactly the text
        /// that was stored.
        /// </summary>
        public override long GetItemIndexInSortedSet(string setId, T value)
        {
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
            return this._RedisTypedClient.GetLatestFromRecentsList(skip, take);
        }

        public override long GetListCount(string listId)
        {
            return this._RedisClient.GetListCount(listId);
        }

        /// <summary>
        /// Both overloads advance the counter the typed client keeps for SequenceKey, and
        /// SetSequence resets it. The returned number is the counter's new value.
        /// </summary>
        public override long GetNextSequence()
        {
            return this._RedisTypedClient.GetNextSequence();
        }

        public override long GetNextSequence(int incrBy)
        {
            return this._RedisTypedClient.GetNextSequence(incrBy);
        }

        /// <summary>
        /// As with GetItemFromList, the reply goes to the serializer unchecked.
        /// </summary>
        public override T GetRandomItemFromSet(string setId)
        {
            return this.serializer.DeserializeFromString(this._RedisClient.GetRandomItemFromSet(setId));
        }

        public override string GetRandomKey()
        {
            return this._RedisTypedClient.GetRandomKey();
        }

        public override List<T> GetRangeFromList(string listId, int startingFrom, int endingAt)
        {
            var items = this._RedisClient.GetRangeFromList(listId, startingFrom, endingAt);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSet(string setId, int fromRank, int toRank)
        {
            var items = this._RedisClient.GetRangeFromSortedSet(setId, fromRank, toRank);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore);
            return ConvertEachTo<T>(items);
        }

        /// <summary>
        /// Each string score stands for its lexical score: the first four characters packed into
        /// one number, the score an item added without one gets.
        /// </summary>
        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore);
            return ConvertEachTo<T>(items);
        }

        /// <summary>
        /// Each string score stands for its lexical score, as in the highest-score overload.
        /// </summary>
        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var items = this._RedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take);
            return ConvertEachTo<T>(items);
        }

        public override List<T> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            var items = this._RedisClient.GetRangeFromSortedSetDesc(setId, fromRank, toRank);
            return ConvertEachTo<T>(items);
        }

        /// <summary>
        /// Every WithScores read below builds its result through the score-map ConvertEachTo, so
        /// the duplicate-key rule described at GetAllWithScoresFromSortedSet applies to each of
        /// them.
        /// </summary>
        public override IDictionary<T, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSet(setId, fromRank, toRank);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take);
            return ConvertEachTo<T>(values);
        }

        public override IDictionary<T, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            var values = this._RedisClient.GetRangeWithScoresFromSortedSetDesc(setId, fromRank, toRank);
            return ConvertEachTo<T>(values);
        }

        public override List<TChild> GetRelatedEntities<TChild>(object parentId)
        {
            return this._RedisTypedClient.GetRelatedEntities<TChild>(parentId);
        }

        public override long GetRelatedEntitiesCount<TChild>(object parentId)
        {
            return this._RedisTypedClient.GetRelatedEntitiesCount<TChild>(parentId);
        }

        public override long GetSetCount(string setId)
        {
            return this._RedisClient.GetSetCount(setId);
        }

        public override List<T> GetSortedEntryValues(string setId, int startingFrom, int endingAt)
        {
            var items = this._RedisClient.GetSortedEntryValues(setId, startingFrom, endingAt);
            return ConvertEachTo<T>(items);

        }

        public override long GetSortedSetCount(string setId)
        {
            return this._RedisClient.GetSortedSetCount(setId);
        }

        public override TimeSpan GetTimeToLive(string key)
        {
            return this._RedisTypedClient.GetTimeToLive(key);
        }

        public override HashSet<T> GetUnionFromSets(params string[] setIds)
        {
            var values = this._RedisClient.GetUnionFromSets(setIds);
            return ConvertEachTo<T>(values);
        }

        public override T GetValue(string key)
        {
            return this._RedisTypedClient.GetValue(key);
        }

        /// <summary>
        /// The field name is serialized from key before the lookup, so key must render to the same
        /// text SetEntryInHash used when it wrote the entry. The reply then goes to the serializer
        /// unchecked.
        /// </summary>
        public override T GetValueFromHash<TKey>(string hashId, TKey key)
        {
            var value = this._RedisClient.GetValueFromHash(hashId, key.SerializeToString());
            return this.serializer.DeserializeFromString(value);
        }

        public override List<T> GetValues(List<string> keys)
        {
            return this._RedisTypedClient.GetValues(keys);
        }

        /// <summary>
        /// The field name is serialized the same way as in GetValueFromHash and SetEntryInHash, so
        /// all three address the same field for equal keys.
        /// </summary>
        public override bool HashContainsEntry<TKey>(string hashId, TKey key)
        {
             return this._RedisClient.HashContainsEntry(hashId, key.SerializeToString());
        }

        /// <summary>
        /// The member is located by its serialized text, and the returned double is the score after
        /// the increment.
        /// </summary>
        public override double IncrementItemInSortedSet(string setId, T value, double incrementBy)
        {
            return this._RedisClient.IncrementItemInSortedSet(setId, value.SerializeToString(), incrementBy);
        }

        public override long IncrementValue(string key)
        {
            return this._RedisTypedClient.IncrementValue(key);
        }

        public override long IncrementValueBy(string key, int count)
        {
            return this._RedisTypedClient.IncrementValueBy(key, count);
        }

        /// <summary>
        /// Passing false as the LINSERT before-flag puts value after the first element equal to
        /// pivot. Both values are encoded by SerializeValue, so pivot matches only if its bytes
        /// equal the stored element's bytes.
        /// </summary>
        public override void InsertAfterItemInList(string listId, T pivot, T value)
        {
            this._RedisClient._InternalRedisClient.LInsert(listId, false, this.SerializeValue(pivot), this.SerializeValue(value));
        }

        /// <summary>
        /// Works like InsertAfterItemInList, but the flag is true, so value goes before pivot.
        /// </summary>
        public override void InsertBeforeItemInList(string listId, T pivot, T value)
        {
            this._RedisClient._InternalRedisClient.LInsert(listId, true, this.SerializeValue(pivot), this.SerializeValue(value));
        }

        public override void MoveBetweenSets(string fromSetId, string toSetId, T item)
        {
            this._RedisClient.MoveBetweenSets(fromSetId, toSetId, item.SerializeToString());
        }

        public override T PopAndPushItemBetweenLists(string fromListId, string toListId)
        {
            var value = this._RedisClient.PopAndPushItemBetweenLists(fromListId, toListId);
            return this.serializer.DeserializeFromString(value);
        }

        /// <summary>
        /// These pop methods pass the wrapper's reply straight to the serializer. An empty list or
        /// set is not turned into default(T) here, as it is in the blocking reads.
        /// </summary>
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
            this._RedisClient.PrependItemToList(fromListId, value.SerializeToString());
        }

        public override void PushItemToList(string fromListId, T item)
        {
            this._RedisClient.PushItemToList(fromListId, item.SerializeToString());
        }

        public override void RemoveAllFromList(string fromListId)
        {
            this._RedisClient.RemoveAllFromList(fromListId);
        }
        
        public override T RemoveEndFromList(string fromListId)
        {
            var value = this._RedisClient.RemoveEndFromList(fromListId);
            return this.serializer.DeserializeFromString(value);
        }

        public override bool RemoveEntry(params string[] args)
        {
            return this._RedisTypedClient.RemoveEntry(args);
        }

        public override bool RemoveEntry(string key)
        {
            return this._RedisTypedClient.RemoveEntry(key);
        }

        public override bool RemoveEntryFromHash<TKey>(string hashId, TKey key)
        {
            return this._RedisClient.RemoveEntryFromHash(hashId, key.SerializeToString());
        }

        /// <summary>
        /// Passes FirstElement, which is 0, as the LREM count, so every element equal to the
        /// serialized value is removed and the number removed is returned. For example, the list
        /// [a, b, a] with value a gives 2 and leaves [b].
        /// </summary>
        public override long RemoveItemFromList(string fromListId, T value)
        {
            return this._RedisClient._InternalRedisClient.LRem(fromListId, FirstElement, this.SerializeValue(value));
        }

        /// <summary>
        /// LREM count rules: a positive count removes up to that many matches from the head, a
        /// negative count from the tail, and zero removes all. For example, [a, b, a] with -1
        /// removes only the last a and returns 1.
        /// </summary>
        public override long RemoveItemFromList(string fromListId, T value, int noOfMatches)
        {
            return this._RedisClient._InternalRedisClient.LRem(fromListId, noOfMatches, this.SerializeValue(value));
        }

        /// <summary>
        /// SREM matches by exact serialized bytes. The count of removed members that Redis returns
        /// is not passed on.
        /// </summary>
        public override void RemoveItemFromSet(string fromSetId, T item)
        {
            this._RedisClient._InternalRedisClient.SRem(fromSetId, this.SerializeValue(item));
        }

        public override bool RemoveItemFromSortedSet(string fromSetId, T value)
        {
            return this._RedisClient.RemoveItemFromSortedSet(fromSetId, value.SerializeToString());
        }

        public override long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank)
        {
            return this._RedisClient.RemoveRangeFromSortedSet(setId, minRank, maxRank);
        }

        public override long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore)
        {
            return this._RedisClient.RemoveRangeFromSortedSetByScore(setId, fromScore, toScore);
        }

        /// <summary>
        /// LPOP takes the head element. On an empty list the raw reply is null, and
        /// DeserializeValue passes that on as a null string.
        /// </summary>
        public override T RemoveStartFromList(string fromListId)
        {
            return this.DeserializeValue(this._RedisClient._InternalRedisClient.LPop(fromListId));
        }

        /// <summary>
        /// Saves synchronously.
        /// </summary>
        public override void Save()
        {
            this._RedisTypedClient.Save();
        }

        public override void SaveAsync()
        {
            this._RedisTypedClient.SaveAsync();
        }

        public override T[] SearchKeys(string pattern)
        {
            return this._RedisTypedClient.SearchKeys(pattern);
        }

        /// <summary>
        /// SISMEMBER answers 1 or 0, so comparing with 1 gives the bool. Membership is decided by
        /// exact serialized bytes.
        /// </summary>
        public override bool SetContainsItem(string setId, T item)
        {
            return this._RedisClient._InternalRedisClient.SIsMember(setId, this.SerializeValue(item)) == 1;
        }

        public override void SetEntry(string key, T value)
        {
            this._RedisTypedClient.SetEntry(key, value);
        }

        public override void SetEntry(string key, T value, TimeSpan expireIn)
        {
            this._RedisTypedClient.SetEntry(key, value, expireIn);
        }

        /// <summary>
        /// Returns true only when the key was absent and the value was stored.
        /// </summary>
        public override bool SetEntryIfNotExists(string key, T value)
        {
            return this._RedisTypedClient.SetEntryIfNotExists(key, value);
        }

        /// <summary>
        /// Both the field name and the value are sent as serialized text, so later hash reads must
        /// serialize key the same way.
        /// </summary>
        public override bool SetEntryInHash<TKey>(string hashId, TKey key, T value)
        {
             return this._RedisClient.SetEntryInHash(hashId, key.SerializeToString(), value.SerializeToString());
        }

        public override bool SetEntryInHashIfNotExists<TKey>(string hashId, TKey key, T value)
        {
             return this._RedisClient.SetEntryInHashIfNotExists(hashId, key.SerializeToString(), value.SerializeToString());
        }

        /// <summary>
        /// LSET replaces the element at listIndex, and negative indexes count from the tail (-1 is
        /// the last). Redis answers an index outside the list with an error rather than growing the
        /// list.
        /// </summary>
        public override void SetItemInList(string listId, int listIndex, T value)
        {
            this._RedisClient._InternalRedisClient.LSet(listId, listIndex, this.SerializeValue(value));
        }

        /// <summary>
        /// Materializes the pairs with ToList, then turns each key and value into text so the
        /// wrapper can write them all in one call. An empty sequence passes an empty list on.
        /// </summary>
        public override void SetRangeInHash<TKey>(string hashId, IEnumerable<KeyValuePair<TKey, T>> keyValuePairs)
        {
             List<KeyValuePair<string, string>> results = keyValuePairs.ToList().ConvertAll<KeyValuePair<string, string>>(x => new KeyValuePair<string, string>(x.Key.SerializeToString(), x.Value.SerializeToString()) );
             this._RedisClient.SetRangeInHash(hashId, results);
        }

        public override void SetSequence(int value)
        {
            this._RedisTypedClient.SetSequence(value);
        }

        public override bool SortedSetContainsItem(string setId, T value)
        {
            return this._RedisClient.SortedSetContainsItem(setId, value.SerializeToString());
        }

        /// <summary>
        /// startingFrom and endingAt become SortOptions Skip and Take, which map to the SORT LIMIT
        /// offset and count. For example, startingFrom 10 with endingAt 5 asks for five elements
        /// starting at the eleventh.
        /// </summary>
        public override List<T> SortList(string fromListId, int startingFrom, int endingAt)
        {
            var sortOptions = new SortOptions
                          {
                              Skip = startingFrom,
                              Take = endingAt
                          };
            // SORT returns each element as raw bytes, and CreateList decodes them one by one.
            var multiDataList = this._RedisClient._InternalRedisClient.Sort(fromListId, sortOptions);
            return this.CreateList(multiDataList);
        }

        public override void StoreAsHash(T entity)
        {
            this._RedisTypedClient.StoreAsHash(entity);
        }

        /// <summary>
        /// SDIFFSTORE writes the members of fromSetId that are in none of withSetIds into
        /// intoSetId, replacing whatever intoSetId held. The resulting count is not returned.
        /// </summary>
        public override void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds)
        {
            this._RedisClient._InternalRedisClient.SDiffStore(intoSetId, fromSetId, withSetIds);
        }

        public override void StoreIntersectFromSets(string intoSetId, params string[] setIds)
        {
            // SINTERSTORE and SUNIONSTORE below also overwrite intoSetId with the result, and
            // their counts are not passed on.
            this._RedisClient._InternalRedisClient.SInterStore(intoSetId, setIds);
        }

        /// <summary>
        /// Returns the number of members in the sorted set written to intoSetId.
        /// </summary>
        public override long StoreIntersectFromSortedSets(string intoSetId, params string[] setItemIds)
        {
            return this._RedisClient._InternalRedisClient.StoreIntersectFromSortedSets(intoSetId, setItemIds);
        }

        public override void StoreRelatedEntities<TChild>(object parentId, params TChild[] children)
        {
            this._RedisTypedClient.StoreRelatedEntities<TChild>(parentId, children);
        }

        public override void StoreRelatedEntities<TChild>(object parentId, List<TChild> children)
        {
            this._RedisTypedClient.StoreRelatedEntities<TChild>(parentId, children);
        }

        public override void StoreUnionFromSets(string intoSetId, params string[] setIds)
        {
             this._RedisClient._InternalRedisClient.SUnionStore(intoSetId, setIds);
        }

        public override long StoreUnionFromSortedSets(string intoSetId, params string[] setIds)
        {
            return this._RedisClient._InternalRedisClient.StoreUnionFromSortedSets(intoSetId, setIds);
        }

        /// <summary>
        /// LTRIM keeps the inclusive index range and deletes the rest, and negative indexes count
        /// from the tail. For example, keepStartingFrom 0 with keepEndingAt 9 leaves the first ten
        /// elements.
        /// </summary>
        public override void TrimList(string fromListId, int keepStartingFrom, int keepEndingAt)
        {
            this._RedisClient._InternalRedisClient.LTrim(fromListId, keepStartingFrom, keepEndingAt);
        }

        /// <summary>
        /// Parses every key and value with JsonSerializer. Assignment through the indexer means
        /// that if two keys deserialize to the same TKey, only the later value is kept. A null map
        /// throws on enumeration.
        /// </summary>
        public static Dictionary<TKey, TValue> ConvertEachTo<TKey, TValue>(IDictionary<String, String> map)
        {
            var newMap = new Dictionary<TKey, TValue>();
            foreach (var item in map)
            {
                newMap[JsonSerializer.DeserializeFromString<TKey>(item.Key)] = JsonSerializer.DeserializeFromString<TValue>(item.Value);
            }
            return newMap;
        }

        /// <summary>
        /// Keeps the input order one-to-one. There is no null check, so a null list throws
        /// NullReferenceException at the foreach.
        /// </summary>
        public static List<TValue> ConvertEachTo<TValue>(List<String> items)
        {
            var results = new List<TValue>();
            foreach (var item in items)
            {
                results.Add(JsonSerializer.DeserializeFromString<TValue>(item));
            }
            return results;
        }

        /// <summary>
        /// Unlike the map overload above, this uses Add, so members that deserialize to equal T
        /// values throw instead of overwriting each other.
        /// </summary>
        public static IDictionary<TValue, double> ConvertEachTo<TValue>(IDictionary<String, double> dicItems)
        {
            var results = new Dictionary<TValue, double>();
            foreach (var item in dicItems)
            {
                results.Add(JsonSerializer.DeserializeFromString<TValue>(item.Key), item.Value);
            }
            return results;
        }

        /// <summary>
        /// Members that deserialize to equal T values collapse into one, so the result can be
        /// smaller than the input set.
        /// </summary>
        public static HashSet<TValue> ConvertEachTo<TValue>(HashSet<String> items)
        {
            var results = new HashSet<TValue>();
            foreach (var item in items)
            {
                results.Add(JsonSerializer.DeserializeFromString<TValue>(item));
            }
            return results;
        }

        /// <summary>
        /// A null array is passed on as a null string rather than decoded, which leaves the
        /// serializer to decide the result for a missing reply.
        /// </summary>
        public T DeserializeValue(byte[] value)
        {
            string text = (value != null) ? Encoding.UTF8.GetString(value) : null;
            return this.serializer.DeserializeFromString(text);
        }

        /// <summary>
        /// The inverse of DeserializeValue: JSON text from the serializer, then UTF-8 bytes. This
        /// is the form every native call in this class sends and compares against.
        /// </summary>
        public byte[] SerializeValue(T value)
        {
            string textualValue = this.serializer.SerializeToString(value);
            return Encoding.UTF8.GetBytes(textualValue);
        }

        #region Dispose()

        /// <summary>
        /// Disposes the typed client first, then the wrapper, and clears both fields so a second
        /// call skips them. Both are released whether disposing is true or false. Afterwards, any
        /// member that reads these fields throws NullReferenceException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._RedisTypedClient != null)
                this._RedisTypedClient.Dispose();
            if (this._RedisClient != null)
                this._RedisClient.Dispose();
            this._RedisTypedClient = null;
            this._RedisClient = null;
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        /// <summary>
        /// A null reply becomes an empty list rather than null, so SortList always hands callers a
        /// list.
        /// </summary>
        private List<T> CreateList(byte[][] multiDataList)
        {
            if (multiDataList == null)
                return new List<T>();

            List<T> results = new List<T>();
            foreach (var multiData in multiDataList)
            {
                results.Add(this.DeserializeValue(multiData));

            }
            return results;
        }
    }
}
