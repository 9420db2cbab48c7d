// Stand-in for the ServiceStack.Redis driver's typed client: values of T as ServiceStack.Text
// JSON over the RedisClient stand-in; entities under URN keys, their ids in "ids:Type", the
// sequence in "seq:Type", the recents in "recents:Type" and related entities in
// "ref:Parent/Child:id".
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Common.Utils;
using ServiceStack.Text;
using StackExchange.Redis;

namespace ServiceStack.Redis.Generic
{
    public interface IRedisTypedClient<T> : IDisposable
    {
        T this[string key] { get; set; }
        long Db { get; set; }
        string SequenceKey { get; set; }
        IRedisSet<string> TypeIdsSet { get; }
        RedisCollections<IRedisList<T>> Lists { get; }
        RedisCollections<IRedisSet<T>> Sets { get; }
        RedisCollections<IRedisSortedSet<T>> SortedSets { get; }
        IDisposable AcquireLock();
        IDisposable AcquireLock(TimeSpan timeOut);
        void AddToRecentsList(T value);
        List<T> GetLatestFromRecentsList(int skip, int take);
        List<T> GetEarliestFromRecentsList(int skip, int take);
        bool ContainsKey(string key);
        long IncrementValue(string key);
        long IncrementValueBy(string key, int count);
        long DecrementValue(string key);
        long DecrementValueBy(string key, int count);
        void StoreRelatedEntities<TChild>(object parentId, List<TChild> children);
        void StoreRelatedEntities<TChild>(object parentId, params TChild[] children);
        List<TChild> GetRelatedEntities<TChild>(object parentId);
        long GetRelatedEntitiesCount<TChild>(object parentId);
        void DeleteRelatedEntity<TChild>(object parentId, object childId);
        void DeleteRelatedEntities<TChild>(object parentId);
        bool ExpireIn(object id, TimeSpan expiresAt);
        bool ExpireAt(object id, DateTime dateTime);
        bool ExpireEntryIn(string key, TimeSpan expiresAt);
        bool ExpireEntryAt(string key, DateTime dateTime);
        void FlushAll();
        void FlushDb();
        List<string> GetAllKeys();
        string GetRandomKey();
        T[] SearchKeys(string pattern);
        RedisKeyType GetEntryType(string key);
        TimeSpan GetTimeToLive(string key);
        T GetValue(string key);
        List<T> GetValues(List<string> keys);
        T GetAndSetValue(string key, T value);
        void SetEntry(string key, T value);
        void SetEntry(string key, T value, TimeSpan expireIn);
        bool SetEntryIfNotExists(string key, T value);
        bool RemoveEntry(string key);
        bool RemoveEntry(params string[] args);
        long GetNextSequence();
        long GetNextSequence(int incrBy);
        void SetSequence(int value);
        void StoreAsHash(T entity);
        T GetFromHash(object id);
        void Save();
        void SaveAsync();
    }

    public interface IRedisList<T>
    {
        void Add(T item);
        List<T> GetAll();
    }

    public interface IRedisSet<T>
    {
        void Add(T item);
        HashSet<T> GetAll();
    }

    public interface IRedisSortedSet<T>
    {
        void Add(T item);
        List<T> GetAll();
    }

    /// <summary>
    /// The lists, sets or sorted sets of a typed client, by key.
    /// </summary>
    public class RedisCollections<TCollection>
    {
        private readonly Func<string, TCollection> create;

        internal RedisCollections(Func<string, TCollection> create)
        {
            this.create = create;
        }

        public TCollection this[string key]
        {
            get { return create(key); }
        }
    }

    internal class RedisTypedClient<T> : IRedisTypedClient<T>
    {
        private readonly RedisClient client;

        internal RedisTypedClient(RedisClient client)
        {
            this.client = client;
            SequenceKey = "seq:" + typeof(T).Name;
            Lists = new RedisCollections<IRedisList<T>>(key => new RedisList(this, key, false));
            Sets = new RedisCollections<IRedisSet<T>>(key => new RedisSet<T>(client, key));
            SortedSets = new RedisCollections<IRedisSortedSet<T>>(key => new RedisList(this, key, true));
        }

        private IDatabase Database
        {
            get { return client.Database; }
        }

        internal static string Serialize(T value) { return JsonSerializer.SerializeToString(value); }
        internal static T Deserialize(RedisValue value) { return value.IsNull ? default(T) : JsonSerializer.DeserializeFromString<T>(value); }
        private static string RecentsKey { get { return "recents:" + typeof(T).Name; } }
        private static string RelatedKey<TChild>(object parentId) { return "ref:" + typeof(T).Name + "/" + typeof(TChild).Name + ":" + parentId; }

        public T this[string key] { get { return GetValue(key); } set { SetEntry(key, value); } }
        public long Db { get { return client.Db; } set { client.Db = value; } }
        public string SequenceKey { get; set; }
        public IRedisSet<string> TypeIdsSet { get { return new RedisSet<string>(client, "ids:" + typeof(T).Name); } }
        public RedisCollections<IRedisList<T>> Lists { get; private set; }
        public RedisCollections<IRedisSet<T>> Sets { get; private set; }
        public RedisCollections<IRedisSortedSet<T>> SortedSets { get; private set; }

        public IDisposable AcquireLock() { return client.AcquireLock("lock:" + typeof(T).Name); }
        public IDisposable AcquireLock(TimeSpan timeOut) { return client.AcquireLock("lock:" + typeof(T).Name, timeOut); }

        public void AddToRecentsList(T value) { Database.SortedSetAdd(RecentsKey, Serialize(value), DateTime.UtcNow.Ticks); }
        public List<T> GetLatestFromRecentsList(int skip, int take) { return Database.SortedSetRangeByRank(RecentsKey, skip, skip + take - 1, Order.Descending).Select(Deserialize).ToList(); }
        public List<T> GetEarliestFromRecentsList(int skip, int take) { return Database.SortedSetRangeByRank(RecentsKey, skip, skip + take - 1).Select(Deserialize).ToList(); }

        public bool ContainsKey(string key) { return client.ContainsKey(key); }
        public long IncrementValue(string key) { return client.IncrementValue(key); }
        public long IncrementValueBy(string key, int count) { return client.IncrementValueBy(key, count); }
        public long DecrementValue(string key) { return client.DecrementValue(key); }
        public long DecrementValueBy(string key, int count) { return client.DecrementValueBy(key, count); }

        public void StoreRelatedEntities<TChild>(object parentId, List<TChild> children) { StoreRelatedEntities(parentId, children.ToArray()); }

        public void StoreRelatedEntities<TChild>(object parentId, params TChild[] children)
        {
            foreach (TChild child in children)
            {
                client.StoreObject(child);
                Database.SetAdd(RelatedKey<TChild>(parentId), IdUtils.GetId(child).ToString());
            }
        }

        public List<TChild> GetRelatedEntities<TChild>(object parentId)
        {
            return Database.SetMembers(RelatedKey<TChild>(parentId))
                .Select(id => client.Get<TChild>(IdUtils.CreateUrn<TChild>((string)id))).ToList();
        }

        public long GetRelatedEntitiesCount<TChild>(object parentId) { return Database.SetLength(RelatedKey<TChild>(parentId)); }
        public void DeleteRelatedEntity<TChild>(object parentId, object childId) { Database.SetRemove(RelatedKey<TChild>(parentId), childId.ToString()); }
        public void DeleteRelatedEntities<TChild>(object parentId) { Database.KeyDelete(RelatedKey<TChild>(parentId)); }

        public bool ExpireIn(object id, TimeSpan expiresAt) { return client.ExpireEntryIn(IdUtils.CreateUrn<T>(id), expiresAt); }
        public bool ExpireAt(object id, DateTime dateTime) { return client.ExpireEntryAt(IdUtils.CreateUrn<T>(id), dateTime); }
        public bool ExpireEntryIn(string key, TimeSpan expiresAt) { return client.ExpireEntryIn(key, expiresAt); }
        public bool ExpireEntryAt(string key, DateTime dateTime) { return client.ExpireEntryAt(key, dateTime); }
        public void FlushAll() { client.FlushAll(); }
        public void FlushDb() { client.FlushDb(); }
        public List<string> GetAllKeys() { return client.GetAllKeys(); }
        public string GetRandomKey() { return client.GetRandomKey(); }
        public T[] SearchKeys(string pattern) { return client.SearchKeys(pattern).Select(k => GetValue(k)).ToArray(); }
        public RedisKeyType GetEntryType(string key) { return client.GetEntryType(key); }
        public TimeSpan GetTimeToLive(string key) { return client.GetTimeToLive(key); }
        public T GetValue(string key) { return Deserialize(Database.StringGet(key)); }
        public List<T> GetValues(List<string> keys) { return client.GetValues<T>(keys); }
        public T GetAndSetValue(string key, T value) { return Deserialize(Database.StringGetSet(key, Serialize(value))); }
        public void SetEntry(string key, T value) { client.Set(key, value); }
        public void SetEntry(string key, T value, TimeSpan expireIn) { client.Set(key, value, expireIn); }
        public bool SetEntryIfNotExists(string key, T value) { return client.Add(key, value); }
        public bool RemoveEntry(string key) { return client.Remove(key); }
        public bool RemoveEntry(params string[] args) { return client.RemoveEntry(args); }
        public long GetNextSequence() { return GetNextSequence(1); }
        public long GetNextSequence(int incrBy) { return client.IncrementValueBy(SequenceKey, incrBy); }
        public void SetSequence(int value) { client.SetEntry(SequenceKey, value.ToString()); }
        public void StoreAsHash(T entity) { client.StoreAsHash(entity); }
        public T GetFromHash(object id) { return client.GetFromHash<T>(id); }
        public void Save() { client.Save(); }
        public void SaveAsync() { client.SaveAsync(); }

        public void Dispose()
        {
        }

        /// <summary>
        /// A list, or a sorted set whose items have their text's lexical score.
        /// </summary>
        private class RedisList : IRedisList<T>, IRedisSortedSet<T>
        {
            private readonly RedisTypedClient<T> owner;
            private readonly string key;
            private readonly bool sorted;

            public RedisList(RedisTypedClient<T> owner, string key, bool sorted)
            {
                this.owner = owner;
                this.key = key;
                this.sorted = sorted;
            }

            public void Add(T item)
            {
                if (sorted)
                {
                    string value = Serialize(item);
                    owner.Database.SortedSetAdd(key, value, RedisClient.GetLexicalScore(value));
                }
                else
                    owner.Database.ListRightPush(key, Serialize(item));
            }

            public List<T> GetAll()
            {
                return (sorted ? owner.Database.SortedSetRangeByRank(key) : owner.Database.ListRange(key)).Select(Deserialize).ToList();
            }
        }
    }

    internal class RedisSet<TItem> : IRedisSet<TItem>
    {
        private readonly RedisClient client;
        private readonly string key;

        public RedisSet(RedisClient client, string key)
        {
            this.client = client;
            this.key = key;
        }

        public void Add(TItem item) { client.Database.SetAdd(key, JsonSerializer.SerializeToString(item)); }

        public HashSet<TItem> GetAll()
        {
            return new HashSet<TItem>(client.Database.SetMembers(key).Select(v => typeof(TItem) == typeof(string) ? (TItem)(object)(string)v : JsonSerializer.DeserializeFromString<TItem>(v)));
        }
    }
}
