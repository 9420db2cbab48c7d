// Stand-in for the MongoDB legacy driver API: the collection, cursor and bulk classes that
// MongoDbHelper calls, each handed on to the served MongoDB.Driver (IMongoCollection<T>) and
// answering with the driver's WriteConcernResult and BulkWriteResult.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver.Builders;

namespace MongoDB.Driver
{
    /// <summary>
    /// This enum has no Multi member, so an update here changes at most one document, whereas the
    /// legacy driver's UpdateFlags.Multi makes an update change every match.
    /// </summary>
    [Flags]
    public enum UpdateFlags
    {
        None = 0,
        Upsert = 1
    }

    [Flags]
    public enum RemoveFlags
    {
        None = 0,
        Single = 1
    }

    public class MongoUpdateOptions
    {
        public UpdateFlags Flags { get; set; }
        public WriteConcern WriteConcern { get; set; }
    }

    public abstract class MongoCollection
    {
        protected readonly IMongoDatabase database;
        protected readonly IMongoCollection<BsonDocument> documents;

        protected MongoCollection(IMongoDatabase database, string collectionName)
        {
            this.database = database;
            documents = database.GetCollection<BsonDocument>(collectionName);
        }

        /// <summary>
        /// Every write here returns a result built from its counts even under an unacknowledged
        /// write concern, whereas the legacy driver's write methods return null in that case.
        /// </summary>
        protected static WriteConcernResult Result(long n, bool updatedExisting = false, BsonValue upserted = null)
        {
            var response = new BsonDocument { { "ok", 1 }, { "n", n }, { "updatedExisting", updatedExisting } };
            if (upserted != null)
                response["upserted"] = upserted;
            return new WriteConcernResult(response);
        }

        protected IMongoCollection<BsonDocument> Acknowledged(WriteConcern writeConcern)
        {
            return writeConcern == null ? documents : documents.WithWriteConcern(writeConcern);
        }

        public WriteConcernResult Update(IMongoQuery query, IMongoUpdate update, WriteConcern writeConcern)
        {
            return Update(query, update, new MongoUpdateOptions { WriteConcern = writeConcern });
        }

        /// <summary>
        /// An update with operators changes the first match; one without replaces
        /// the first match. Upsert inserts when nothing matches.
        /// </summary>
        public WriteConcernResult Update(IMongoQuery query, IMongoUpdate update, MongoUpdateOptions options)
        {
            var collection = Acknowledged(options.WriteConcern);
            var filter = query.ToBsonDocument();
            var updateDocument = update.ToBsonDocument();
            bool upsert = (options.Flags & UpdateFlags.Upsert) != 0;
            long matched;
            BsonValue upserted;
            if (updateDocument.ElementCount > 0 && updateDocument.GetElement(0).Name.StartsWith("$"))
            {
                var updateOptions = new UpdateOptions { IsUpsert = upsert };
                var result = collection.UpdateOne(filter, updateDocument, updateOptions);
                matched = result.MatchedCount;
                upserted = result.UpsertedId;
            }
            else
            {
                var result = collection.ReplaceOne(filter, updateDocument, new ReplaceOptions { IsUpsert = upsert });
                matched = result.MatchedCount;
                upserted = result.UpsertedId;
            }
            return Result(upserted != null ? 1 : matched, matched > 0, upserted);
        }

        public WriteConcernResult Remove(IMongoQuery query, WriteConcern writeConcern)
        {
            return Remove(query, RemoveFlags.None, writeConcern);
        }

        public WriteConcernResult Remove(IMongoQuery query, RemoveFlags flags, WriteConcern writeConcern)
        {
            var collection = Acknowledged(writeConcern);
            var result = (flags & RemoveFlags.Single) != 0
                ? collection.DeleteOne(query.ToBsonDocument())
                : collection.DeleteMany(query.ToBsonDocument());
            return Result(result.DeletedCount);
        }

        public WriteConcernResult RemoveAll()
        {
            return Result(documents.DeleteMany(new BsonDocument()).DeletedCount);
        }

        public long Count()
        {
            return documents.Count(new BsonDocument());
        }
    }

    public class MongoCollection<T> : MongoCollection
    {
        private readonly IMongoCollection<T> collection;

        internal MongoCollection(IMongoDatabase database, string collectionName)
            : base(database, collectionName)
        {
            collection = database.GetCollection<T>(collectionName);
        }

        public WriteConcernResult Insert(T entity, WriteConcern writeConcern)
        {
            collection.WithWriteConcern(writeConcern).InsertOne(entity);
            return Result(1);
        }

        /// <summary>
        /// Replaces the document with the entity's _id, or inserts the entity when there is none.
        /// </summary>
        public WriteConcernResult Save(T entity, WriteConcern writeConcern)
        {
            var document = entity.ToBsonDocument();
            if (!document.Contains("_id") || document["_id"].IsBsonNull)
                return Insert(entity, writeConcern);
            var result = collection.WithWriteConcern(writeConcern)
                .ReplaceOne(new BsonDocument("_id", document["_id"]), entity, new ReplaceOptions { IsUpsert = true });
            return Result(1, result.MatchedCount > 0, result.UpsertedId);
        }

        public MongoCursor<T> Find(IMongoQuery query)
        {
            return new MongoCursor<T>(collection, query.ToBsonDocument());
        }

        public MongoCursor<T> FindAll()
        {
            return new MongoCursor<T>(collection, new BsonDocument());
        }

        public T FindOneById(BsonValue id)
        {
            return collection.Find(new BsonDocument("_id", id)).FirstOrDefault();
        }

        public BulkWriteOperation<T> InitializeOrderedBulkOperation()
        {
            return new BulkWriteOperation<T>(collection);
        }

        /// <summary>
        /// Runs createIndexes with the keys and every option the builders set.
        /// </summary>
        public WriteConcernResult CreateIndex(IndexKeysBuilder keys, IndexOptionsBuilder options)
        {
            var keysDocument = keys.ToBsonDocument();
            var index = new BsonDocument("key", keysDocument);
            index.AddRange(options.ToBsonDocument());
            if (!index.Contains("name"))
                index["name"] = string.Join("_", keysDocument.Select(e => e.Name + "_" + e.Value));
            var command = new BsonDocument { { "createIndexes", collection.CollectionNamespace.CollectionName }, { "indexes", new BsonArray { index } } };
            return new WriteConcernResult(database.RunCommand<BsonDocument>(new BsonDocumentCommand<BsonDocument>(command)));
        }

        public WriteConcernResult CreateIndex(params string[] keyNames)
        {
            return CreateIndex(new IndexKeysBuilder().Ascending(keyNames), new IndexOptionsBuilder());
        }
    }

    public class MongoCursor<T> : IEnumerable<T>
    {
        private readonly IMongoCollection<T> collection;
        private readonly BsonDocument filter;
        private int skip;
        private int? limit;

        internal MongoCursor(IMongoCollection<T> collection, BsonDocument filter)
        {
            this.collection = collection;
            this.filter = filter;
        }

        public MongoCursor<T> SetSkip(int skip)
        {
            this.skip = skip;
            return this;
        }

        public MongoCursor<T> SetLimit(int limit)
        {
            this.limit = limit;
            return this;
        }

        /// <summary>
        /// Matches, skip and limit applied.
        /// </summary>
        public long Size()
        {
            return collection.Count(filter, new CountOptions { Skip = skip, Limit = limit });
        }

        /// <summary>
        /// Matches, skip and limit left aside.
        /// </summary>
        public long Count()
        {
            return collection.Count(filter);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return collection.Find(filter).Skip(skip).Limit(limit).ToEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BulkWriteOperation<T>
    {
        private readonly IMongoCollection<T> collection;
        private readonly List<WriteModel<T>> requests = new List<WriteModel<T>>();

        internal BulkWriteOperation(IMongoCollection<T> collection)
        {
            this.collection = collection;
        }

        public BulkWriteRequestBuilder<T> Find(IMongoQuery query)
        {
            return new BulkWriteRequestBuilder<T>(requests, query.ToBsonDocument());
        }

        public BulkWriteResult Execute(WriteConcern writeConcern)
        {
            return collection.WithWriteConcern(writeConcern).BulkWrite(requests, new BulkWriteOptions { IsOrdered = true });
        }
    }

    public class BulkWriteRequestBuilder<T>
    {
        private readonly List<WriteModel<T>> requests;
        private readonly BsonDocument filter;

        internal BulkWriteRequestBuilder(List<WriteModel<T>> requests, BsonDocument filter)
        {
            this.requests = requests;
            this.filter = filter;
        }

        public void RemoveOne()
        {
            requests.Add(new DeleteOneModel<T>(filter));
        }
    }
}
