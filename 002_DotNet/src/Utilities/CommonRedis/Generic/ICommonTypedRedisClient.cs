/*
 * Contract for a Redis client bound to one value type T. It covers single-key values, lists, sets,
 * sorted sets, hashes, related entities, counters, expiry, locking and persistence. It extends
 * IDisposable, so whoever holds an instance should dispose it when finished.
 * CommonTypedRedisClient<T> implements it with every member abstract.
 */
using System;
using System.Collections.Generic;

namespace DotNet.Utilities.CommonRedis.Generic
{
    /// <summary>
    /// 强类型的Redis客户端：值以 T 的JSON存取
    /// </summary>
    public interface ICommonTypedRedisClient<T> : IDisposable
    {
        T this[string key] { get; set; }
        long Db { get; set; }
        ICommonRedisClient RedisClient { get; }
        String SequenceKey { get; set; }
        HashSet<String> TypeIdsSet { get; }
        List<T> GetList(string listId);
        void SetListItem(string listId, T listItem);
        HashSet<T> GetHashSet(string hashId);
        void SetHashSetItem(string listId, T setItem);
        List<T> GetSortedSet(string listId);
        void SetSortedSetItem(string listId, T setItem);
        /// <summary>
        /// A lock comes back as an IDisposable, and the contract has no separate release method, so
        /// disposing that object is the only way to let the lock go. What the second overload does
        /// with timeOut is left to the implementer.
        /// </summary>
        IDisposable AcquireLock();
        IDisposable AcquireLock(TimeSpan timeOut);
        void AddItemToList(string listId, T value);
        void AddItemToSet(string setId, T value);
        void AddItemToSortedSet(string setId, T value);
        void AddItemToSortedSet(string setId, T value, double score);
        void AddToRecentsList(T value);
        T BlockingDequeueItemFromList(string listId, TimeSpan? timeOut);
        T BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut);
        T BlockingPopItemFromList(string listId, TimeSpan? timeOut);
        T BlockingRemoveStartFromList(string listId, TimeSpan? timeOut);
        bool ContainsKey(string key);
        /// <summary>
        /// Counter results are long, but DecrementValueBy and IncrementValueBy accept only an int
        /// step.
        /// </summary>
        long DecrementValue(string key);
        long DecrementValueBy(string key, int count);
        /// <summary>
        /// Related-entity members work on a second type, TChild, tied to a parent id passed as
        /// object, so any key type can identify the parent.
        /// </summary>
        void DeleteRelatedEntities<TChild>(object parentId);
        void DeleteRelatedEntity<TChild>(object parentId, object childId);
        /// <summary>
        /// Methods that return a single T from a list or set, such as the Dequeue, Pop and Remove
        /// families, have no separate found flag. An empty source can therefore only show up
        /// through the returned T or an exception.
        /// </summary>
        T DequeueItemFromList(string listId);
        void EnqueueItemOnList(string listId, T item);
        bool ExpireAt(object id, DateTime dateTime);
        bool ExpireEntryAt(string key, DateTime dateTime);
        bool ExpireEntryIn(string key, TimeSpan expiresAt);
        bool ExpireIn(object id, TimeSpan expiresAt);
        /// <summary>
        /// In Redis, FLUSHALL empties every database on the server, whereas FLUSHDB empties only
        /// the database in use.
        /// </summary>
        void FlushAll();
        void FlushDb();
        /// <summary>
        /// Hash members are generic in TKey, so field keys can have a different type from the T
        /// values stored under them.
        /// </summary>
        Dictionary<TKey, T> GetAllEntriesFromHash<TKey>(string hashId);
        List<T> GetAllItemsFromList(string listId);
        HashSet<T> GetAllItemsFromSet(string setId);
        List<T> GetAllItemsFromSortedSet(string sortedSetId);
        List<T> GetAllItemsFromSortedSetDesc(string sortedSetId);
        List<String> GetAllKeys();
        IDictionary<T, double> GetAllWithScoresFromSortedSet(string sortedSetId);
        /// <summary>
        /// Follows the Redis GETSET pattern: one call stores value and returns what the key held
        /// before.
        /// </summary>
        T GetAndSetValue(string key, T value);
        HashSet<T> GetDifferencesFromSet(string fromSetId, params string[] withSetIds);
        List<T> GetEarliestFromRecentsList(int skip, int take);
        CommonRedisKeyType GetEntryType(string key);
        T GetFromHash(object id);
        long GetHashCount<TKey>(string hashId);
        List<TKey> GetHashKeys<TKey>(string hashId);
        List<T> GetHashValues<TKey>(string hashId);
        HashSet<T> GetIntersectFromSets(params string[] setIds);
        T GetItemFromList(string listId, int listIndex);
        long GetItemIndexInSortedSet(string setId, T value);
        long GetItemIndexInSortedSetDesc(string setId, T value);
        double? GetItemScoreInSortedSet(string setId, T value);
        List<T> GetLatestFromRecentsList(int skip, int take);
        long GetListCount(string listId);
        long GetNextSequence();
        long GetNextSequence(int incrBy);
        T GetRandomItemFromSet(string setId);
        string GetRandomKey();
        /// <summary>
        /// List ranges follow Redis LRANGE rules: both ends are inclusive and negative indexes
        /// count from the tail, so 0 to -1 returns the whole list.
        /// </summary>
        List<T> GetRangeFromList(string listId, int startingFrom, int endingAt);
        List<T> GetRangeFromSortedSet(string setId, int fromRank, int toRank);
        List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        List<T> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank);
        IDictionary<T, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        IDictionary<T, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank);
        List<TChild> GetRelatedEntities<TChild>(object parentId);
        long GetRelatedEntitiesCount<TChild>(object parentId);
        long GetSetCount(string setId);
        List<T> GetSortedEntryValues(string setId, int startingFrom, int endingAt);
        long GetSortedSetCount(string setId);
        TimeSpan GetTimeToLive(string key);
        HashSet<T> GetUnionFromSets(params string[] setIds);
        T GetValue(string key);
        T GetValueFromHash<TKey>(string hashId, TKey key);
        List<T> GetValues(List<string> keys);
        bool HashContainsEntry<TKey>(string hashId, TKey key);
        double IncrementItemInSortedSet(string setId, T value, double incrementBy);
        long IncrementValue(string key);
        long IncrementValueBy(string key, int count);
        void InsertAfterItemInList(string listId, T pivot, T value);
        void InsertBeforeItemInList(string listId, T pivot, T value);
        void MoveBetweenSets(string fromSetId, string toSetId, T item);
        T PopAndPushItemBetweenLists(string fromListId, string toListId);
        T PopItemFromList(string fromListId);
        T PopItemFromSet(string fromSetId);
        T PopItemWithHighestScoreFromSortedSet(string fromSetId);
        T PopItemWithLowestScoreFromSortedSet(string fromSetId);
        void PrependItemToList(string fromListId, T value);
        void PushItemToList(string fromListId, T item);
        void RemoveAllFromList(string fromListId);
        T RemoveEndFromList(string fromListId);
        /// <summary>
        /// There is a params overload for several keys and a single-key overload. By C# overload
        /// resolution, a call with exactly one string binds to the single-key overload.
        /// </summary>
        bool RemoveEntry(params string[] args);
        bool RemoveEntry(string key);
        bool RemoveEntryFromHash<TKey>(string hashId, TKey key);
        long RemoveItemFromList(string fromListId, T value);
        long RemoveItemFromList(string fromListId, T value, int noOfMatches);
        void RemoveItemFromSet(string fromSetId, T item);
        bool RemoveItemFromSortedSet(string fromSetId, T value);
        long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank);
        long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore);
        T RemoveStartFromList(string fromListId);
        void Save();
        /// <summary>
        /// SaveAsync returns void rather than a Task, so a caller cannot await it or see its
        /// failure through a task.
        /// </summary>
        void SaveAsync();
        T[] SearchKeys(string pattern);
        bool SetContainsItem(string setId, T item);
        void SetEntry(string key, T value);
        void SetEntry(string key, T value, TimeSpan expireIn);
        /// <summary>
        /// SetEntryIfNotExists and the hash IfNotExists variant report in their bool whether the
        /// write happened, following the Redis SETNX and HSETNX pattern.
        /// </summary>
        bool SetEntryIfNotExists(string key, T value);
        bool SetEntryInHash<TKey>(string hashId, TKey key, T value);
        bool SetEntryInHashIfNotExists<TKey>(string hashId, TKey key, T value);
        /// <summary>
        /// Overwrites by index. Under Redis LSET, an index outside the list is an error, not an
        /// append.
        /// </summary>
        void SetItemInList(string listId, int listIndex, T value);
        void SetRangeInHash<TKey>(string hashId, IEnumerable<KeyValuePair<TKey, T>> keyValuePairs);
        void SetSequence(int value);
        bool SortedSetContainsItem(string setId, T value);
        List<T> SortList(string fromListId, int startingFrom, int endingAt);
        void StoreAsHash(T entity);
        void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds);
        void StoreIntersectFromSets(string intoSetId, params string[] setIds);
        long StoreIntersectFromSortedSets(string intoSetId, params string[] setItemIds);
        void StoreRelatedEntities<TChild>(object parentId, params TChild[] children);
        void StoreRelatedEntities<TChild>(object parentId, List<TChild> children);
        void StoreUnionFromSets(string intoSetId, params string[] setIds);
        long StoreUnionFromSortedSets(string intoSetId, params string[] setIds);
        void TrimList(string fromListId, int keepStartingFrom, int keepEndingAt);
    }
}
