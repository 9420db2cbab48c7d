/*
 * Abstract base that declares every ICommonTypedRedisClient<T> operation as abstract, so a
 * driver-specific subclass must supply all of them; the base holds no fields. Its only concrete
 * logic is ConvertRedisKeyType, which translates ServiceStack's RedisKeyType into the library's
 * CommonRedisKeyType, and the Dispose pair. In that pair, public Dispose calls the overridable
 * Dispose(true).
 */
using System;
using System.Collections.Generic;
using ServiceStack.Redis;

namespace DotNet.Utilities.CommonRedis.Generic
{
    /// <summary>
    /// 强类型Redis客户端的基类，各驱动的强类型客户端继承并实现其成员
    /// </summary>
    public abstract class CommonTypedRedisClient<T> : ICommonTypedRedisClient<T>
    {
        protected CommonTypedRedisClient(CommonRedisClient clientInstance, RedisClientDriverType clientType)
        {
        }

        /// <summary>
        /// The indexer reads and writes one key's value as T. Like every abstract member below, its
        /// behaviour lives wholly in the subclass, and this class fixes only the signature.
        /// </summary>
        public abstract T this[string key] { get; set; }
        /// <summary>
        /// Redis numbers its logical databases from 0, and Db carries that index as a long.
        /// </summary>
        public abstract long Db { get; set; }
        public abstract ICommonRedisClient RedisClient { get; }
        public abstract String SequenceKey { get; set; }
        public abstract HashSet<String> TypeIdsSet { get; }
        public abstract List<T> GetList(string listId);
        public abstract void SetListItem(string listId, T listItem);
        public abstract HashSet<T> GetHashSet(string hashId);
        public abstract void SetHashSetItem(string listId, T setItem);
        public abstract List<T> GetSortedSet(string listId);
        public abstract void SetSortedSetItem(string listId, T setItem);
        public abstract IDisposable AcquireLock();
        public abstract IDisposable AcquireLock(TimeSpan timeOut);
        public abstract void AddItemToList(string listId, T value);
        public abstract void AddItemToSet(string setId, T value);
        public abstract void AddItemToSortedSet(string setId, T value);
        public abstract void AddItemToSortedSet(string setId, T value, double score);
        public abstract void AddToRecentsList(T value);
        /// <summary>
        /// All four Blocking methods take a nullable timeout, so null is a legal argument; what
        /// null means is left to the subclass.
        /// </summary>
        public abstract T BlockingDequeueItemFromList(string listId, TimeSpan? timeOut);
        public abstract T BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut);
        public abstract T BlockingPopItemFromList(string listId, TimeSpan? timeOut);
        public abstract T BlockingRemoveStartFromList(string listId, TimeSpan? timeOut);
        public abstract bool ContainsKey(string key);
        public abstract long DecrementValue(string key);
        public abstract long DecrementValueBy(string key, int count);
        public abstract void DeleteRelatedEntities<TChild>(object parentId);
        public abstract void DeleteRelatedEntity<TChild>(object parentId, object childId);
        public abstract T DequeueItemFromList(string listId);
        public abstract void EnqueueItemOnList(string listId, T item);
        /// <summary>
        /// ExpireAt and ExpireIn address an entry by an object id, while ExpireEntryAt and
        /// ExpireEntryIn take the full string key. Within each pair, one takes an absolute DateTime
        /// and the other a relative TimeSpan.
        /// </summary>
        public abstract bool ExpireAt(object id, DateTime dateTime);
        public abstract bool ExpireEntryAt(string key, DateTime dateTime);
        public abstract bool ExpireEntryIn(string key, TimeSpan expiresAt);
        public abstract bool ExpireIn(object id, TimeSpan expiresAt);
        public abstract void FlushAll();
        public abstract void FlushDb();
        public abstract Dictionary<TKey, T> GetAllEntriesFromHash<TKey>(string hashId);
        public abstract List<T> GetAllItemsFromList(string listId);
        public abstract HashSet<T> GetAllItemsFromSet(string setId);
        public abstract List<T> GetAllItemsFromSortedSet(string sortedSetId);
        public abstract List<T> GetAllItemsFromSortedSetDesc(string sortedSetId);
        public abstract List<String> GetAllKeys();
        public abstract IDictionary<T, double> GetAllWithScoresFromSortedSet(string sortedSetId);
        public abstract T GetAndSetValue(string key, T value);
        public abstract HashSet<T> GetDifferencesFromSet(string fromSetId, params string[] withSetIds);
        public abstract List<T> GetEarliestFromRecentsList(int skip, int take);
        /// <summary>
        /// A subclass built on ServiceStack can turn the driver's RedisKeyType into this result
        /// with ConvertRedisKeyType below.
        /// </summary>
        public abstract CommonRedisKeyType GetEntryType(string key);
        public abstract T GetFromHash(object id);
        public abstract long GetHashCount<TKey>(string hashId);
        public abstract List<TKey> GetHashKeys<TKey>(string hashId);
        public abstract List<T> GetHashValues<TKey>(string hashId);
        public abstract HashSet<T> GetIntersectFromSets(params string[] setIds);
        public abstract T GetItemFromList(string listId, int listIndex);
        /// <summary>
        /// In Redis, a member's index in a sorted set is its zero-based rank by ascending score,
        /// and the Desc variant counts from the highest score instead.
        /// </summary>
        public abstract long GetItemIndexInSortedSet(string setId, T value);
        public abstract long GetItemIndexInSortedSetDesc(string setId, T value);
        /// <summary>
        /// The return type is nullable, which leaves room for a member that is not in the set,
        /// since Redis answers a score query for such a member with nil.
        /// </summary>
        public abstract double? GetItemScoreInSortedSet(string setId, T value);
        public abstract List<T> GetLatestFromRecentsList(int skip, int take);
        public abstract long GetListCount(string listId);
        public abstract long GetNextSequence();
        public abstract long GetNextSequence(int incrBy);
        public abstract T GetRandomItemFromSet(string setId);
        public abstract string GetRandomKey();
        public abstract List<T> GetRangeFromList(string listId, int startingFrom, int endingAt);
        /// <summary>
        /// Rank ranges follow Redis rules: they are zero-based, both ends are inclusive, and
        /// negative ranks count back from the end, so 0 to -1 covers the whole set.
        /// </summary>
        public abstract List<T> GetRangeFromSortedSet(string setId, int fromRank, int toRank);
        public abstract List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        /// <summary>
        /// The string overloads take score bounds as text. Redis accepts -inf, +inf and a leading (
        /// for an exclusive bound in that form, and the double overloads cannot express an
        /// exclusive bound.
        /// </summary>
        public abstract List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        /// <summary>
        /// skip and take are nullable, so a caller can leave paging out by passing null.
        /// </summary>
        public abstract List<T> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract List<T> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        public abstract List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        public abstract List<T> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract List<T> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract List<T> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank);
        /// <summary>
        /// The WithScores variants map each member to its score. Because the result is an
        /// IDictionary keyed by T, two members that T's equality treats as equal cannot both
        /// appear.
        /// </summary>
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take);
        public abstract IDictionary<T, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank);
        public abstract List<TChild> GetRelatedEntities<TChild>(object parentId);
        public abstract long GetRelatedEntitiesCount<TChild>(object parentId);
        public abstract long GetSetCount(string setId);
        public abstract List<T> GetSortedEntryValues(string setId, int startingFrom, int endingAt);
        public abstract long GetSortedSetCount(string setId);
        public abstract TimeSpan GetTimeToLive(string key);
        public abstract HashSet<T> GetUnionFromSets(params string[] setIds);
        public abstract T GetValue(string key);
        public abstract T GetValueFromHash<TKey>(string hashId, TKey key);
        public abstract List<T> GetValues(List<string> keys);
        public abstract bool HashContainsEntry<TKey>(string hashId, TKey key);
        /// <summary>
        /// Returns the member's new score. In Redis the increment may be negative, which lowers the
        /// score.
        /// </summary>
        public abstract double IncrementItemInSortedSet(string setId, T value, double incrementBy);
        public abstract long IncrementValue(string key);
        public abstract long IncrementValueBy(string key, int count);
        public abstract void InsertAfterItemInList(string listId, T pivot, T value);
        public abstract void InsertBeforeItemInList(string listId, T pivot, T value);
        public abstract void MoveBetweenSets(string fromSetId, string toSetId, T item);
        public abstract T PopAndPushItemBetweenLists(string fromListId, string toListId);
        public abstract T PopItemFromList(string fromListId);
        public abstract T PopItemFromSet(string fromSetId);
        public abstract T PopItemWithHighestScoreFromSortedSet(string fromSetId);
        public abstract T PopItemWithLowestScoreFromSortedSet(string fromSetId);
        public abstract void PrependItemToList(string fromListId, T value);
        public abstract void PushItemToList(string fromListId, T item);
        public abstract void RemoveAllFromList(string fromListId);
        public abstract T RemoveEndFromList(string fromListId);
        public abstract bool RemoveEntry(params string[] args);
        public abstract bool RemoveEntry(string key);
        public abstract bool RemoveEntryFromHash<TKey>(string hashId, TKey key);
        public abstract long RemoveItemFromList(string fromListId, T value);
        /// <summary>
        /// This follows Redis LREM: a positive noOfMatches removes that many matches from the head,
        /// a negative one removes them from the tail, and 0 removes every match.
        /// </summary>
        public abstract long RemoveItemFromList(string fromListId, T value, int noOfMatches);
        public abstract void RemoveItemFromSet(string fromSetId, T item);
        public abstract bool RemoveItemFromSortedSet(string fromSetId, T value);
        /// <summary>
        /// Both range-removal methods return a long, which is the count of members that Redis
        /// reports as removed.
        /// </summary>
        public abstract long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank);
        public abstract long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore);
        public abstract T RemoveStartFromList(string fromListId);
        public abstract void Save();
        public abstract void SaveAsync();
        public abstract T[] SearchKeys(string pattern);
        public abstract bool SetContainsItem(string setId, T item);
        public abstract void SetEntry(string key, T value);
        public abstract void SetEntry(string key, T value, TimeSpan expireIn);
        public abstract bool SetEntryIfNotExists(string key, T value);
        public abstract bool SetEntryInHash<TKey>(string hashId, TKey key, T value);
        public abstract bool SetEntryInHashIfNotExists<TKey>(string hashId, TKey key, T value);
        public abstract void SetItemInList(string listId, int listIndex, T value);
        public abstract void SetRangeInHash<TKey>(string hashId, IEnumerable<KeyValuePair<TKey, T>> keyValuePairs);
        public abstract void SetSequence(int value);
        public abstract bool SortedSetContainsItem(string setId, T value);
        public abstract List<T> SortList(string fromListId, int startingFrom, int endingAt);
        public abstract void StoreAsHash(T entity);
        public abstract void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds);
        public abstract void StoreIntersectFromSets(string intoSetId, params string[] setIds);
        /// <summary>
        /// The sorted-set Store methods return a long, which in Redis is the size of the set
        /// written to intoSetId; the plain-set Store methods return nothing.
        /// </summary>
        public abstract long StoreIntersectFromSortedSets(string intoSetId, params string[] setItemIds);
        public abstract void StoreRelatedEntities<TChild>(object parentId, params TChild[] children);
        public abstract void StoreRelatedEntities<TChild>(object parentId, List<TChild> children);
        public abstract void StoreUnionFromSets(string intoSetId, params string[] setIds);
        public abstract long StoreUnionFromSortedSets(string intoSetId, params string[] setIds);
        /// <summary>
        /// Under Redis LTRIM rules the kept range is inclusive and may use negative indexes counted
        /// from the tail.
        /// </summary>
        public abstract void TrimList(string fromListId, int keepStartingFrom, int keepEndingAt);

        /// <summary>
        /// ServiceStack 驱动的键类型转换为通用的键类型
        /// </summary>
        public static CommonRedisKeyType ConvertRedisKeyType(RedisKeyType keyType)
        {
            // Each of the five ServiceStack key kinds maps to the CommonRedisKeyType of the same
            // name. Any other value, such as None, falls to the default and becomes None.
            switch (keyType)
            {
                case RedisKeyType.String: return CommonRedisKeyType.String;
                case RedisKeyType.List: return CommonRedisKeyType.List;
                case RedisKeyType.Set: return CommonRedisKeyType.Set;
                case RedisKeyType.SortedSet: return CommonRedisKeyType.SortedSet;
                case RedisKeyType.Hash: return CommonRedisKeyType.Hash;
                default: return CommonRedisKeyType.None;
            }
        }

        /// <summary>
        /// This is empty in the base. Dispose() calls it with true, so an override is where a
        /// subclass releases what it holds.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            // Passes true, which in the usual .NET dispose pattern marks a call made by code
            // rather than by a finaliser.
            Dispose(true);
        }
    }
}
