/*
 * Adapts the ServiceStack.Redis RedisClient to the CommonRedisClient abstraction, so callers can
 * program against one Redis API whichever driver sits underneath. The constructor hands the
 * manager object and the ServiceStack driver type to the base class, then asks the base for the
 * connection as a RedisClient and keeps it in a field. The properties and most methods forward
 * straight to that single connection, so its state (selected database, timeouts, watched keys,
 * scripts) is shared by every call made through one instance. Flushing and the paged or callback
 * key searches throw instead of forwarding. GetTypedClient builds a strongly typed client around
 * this same instance.
 */
using System;
using System.Collections.Generic;
using DotNet.Utilities.Redis;
using ServiceStack.Redis;
using DotNet.Utilities.CommonRedis.Generic;

namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// Instances can only be created inside this assembly because the constructor is internal. Each
    /// one wraps exactly one RedisClient, obtained once at construction.
    /// </summary>
    public class ServicStackRedisClient : CommonRedisClient
    {
        /// <summary>
        /// The connection used by every forwarding member. Being internal, other types in the
        /// assembly can reach it, and anything that replaces it redirects all later calls made
        /// through this instance.
        /// </summary>
        internal RedisClient _InternalRedisClient = null;
        /// <summary>
        /// C# runs the base constructor before this body, so the base class already holds the
        /// manager object and the ServiceStack driver type when GetClient is asked for the
        /// connection.
        /// </summary>
        internal ServicStackRedisClient(object clientManageInstance)
            : base(clientManageInstance, RedisClientDriverType.ServiceStack)
        {
            // Fetched once and cast to RedisClient. Every later property and method reuses this
            // object rather than asking the base again.
            _InternalRedisClient = this.GetClient<RedisClient>();
        }

        #region 属性实现

        /// <summary>
        /// Reads and writes plain string values through the driver's indexer. For example,
        /// client["a"] = "1" followed by client["a"] yields "1".
        /// </summary>
        public override string this[string key] { get { return _InternalRedisClient[key]; } set { _InternalRedisClient[key] = value; } }

        /// <summary>
        /// Forwarded unchanged, in whatever unit the driver uses for its timeouts.
        /// </summary>
        public override int ConnectTimeout
        {
            get
            {
                return _InternalRedisClient.ConnectTimeout;
            }
            set
            {
                _InternalRedisClient.ConnectTimeout = value;
            }
        }

        /// <summary>
        /// Setting Db switches the selected database on the shared connection. Every later call
        /// through this instance then works against the new index until Db is set again.
        /// </summary>
        public override long Db
        {
            get
            {
                return _InternalRedisClient.Db;
            }
            set
            {
                _InternalRedisClient.Db = value;
            }
        }

        /// <summary>
        /// Counts keys in the database that Db currently selects, not across the whole server.
        /// </summary>
        public override long DbSize
        {
            get
            {
                return _InternalRedisClient.DbSize;
            }
        }

        /// <summary>
        /// Reports the driver's own error flag for this connection. The wrapper keeps no separate
        /// record of failures.
        /// </summary>
        public override bool HadExceptions
        {
            get { return _InternalRedisClient.HadExceptions; }
        }

        public override string Host
        {
            get { return _InternalRedisClient.Host; }
        }

        /// <summary>
        /// The server's INFO output as parsed by the driver into field/value pairs.
        /// </summary>
        public override Dictionary<string, string> Info
        {
            get { return _InternalRedisClient.Info; }
        }

        /// <summary>
        /// Time of the server's last successful save, as reported by the driver. Save and SaveAsync
        /// below are what move it forward.
        /// </summary>
        public override DateTime LastSave
        {
            get { return _InternalRedisClient.LastSave; }
        }

        /// <summary>
        /// Read and written directly on the driver connection. The wrapper keeps no copy of its
        /// own.
        /// </summary>
        public override string Password
        {
            get
            {
                return _InternalRedisClient.Password;
            }
            set
            {
                _InternalRedisClient.Password = value;
            }
        }

        public override int Port
        {
            get { return _InternalRedisClient.Port; }
        }

        /// <summary>
        /// Retry settings belong to the driver connection. The wrapper performs no retries of its
        /// own.
        /// </summary>
        public override int RetryCount
        {
            get
            {
                return _InternalRedisClient.RetryCount;
            }
            set
            {
                _InternalRedisClient.RetryCount = value;
            }
        }

        public override int RetryTimeout
        {
            get
            {
                return _InternalRedisClient.RetryTimeout;
            }
            set
            {
                _InternalRedisClient.RetryTimeout = value;
            }
        }

        public override int SendTimeout
        {
            get
            {
                return _InternalRedisClient.SendTimeout;
            }
            set
            {
                _InternalRedisClient.SendTimeout = value;
            }
        }

        #endregion

        #region 方法实现


        /// <summary>
        /// Returns the driver's lock handle, and disposing it releases the lock, so callers should
        /// hold it in a using block. Two callers passing the same key exclude each other until the
        /// holder disposes.
        /// </summary>
        public override IDisposable AcquireLock(string key)
        {
            return _InternalRedisClient.AcquireLock(key);
        }

        /// <summary>
        /// Same lock as the overload without a time span. The timeOut is passed straight to the
        /// driver, which decides how it bounds the wait.
        /// </summary>
        public override IDisposable AcquireLock(string key, TimeSpan timeOut)
        {
            return _InternalRedisClient.AcquireLock(key, timeOut);
        }

        /// <summary>
        /// Appends to the tail of the list. Three calls with "a", "b", "c" leave the list as a, b,
        /// c.
        /// </summary>
        public override void AddItemToList(string listId, string value)
        {
            _InternalRedisClient.AddItemToList(listId, value);
        }

        /// <summary>
        /// Sets hold each member once. Adding "x" twice leaves a single "x".
        /// </summary>
        public override void AddItemToSet(string setId, string item)
        {
            _InternalRedisClient.AddItemToSet(setId, item);
        }

        /// <summary>
        /// No score is supplied, so the driver picks the member's score itself. The bool is the
        /// driver's report of whether the member was newly added.
        /// </summary>
        public override bool AddItemToSortedSet(string setId, string value)
        {
            return _InternalRedisClient.AddItemToSortedSet(setId, value);
        }

        /// <summary>
        /// When value is already a member, Redis updates its score rather than adding a duplicate,
        /// and the result reports it as not newly added.
        /// </summary>
        public override bool AddItemToSortedSet(string setId, string value, double score)
        {
            return _InternalRedisClient.AddItemToSortedSet(setId, value, score);
        }

        /// <summary>
        /// Appends all values to the tail in the order of the list given.
        /// </summary>
        public override void AddRangeToList(string listId, List<string> values)
        {
            _InternalRedisClient.AddRangeToList(listId, values);
        }

        public override void AddRangeToSet(string setId, List<string> items)
        {
            _InternalRedisClient.AddRangeToSet(setId, items);
        }

        /// <summary>
        /// Every value receives the same score. The long and double overloads differ only in the
        /// score's type.
        /// </summary>
        public override bool AddRangeToSortedSet(string setId, List<string> values, long score)
        {
            return _InternalRedisClient.AddRangeToSortedSet(setId, values, score);
        }

        public override bool AddRangeToSortedSet(string setId, List<string> values, double score)
        {
            return _InternalRedisClient.AddRangeToSortedSet(setId, values, score);
        }

        /// <summary>
        /// Returns the length of the string after appending. "ab" plus "cd" gives 4, and a missing
        /// key is treated as empty, so the result is then the length of value.
        /// </summary>
        public override long AppendToValue(string key, string value)
        {
            return _InternalRedisClient.AppendToValue(key, value);
        }

        /// <summary>
        /// Blocking form of DequeueItemFromList. It waits up to timeOut for an item to arrive
        /// before giving up.
        /// </summary>
        public override string BlockingDequeueItemFromList(string listId, TimeSpan? timeOut)
        {
            return _InternalRedisClient.BlockingDequeueItemFromList(listId, timeOut);
        }

        /// <summary>
        /// Blocking form of PopAndPushItemBetweenLists. The move still happens as one server step
        /// once an item is available.
        /// </summary>
        public override string BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut)
        {
            return _InternalRedisClient.BlockingPopAndPushItemBetweenLists(fromListId, toListId, timeOut);
        }

        /// <summary>
        /// Blocking form of PopItemFromList, taking from the same end of the list.
        /// </summary>
        public override string BlockingPopItemFromList(string listId, TimeSpan? timeOut)
        {
            return _InternalRedisClient.BlockingPopItemFromList(listId, timeOut);
        }

        /// <summary>
        /// Blocking form of RemoveStartFromList, taking from the head of the list.
        /// </summary>
        public override string BlockingRemoveStartFromList(string listId, TimeSpan? timeOut)
        {
            return _InternalRedisClient.BlockingRemoveStartFromList(listId, timeOut);
        }

        /// <summary>
        /// Computes locally the SHA-1 the server uses to cache luaBody. This lets ExecLuaSha* be
        /// called without the round trip of LoadLuaScript, provided the server already holds the
        /// script.
        /// </summary>
        public override string CalculateSha1(string luaBody)
        {
            return _InternalRedisClient.CalculateSha1(luaBody);
        }

        public override bool ContainsKey(string key)
        {
            return _InternalRedisClient.ContainsKey(key);
        }

        /// <summary>
        /// DECR semantics: a missing key starts at 0, so the first call returns -1.
        /// </summary>
        public override long DecrementValue(string key)
        {
            return _InternalRedisClient.DecrementValue(key);
        }

        /// <summary>
        /// Subtracts count from the stored integer. With a value of 10 and count 3, the call
        /// returns 7.
        /// </summary>
        public override long DecrementValueBy(string key, int count)
        {
            return _InternalRedisClient.DecrementValueBy(key, count);
        }

        /// <summary>
        /// No separate hash-decrement call is used; the amount is negated and sent as an increment.
        /// With a field holding 10 and incrementBy 3, the driver adds -3 and returns 7. A negative
        /// incrementBy therefore increases the field.
        /// </summary>
        public override long DecrementValueInHash(string hashId, string key, int incrementBy)
        {
            return _InternalRedisClient.IncrementValueInHash(hashId, key, -incrementBy);
        }

        /// <summary>
        /// Takes from the end opposite to EnqueueItemOnList, so the pair behaves as a first-in
        /// first-out queue. Enqueuing a, b, c dequeues a, then b, then c.
        /// </summary>
        public override string DequeueItemFromList(string listId)
        {
            return _InternalRedisClient.DequeueItemFromList(listId);
        }

        /// <summary>
        /// Pushes onto the head of the list. DequeueItemFromList takes from the tail.
        /// </summary>
        public override void EnqueueItemOnList(string listId, string value)
        {
            _InternalRedisClient.EnqueueItemOnList(listId, value);
        }

        /// <summary>
        /// All arguments go to the script as ARGV and no KEYS are passed. Use the keys/args
        /// overload when the script touches keys.
        /// </summary>
        public override long ExecLuaAsInt(string luaBody, params string[] args)
        {
            return _InternalRedisClient.ExecLuaAsInt(luaBody, args);
        }

        /// <summary>
        /// keys fill KEYS and args fill ARGV, each one-based in Lua. With keys {"k"} and args
        /// {"5"}, the script sees KEYS[1]="k" and ARGV[1]="5".
        /// </summary>
        public override long ExecLuaAsInt(string luaBody, string[] keys, string[] args)
        {
            return _InternalRedisClient.ExecLuaAsInt(luaBody, keys, args);
        }

        /// <summary>
        /// Same calling rules as ExecLuaAsInt; the script's reply is read as a list of strings.
        /// </summary>
        public override List<string> ExecLuaAsList(string luaBody, params string[] args)
        {
            return _InternalRedisClient.ExecLuaAsList(luaBody, args);
        }

        public override List<string> ExecLuaAsList(string luaBody, string[] keys, string[] args)
        {
            return _InternalRedisClient.ExecLuaAsList(luaBody, keys, args);
        }

        /// <summary>
        /// Same calling rules as ExecLuaAsInt; the script's reply is read as a single string.
        /// </summary>
        public override string ExecLuaAsString(string luaBody, params string[] args)
        {
            return _InternalRedisClient.ExecLuaAsString(luaBody, args);
        }

        public override string ExecLuaAsString(string luaBody, string[] keys, string[] args)
        {
            return _InternalRedisClient.ExecLuaAsString(luaBody, keys, args);
        }

        /// <summary>
        /// Runs a script the server already caches, named by the hash from LoadLuaScript or
        /// CalculateSha1. If the server does not hold that hash, Redis rejects the call.
        /// </summary>
        public override long ExecLuaShaAsInt(string sha1, params string[] args)
        {
            return _InternalRedisClient.ExecLuaShaAsInt(sha1, args);
        }

        /// <summary>
        /// Cached-script form of the keys/args overload: keys map to KEYS and args to ARGV.
        /// </summary>
        public override long ExecLuaShaAsInt(string sha1, string[] keys, string[] args)
        {
            return _InternalRedisClient.ExecLuaShaAsInt(sha1, keys, args);
        }

        public override List<string> ExecLuaShaAsList(string sha1, params string[] args)
        {
            return _InternalRedisClient.ExecLuaShaAsList(sha1, args);
        }

        public override List<string> ExecLuaShaAsList(string sha1, string[] keys, string[] args)
        {
            return _InternalRedisClient.ExecLuaShaAsList(sha1, keys, args);
        }

        public override string ExecLuaShaAsString(string sha1, params string[] args)
        {
            return _InternalRedisClient.ExecLuaShaAsString(sha1, args);
        }

        public override string ExecLuaShaAsString(string sha1, string[] keys, string[] args)
        {
            return _InternalRedisClient.ExecLuaShaAsString(sha1, keys, args);
        }

        /// <summary>
        /// Sets an absolute expiry time. The driver returns false when the key does not exist,
        /// because there is nothing to expire.
        /// </summary>
        public override bool ExpireEntryAt(string key, DateTime expireAt)
        {
            return _InternalRedisClient.ExpireEntryAt(key, expireAt);
        }

        /// <summary>
        /// Relative expiry counted from now. For example, TimeSpan.FromMinutes(5) makes the key
        /// vanish five minutes after the call.
        /// </summary>
        public override bool ExpireEntryIn(string key, TimeSpan expireIn)
        {
            return _InternalRedisClient.ExpireEntryIn(key, expireIn);
        }

        /// <summary>
        /// Every call throws NotSupportedException, so a database cannot be cleared through this
        /// client.
        /// </summary>
        public override void FlushDb()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the whole hash in one call. Large hashes come back in a single reply.
        /// </summary>
        public override Dictionary<string, string> GetAllEntriesFromHash(string hashId)
        {
            return _InternalRedisClient.GetAllEntriesFromHash(hashId);
        }

        public override List<string> GetAllItemsFromList(string listId)
        {
            return _InternalRedisClient.GetAllItemsFromList(listId);
        }

        /// <summary>
        /// Sets are unordered, so no order of members should be relied on.
        /// </summary>
        public override HashSet<string> GetAllItemsFromSet(string setId)
        {
            return _InternalRedisClient.GetAllItemsFromSet(setId);
        }

        /// <summary>
        /// Ascending by score. The Desc variant below returns the same members highest score first.
        /// </summary>
        public override List<string> GetAllItemsFromSortedSet(string setId)
        {
            return _InternalRedisClient.GetAllItemsFromSortedSet(setId);
        }

        public override List<string> GetAllItemsFromSortedSetDesc(string setId)
        {
            return _InternalRedisClient.GetAllItemsFromSortedSetDesc(setId);
        }

        /// <summary>
        /// Lists every key of the selected database in one call. On large databases this walks the
        /// whole keyspace on the server.
        /// </summary>
        public override List<string> GetAllKeys()
        {
            return _InternalRedisClient.GetAllKeys();
        }

        /// <summary>
        /// Maps each member to its score, covering the whole sorted set.
        /// </summary>
        public override IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId)
        {
            return _InternalRedisClient.GetAllWithScoresFromSortedSet(setId);
        }

        /// <summary>
        /// Stores value and returns what the key held just before, so the read and the write happen
        /// as one server step.
        /// </summary>
        public override string GetAndSetEntry(string key, string value)
        {
            return _InternalRedisClient.GetAndSetEntry(key, value);
        }

        /// <summary>
        /// Members of fromSetId found in none of withSetIds. For example, {a,b,c} minus {b} gives
        /// {a,c}.
        /// </summary>
        public override HashSet<string> GetDifferencesFromSet(string fromSetId, params string[] withSetIds)
        {
            return _InternalRedisClient.GetDifferencesFromSet(fromSetId, withSetIds);
        }

        /// <summary>
        /// Loads an entity previously written with StoreAsHash, located by the driver from id and
        /// T.
        /// </summary>
        public override T GetFromHash<T>(object id)
        {
            return _InternalRedisClient.GetFromHash<T>(id);
        }

        /// <summary>
        /// Number of fields in the hash, not the number of hashes.
        /// </summary>
        public override long GetHashCount(string hashId)
        {
            return _InternalRedisClient.GetHashCount(hashId);
        }

        public override List<string> GetHashKeys(string hashId)
        {
            return _InternalRedisClient.GetHashKeys(hashId);
        }

        public override List<string> GetHashValues(string hashId)
        {
            return _InternalRedisClient.GetHashValues(hashId);
        }

        /// <summary>
        /// Members present in every listed set. For example, {a,b} intersect {b,c} gives {b}.
        /// </summary>
        public override HashSet<string> GetIntersectFromSets(params string[] setIds)
        {
            return _InternalRedisClient.GetIntersectFromSets(setIds);
        }

        /// <summary>
        /// Index 0 is the head and negative indexes count from the tail, so -1 reads the last item.
        /// </summary>
        public override string GetItemFromList(string listId, int listIndex)
        {
            return _InternalRedisClient.GetItemFromList(listId, listIndex);
        }

        /// <summary>
        /// Zero-based rank by ascending score. The Desc variant ranks from the highest score
        /// instead.
        /// </summary>
        public override long GetItemIndexInSortedSet(string setId, string value)
        {
            return _InternalRedisClient.GetItemIndexInSortedSet(setId, value);
        }

        public override long GetItemIndexInSortedSetDesc(string setId, string value)
        {
            return _InternalRedisClient.GetItemIndexInSortedSetDesc(setId, value);
        }

        /// <summary>
        /// Nullable result type, so callers must handle the case where no score is returned.
        /// </summary>
        public override double? GetItemScoreInSortedSet(string setId, string value)
        {
            return _InternalRedisClient.GetItemScoreInSortedSet(setId, value);
        }

        /// <summary>
        /// Length of the list stored under listId.
        /// </summary>
        public override long GetListCount(string listId)
        {
            return _InternalRedisClient.GetListCount(listId);
        }

        /// <summary>
        /// Reads a random member without removing it, unlike PopItemFromSet.
        /// </summary>
        public override string GetRandomItemFromSet(string setId)
        {
            return _InternalRedisClient.GetRandomItemFromSet(setId);
        }

        /// <summary>
        /// Picks any key from the currently selected database.
        /// </summary>
        public override string GetRandomKey()
        {
            return _InternalRedisClient.GetRandomKey();
        }

        /// <summary>
        /// Both ends are inclusive and negative values count from the tail. 0..2 returns the first
        /// three items, and 0..-1 returns the whole list.
        /// </summary>
        public override List<string> GetRangeFromList(string listId, int startingFrom, int endingAt)
        {
            return _InternalRedisClient.GetRangeFromList(listId, startingFrom, endingAt);
        }

        public override List<string> GetRangeFromSortedList(string listId, int startingFrom, int endingAt)
        {
            return _InternalRedisClient.GetRangeFromSortedList(listId, startingFrom, endingAt);
        }

        /// <summary>
        /// Inclusive zero-based ranks in ascending score order. 0..2 gives the three lowest-scored
        /// members.
        /// </summary>
        public override List<string> GetRangeFromSortedSet(string setId, int fromRank, int toRank)
        {
            return _InternalRedisClient.GetRangeFromSortedSet(setId, fromRank, toRank);
        }

        /// <summary>
        /// Members whose scores lie within the given bounds, returned highest score first.
        /// </summary>
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore);
        }

        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore);
        }

        /// <summary>
        /// Bounds are passed as strings for the driver to interpret; ordering is the same as the
        /// numeric overloads.
        /// </summary>
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore);
        }

        /// <summary>
        /// skip and take page through the matching members. skip 10 with take 5 yields matches
        /// eleven to fifteen in highest-first order.
        /// </summary>
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
        }

        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
        }

        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take);
        }

        /// <summary>
        /// Members whose scores lie within the bounds, lowest score first.
        /// </summary>
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore);
        }

        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore);
        }

        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore);
        }

        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {

            // Paged ascending form. skip 0 with take 20 yields the twenty lowest-scored matches.
            return _InternalRedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
        }

        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
        }

        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take);
        }

        /// <summary>
        /// Inclusive ranks counted from the highest score. 0..0 gives the top member.
        /// </summary>
        public override List<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            return _InternalRedisClient.GetRangeFromSortedSetDesc(setId, fromRank, toRank);
        }

        /// <summary>
        /// Same rank window as GetRangeFromSortedSet, but each member is paired with its score.
        /// </summary>
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSet(setId, fromRank, toRank);
        }

        /// <summary>
        /// Score-bounded, highest-first selection with each member's score attached.
        /// </summary>
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromScore, toScore, skip, take);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByHighestScore(setId, fromStringScore, toStringScore, skip, take);
        }

        /// <summary>
        /// Score-bounded, lowest-first selection with each member's score attached.
        /// </summary>
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);

        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromScore, toScore, skip, take);
        }

        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetByLowestScore(setId, fromStringScore, toStringScore, skip, take);
        }

        /// <summary>
        /// Rank window counted from the highest score, with each member's score attached.
        /// </summary>
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            return _InternalRedisClient.GetRangeWithScoresFromSortedSetDesc(setId, fromRank, toRank);
        }

        /// <summary>
        /// Number of members in the set.
        /// </summary>
        public override long GetSetCount(string setId)
        {
            return _InternalRedisClient.GetSetCount(setId);
        }

        public override List<string> GetSortedEntryValues(string key, int startingFrom, int endingAt)
        {
            return _InternalRedisClient.GetSortedEntryValues(key, startingFrom, endingAt);
        }

        /// <summary>
        /// Without bounds this counts the whole sorted set. The overloads below count only members
        /// whose scores fall within the range.
        /// </summary>
        public override long GetSortedSetCount(string setId)
        {
            return _InternalRedisClient.GetSortedSetCount(setId);
        }

        public override long GetSortedSetCount(string setId, double fromScore, double toScore)
        {
            return _InternalRedisClient.GetSortedSetCount(setId, fromScore, toScore);
        }

        public override long GetSortedSetCount(string setId, long fromScore, long toScore)
        {
            return _InternalRedisClient.GetSortedSetCount(setId, fromScore, toScore);
        }

        public override long GetSortedSetCount(string setId, string fromStringScore, string toStringScore)
        {
            return _InternalRedisClient.GetSortedSetCount(setId, fromStringScore, toStringScore);
        }

        /// <summary>
        /// Both indexes are inclusive. "Hello" with 1..3 gives "ell".
        /// </summary>
        public override string GetSubstring(string key, int fromIndex, int toIndex)
        {
            return _InternalRedisClient.GetSubstring(key, fromIndex, toIndex);
        }

        /// <summary>
        /// Remaining lifetime of the key as reported by the driver.
        /// </summary>
        public override TimeSpan GetTimeToLive(string key)
        {
            return _InternalRedisClient.GetTimeToLive(key);
        }

        /// <summary>
        /// Every member found in any of the listed sets, each once. {a,b} union {b,c} gives
        /// {a,b,c}.
        /// </summary>
        public override HashSet<string> GetUnionFromSets(params string[] setIds)
        {
            return _InternalRedisClient.GetUnionFromSets(setIds);
        }

        /// <summary>
        /// Plain string read. How a missing key is reported is left to the driver.
        /// </summary>
        public override string GetValue(string key)
        {
            return _InternalRedisClient.GetValue(key);
        }

        public override string GetValueFromHash(string hashId, string key)
        {
            return _InternalRedisClient.GetValueFromHash(hashId, key);
        }

        /// <summary>
        /// Reads many keys in one round trip rather than one call per key.
        /// </summary>
        public override List<string> GetValues(List<string> keys)
        {
            return _InternalRedisClient.GetValues(keys);
        }

        public override List<T> GetValues<T>(List<string> keys)
        {
            return _InternalRedisClient.GetValues<T>(keys);
        }

        /// <summary>
        /// Field values read in one call, following the order of keys.
        /// </summary>
        public override List<string> GetValuesFromHash(string hashId, params string[] keys)
        {
            return _InternalRedisClient.GetValuesFromHash(hashId, keys);
        }

        /// <summary>
        /// Like GetValues, but the result is keyed so callers can look values up by name.
        /// </summary>
        public override Dictionary<string, string> GetValuesMap(List<string> keys)
        {
            return _InternalRedisClient.GetValuesMap(keys);
        }

        public override Dictionary<string, T> GetValuesMap<T>(List<string> keys)
        {
            return _InternalRedisClient.GetValuesMap<T>(keys);
        }

        /// <summary>
        /// Checks one field of a hash, not whether the hash key exists.
        /// </summary>
        public override bool HashContainsEntry(string hashId, string key)
        {
            return _InternalRedisClient.HashContainsEntry(hashId, key);
        }

        public override bool HasLuaScript(string sha1Ref)
        {
            return _InternalRedisClient.HasLuaScript(sha1Ref);
        }

        /// <summary>
        /// Adds to the member's score and returns the new score. A member not yet present starts
        /// from 0, so adding 2.5 returns 2.5.
        /// </summary>
        public override double IncrementItemInSortedSet(string setId, string value, long incrementBy)
        {
            return _InternalRedisClient.IncrementItemInSortedSet(setId, value, incrementBy);
        }

        public override double IncrementItemInSortedSet(string setId, string value, double incrementBy)
        {
            return _InternalRedisClient.IncrementItemInSortedSet(setId, value, incrementBy);
        }

        /// <summary>
        /// INCR semantics: a missing key starts at 0, so the first call returns 1.
        /// </summary>
        public override long IncrementValue(string key)
        {
            return _InternalRedisClient.IncrementValue(key);
        }

        public override long IncrementValueBy(string key, int count)
        {
            return _InternalRedisClient.IncrementValueBy(key, count);
        }

        /// <summary>
        /// Also serves DecrementValueInHash, which arrives here with a negated amount.
        /// </summary>
        public override long IncrementValueInHash(string hashId, string key, int incrementBy)
        {
            return _InternalRedisClient.IncrementValueInHash(hashId, key, incrementBy);
        }

        public override void KillRunningLuaScript()
        {
            _InternalRedisClient.KillRunningLuaScript();
        }

        /// <summary>
        /// Caches the script on the server and returns its hash for use with the ExecLuaSha*
        /// methods.
        /// </summary>
        public override string LoadLuaScript(string body)
        {
            return _InternalRedisClient.LoadLuaScript(body);
        }

        /// <summary>
        /// Moves item from one set to the other as a single server step, so no reader sees it in
        /// both or in neither.
        /// </summary>
        public override void MoveBetweenSets(string fromSetId, string toSetId, string item)
        {
            _InternalRedisClient.MoveBetweenSets(fromSetId, toSetId, item);
        }

        /// <summary>
        /// Removes from the tail of fromListId and adds to the head of toListId in one step.
        /// Passing the same id for both rotates the list.
        /// </summary>
        public override string PopAndPushItemBetweenLists(string fromListId, string toListId)
        {
            return _InternalRedisClient.PopAndPushItemBetweenLists(fromListId, toListId);
        }

        /// <summary>
        /// Takes from the tail, the same end PushItemToList writes to, so the pair works as a
        /// stack. Pushing a, b, c pops c first.
        /// </summary>
        public override string PopItemFromList(string listId)
        {
            return _InternalRedisClient.PopItemFromList(listId);
        }

        /// <summary>
        /// Removes and returns a random member, unlike GetRandomItemFromSet, which leaves it in
        /// place.
        /// </summary>
        public override string PopItemFromSet(string setId)
        {
            return _InternalRedisClient.PopItemFromSet(setId);
        }

        /// <summary>
        /// Removes and returns the member with the highest score.
        /// </summary>
        public override string PopItemWithHighestScoreFromSortedSet(string setId)
        {
            return _InternalRedisClient.PopItemWithHighestScoreFromSortedSet(setId);
        }

        /// <summary>
        /// Removes and returns the member with the lowest score.
        /// </summary>
        public override string PopItemWithLowestScoreFromSortedSet(string setId)
        {
            return _InternalRedisClient.PopItemWithLowestScoreFromSortedSet(setId);
        }

        /// <summary>
        /// Inserts at the head of the list, opposite to AddItemToList.
        /// </summary>
        public override void PrependItemToList(string listId, string value)
        {
            _InternalRedisClient.PrependItemToList(listId, value);
        }

        public override void PrependRangeToList(string listId, List<string> values)
        {
            _InternalRedisClient.PrependRangeToList(listId, values);
        }

        /// <summary>
        /// Returns how many subscribers received the message. Zero means nobody was listening on
        /// toChannel.
        /// </summary>
        public override long PublishMessage(string toChannel, string message)
        {
            return _InternalRedisClient.PublishMessage(toChannel, message);
        }

        /// <summary>
        /// Appends to the tail. Pair it with PopItemFromList for last-in first-out order.
        /// </summary>
        public override void PushItemToList(string listId, string value)
        {
            _InternalRedisClient.PushItemToList(listId, value);
        }

        public override void RemoveAllFromList(string listId)
        {
            _InternalRedisClient.RemoveAllFromList(listId);
        }

        /// <summary>
        /// Drops every cached script on the server. ExecLuaSha* calls then fail until the scripts
        /// are loaded again.
        /// </summary>
        public override void RemoveAllLuaScripts()
        {
            _InternalRedisClient.RemoveAllLuaScripts();
        }

        /// <summary>
        /// Removes and returns the last item of the list.
        /// </summary>
        public override string RemoveEndFromList(string listId)
        {
            return _InternalRedisClient.RemoveEndFromList(listId);
        }

        /// <summary>
        /// Deletes all given keys in one call.
        /// </summary>
        public override bool RemoveEntry(params string[] args)
        {
            return _InternalRedisClient.RemoveEntry(args);
        }

        public override bool RemoveEntryFromHash(string hashId, string key)
        {
            return _InternalRedisClient.RemoveEntryFromHash(hashId, key);
        }

        /// <summary>
        /// Removes every occurrence of value and returns how many were taken out.
        /// </summary>
        public override long RemoveItemFromList(string listId, string value)
        {
            return _InternalRedisClient.RemoveItemFromList(listId, value);
        }

        /// <summary>
        /// Follows Redis LREM: a positive noOfMatches removes that many from the head, a negative
        /// one from the tail, and 0 removes all occurrences.
        /// </summary>
        public override long RemoveItemFromList(string listId, string value, int noOfMatches)
        {
            return _InternalRedisClient.RemoveItemFromList(listId, value, noOfMatches);
        }

        public override void RemoveItemFromSet(string setId, string item)
        {
            _InternalRedisClient.RemoveItemFromSet(setId, item);
        }

        public override bool RemoveItemFromSortedSet(string setId, string value)
        {
            return _InternalRedisClient.RemoveItemFromSortedSet(setId, value);
        }

        /// <summary>
        /// Inclusive ranks in ascending score order. 0..0 removes only the lowest-scored member,
        /// and the result is how many were removed.
        /// </summary>
        public override long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank)
        {
            return _InternalRedisClient.RemoveRangeFromSortedSet(setId, minRank, maxRank);
        }

        /// <summary>
        /// Removes members whose scores lie within the bounds and returns how many went.
        /// </summary>
        public override long RemoveRangeFromSortedSetByScore(string setId, long fromScore, long toScore)
        {
            return _InternalRedisClient.RemoveRangeFromSortedSetByScore(setId, fromScore, toScore);
        }

        public override long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore)
        {
            return _InternalRedisClient.RemoveRangeFromSortedSetByScore(setId, fromScore, toScore);
        }

        /// <summary>
        /// Removes and returns the first item, the head of the list.
        /// </summary>
        public override string RemoveStartFromList(string listId)
        {
            return _InternalRedisClient.RemoveStartFromList(listId);
        }

        /// <summary>
        /// Follows Redis RENAME, so an existing key named toName is overwritten.
        /// </summary>
        public override void RenameKey(string fromName, string toName)
        {
            _InternalRedisClient.RenameKey(fromName, toName);
        }

        /// <summary>
        /// Asks the server to rewrite its append-only file in the background and returns without
        /// waiting.
        /// </summary>
        public override void RewriteAppendOnlyFileAsync()
        {
            _InternalRedisClient.RewriteAppendOnlyFileAsync();
        }

        /// <summary>
        /// Synchronous save: the server writes its snapshot before replying.
        /// </summary>
        public override void Save()
        {
            _InternalRedisClient.Save();
        }

        /// <summary>
        /// Background save. LastSave changes only once the server finishes.
        /// </summary>
        public override void SaveAsync()
        {
            _InternalRedisClient.SaveAsync();
        }

        /// <summary>
        /// Glob match over all keys of the selected database, e.g. "user:*". Like GetAllKeys, it
        /// walks the whole keyspace.
        /// </summary>
        public override List<string> SearchKeys(string pattern)
        {
            return _InternalRedisClient.SearchKeys(pattern);
        }

        /// <summary>
        /// Every call throws NotImplementedException; the message points callers to the
        /// StackExchange-based client.
        /// </summary>
        public override List<string> SearchKeys(string pattern, int pageSize = 10000, int pageOffset = 0)
        {
            throw new NotImplementedException("不支持此方法，请使用StackExchange客户端实现。");
        }
        /// <summary>
        /// Throws on every call instead of feeding keys to keyFillProc.
        /// </summary>
        public override void SearchKeys(string pattern, Func<string, bool> keyFillProc)
        {
            throw new NotImplementedException("不支持此方法，请使用StackExchange客户端实现。");
        }

        /// <summary>
        /// Writes every pair of the map in one call.
        /// </summary>
        public override void SetAll(Dictionary<string, string> map)
        {
            _InternalRedisClient.SetAll(map);
        }

        /// <summary>
        /// keys and values are paired by position, so the first key receives the first value.
        /// </summary>
        public override void SetAll(IEnumerable<string> keys, IEnumerable<string> values)
        {
            _InternalRedisClient.SetAll(keys, values);
        }

        public override bool SetContainsItem(string setId, string item)
        {
            return _InternalRedisClient.SetContainsItem(setId, item);
        }

        /// <summary>
        /// Overwrites any existing value without touching other keys.
        /// </summary>
        public override void SetEntry(string key, string value)
        {
            _InternalRedisClient.SetEntry(key, value);
        }

        /// <summary>
        /// Writes the value and its lifetime together.
        /// </summary>
        public override void SetEntry(string key, string value, TimeSpan expireIn)
        {
            _InternalRedisClient.SetEntry(key, value, expireIn);
        }

        /// <summary>
        /// No expiry is attached, so a key created here lasts until it is removed or given an
        /// expiry separately.
        /// </summary>
        public override bool SetEntryIfNotExists(string key, string value)
        {
            return _InternalRedisClient.SetEntryIfNotExists(key, value);
        }

        /// <summary>
        /// Returns what the driver reports: false when the key already existed and nothing was
        /// written.
        /// </summary>
        public override bool SetEntryIfNotExists(string key, string value, TimeSpan expireIn)
        {
            return _InternalRedisClient.SetEntryIfNotExists(key, value, expireIn);
        }

        /// <summary>
        /// Writes one field of the hash. The bool is the driver's report of whether a new field was
        /// created or an existing one overwritten.
        /// </summary>
        public override bool SetEntryInHash(string hashId, string key, string value)
        {
            return _InternalRedisClient.SetEntryInHash(hashId, key, value);
        }

        /// <summary>
        /// Leaves an existing field untouched; only a missing field is written.
        /// </summary>
        public override bool SetEntryInHashIfNotExists(string hashId, string key, string value)
        {
            return _InternalRedisClient.SetEntryInHashIfNotExists(hashId, key, value);
        }

        /// <summary>
        /// Replaces the item at listIndex; negative indexes count from the tail. The list must
        /// already contain that index.
        /// </summary>
        public override void SetItemInList(string listId, int listIndex, string value)
        {
            _InternalRedisClient.SetItemInList(listId, listIndex, value);
        }

        /// <summary>
        /// Writes many fields of one hash in a single call.
        /// </summary>
        public override void SetRangeInHash(string hashId, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
        {
            _InternalRedisClient.SetRangeInHash(hashId, keyValuePairs);
        }

        /// <summary>
        /// Stops the Redis server itself, not just this connection, so every client of that server
        /// is affected.
        /// </summary>
        public override void Shutdown()
        {
            _InternalRedisClient.Shutdown();
        }

        public override bool SortedSetContainsItem(string setId, string value)
        {
            return _InternalRedisClient.SortedSetContainsItem(setId, value);
        }

        /// <summary>
        /// Writes the entity's members as hash fields. GetFromHash reads them back.
        /// </summary>
        public override void StoreAsHash<T>(T entity)
        {
            _InternalRedisClient.StoreAsHash<T>(entity);
        }

        /// <summary>
        /// Computes the set difference and stores it under intoSetId, replacing whatever that key
        /// held.
        /// </summary>
        public override void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds)
        {
            _InternalRedisClient.StoreDifferencesFromSet(intoSetId, fromSetId, withSetIds);
        }

        /// <summary>
        /// Stores the intersection under intoSetId, replacing its previous content.
        /// </summary>
        public override void StoreIntersectFromSets(string intoSetId, params string[] setIds)
        {
            _InternalRedisClient.StoreIntersectFromSets(intoSetId, setIds);
        }

        /// <summary>
        /// Stores the intersection of sorted sets and returns how many members the result holds.
        /// </summary>
        public override long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds)
        {
            return _InternalRedisClient.StoreIntersectFromSortedSets(intoSetId, setIds);
        }

        public override object StoreObject(object entity)
        {
            return _InternalRedisClient.StoreObject(entity);
        }

        public override void StoreUnionFromSets(string intoSetId, params string[] setIds)
        {
            _InternalRedisClient.StoreUnionFromSets(intoSetId, setIds);
        }

        /// <summary>
        /// Stores the union of sorted sets and returns the member count of the result.
        /// </summary>
        public override long StoreUnionFromSortedSets(string intoSetId, params string[] setIds)
        {
            return _InternalRedisClient.StoreUnionFromSortedSets(intoSetId, setIds);
        }

        /// <summary>
        /// Keeps only the inclusive index window and discards the rest. 0..99 keeps the first
        /// hundred items.
        /// </summary>
        public override void TrimList(string listId, int keepStartingFrom, int keepEndingAt)
        {
            _InternalRedisClient.TrimList(listId, keepStartingFrom, keepEndingAt);
        }

        /// <summary>
        /// Clears every watch set earlier on this shared connection.
        /// </summary>
        public override void UnWatch()
        {
            _InternalRedisClient.UnWatch();
        }

        /// <summary>
        /// Marks keys for optimistic transactions on the shared connection. Later calls through
        /// this instance run under the watch until UnWatch or the transaction ends it.
        /// </summary>
        public override void Watch(params string[] keys)
        {
            _InternalRedisClient.Watch(keys);
        }

        /// <summary>
        /// Maps each given hash to whether the server currently caches that script.
        /// </summary>
        public override Dictionary<string, bool> WhichLuaScriptsExists(params string[] sha1Refs)
        {
            return _InternalRedisClient.WhichLuaScriptsExists(sha1Refs);
        }

        public override void WriteAll<TEntity>(IEnumerable<TEntity> entities)
        {
            _InternalRedisClient.WriteAll<TEntity>(entities);
        }

        /*实现实体序列化存储接口*/

        public override bool Add<T>(string key, T value)
        {
            // Writes only when the key is absent; the bool reports whether it wrote.
            return _InternalRedisClient.Add<T>(key, value);
        }

        /// <summary>
        /// Same absent-only write, with a lifetime relative to now.
        /// </summary>
        public override bool Add<T>(string key, T value, TimeSpan expiresIn)
        {
            return _InternalRedisClient.Add<T>(key, value, expiresIn);
        }

        /// <summary>
        /// Same absent-only write, with an absolute expiry time.
        /// </summary>
        public override bool Add<T>(string key, T value, DateTime expiresAt)
        {
            return _InternalRedisClient.Add<T>(key, value, expiresAt);
        }

        /// <summary>
        /// Decreases the stored counter by amount and returns the new value. amount is unsigned, so
        /// it cannot be negative.
        /// </summary>
        public override long Decrement(string key, uint amount)
        {
            return _InternalRedisClient.Decrement(key, amount);
        }

        /// <summary>
        /// Every call throws NotSupportedException, matching FlushDb.
        /// </summary>
        public override void FlushAll()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the key and has the driver turn it into T.
        /// </summary>
        public override T Get<T>(string key)
        {
            return _InternalRedisClient.Get<T>(key);
        }

        /// <summary>
        /// Returns the values of many keys at once, keyed by name.
        /// </summary>
        public override IDictionary<string, T> GetAll<T>(IEnumerable<string> keys)
        {
            return _InternalRedisClient.GetAll<T>(keys);
        }

        /// <summary>
        /// Increases the stored counter by amount and returns the new value.
        /// </summary>
        public override long Increment(string key, uint amount)
        {
            return _InternalRedisClient.Increment(key, amount);
        }

        /// <summary>
        /// Deletes one key; the bool is the driver's report of the outcome.
        /// </summary>
        public override bool Remove(string key)
        {
            return _InternalRedisClient.Remove(key);
        }

        /// <summary>
        /// Deletes every key in the sequence.
        /// </summary>
        public override void RemoveAll(IEnumerable<string> keys)
        {
            _InternalRedisClient.RemoveAll(keys);
        }

        /// <summary>
        /// Unlike Add, writes only when the key already exists. Set writes either way.
        /// </summary>
        public override bool Replace<T>(string key, T value)
        {
            return _InternalRedisClient.Replace<T>(key, value);
        }

        public override bool Replace<T>(string key, T value, TimeSpan expiresIn)
        {
            return _InternalRedisClient.Replace<T>(key, value, expiresIn);
        }

        public override bool Replace<T>(string key, T value, DateTime expiresAt)
        {
            return _InternalRedisClient.Replace<T>(key, value, expiresAt);
        }

        /// <summary>
        /// Writes whether or not the key exists, replacing any earlier value.
        /// </summary>
        public override bool Set<T>(string key, T value)
        {
            return _InternalRedisClient.Set<T>(key, value);
        }

        public override bool Set<T>(string key, T value, TimeSpan expiresIn)
        {
            return _InternalRedisClient.Set<T>(key, value, expiresIn);
        }

        public override bool Set<T>(string key, T value, DateTime expiresAt)
        {
            return _InternalRedisClient.Set<T>(key, value, expiresAt);
        }

        /// <summary>
        /// Writes every entry of the dictionary, key by key name.
        /// </summary>
        public override void SetAll<T>(IDictionary<string, T> values)
        {
            _InternalRedisClient.SetAll<T>(values);
        }

        #endregion
        #region 子类中实现 生成其它强类型的Redis链接
        /// <summary>
        /// 创建强类型实体客户端
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override ICommonTypedRedisClient<T> GetTypedClient<T>()
        {
            // The typed client is built around this wrapper, so it is tied to this instance rather
            // than opening a separate one here.
            return new ServiceStackTypedRedisClient<T>(this);
        }
        #endregion


        #region Pipline 操作

        protected override void CreatPipelineMode(long threadIdentify)
        {
            throw new NotImplementedException();
        }


        public override object[] ExcePipeline()
        {
            throw new NotImplementedException();
        }

        protected override object[] ExcePipeline(long threadIdentify)
        {
            throw new NotImplementedException();
        }

        protected override void DisposePipelineMode(long threadIdentify)
        {
            throw new NotImplementedException();
        }

        #endregion


        public override RedisPopTransactionLockObject PopItemWithLowestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue)
        {
            throw new NotImplementedException();
        }

        public override RedisPopTransactionLockObject PopItemWithHighestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue)
        {
            throw new NotImplementedException();
        }
    }
}
