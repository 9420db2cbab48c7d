// Stand-in for the MongoDB legacy driver API: the query, update, collection-option and index
// builders MongoDbHelper calls. Each builds the BSON document the server reads.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public interface IMongoQuery
    {
        BsonDocument ToBsonDocument();
    }

    public interface IMongoUpdate
    {
        BsonDocument ToBsonDocument();
    }

    public interface IMongoCollectionOptions
    {
        BsonDocument ToBsonDocument();
    }
}

namespace MongoDB.Driver.Builders
{
    public class QueryDocument : IMongoQuery
    {
        private readonly BsonDocument document;

        public QueryDocument(BsonDocument document)
        {
            this.document = document;
        }

        public BsonDocument ToBsonDocument()
        {
            return document;
        }
    }

    public static class Query
    {
        public static IMongoQuery EQ(string name, BsonValue value)
        {
            return new QueryDocument(new BsonDocument(name, value));
        }

        public static IMongoQuery And(params IMongoQuery[] queries)
        {
            return And((IEnumerable<IMongoQuery>)queries);
        }

        public static IMongoQuery And(IEnumerable<IMongoQuery> queries)
        {
            var list = queries.Select(q => q.ToBsonDocument()).ToList();
            // Two or more queries are always wrapped in one $and array here, whereas the legacy
            // driver's Query.And merges the clauses into a single document, such as {a: 1, b: 2},
            // and uses $and only where fields clash; the documents matched are the same.
            return new QueryDocument(list.Count == 1 ? list[0] : new BsonDocument("$and", new BsonArray(list)));
        }
    }

    public class UpdateBuilder : IMongoUpdate
    {
        private readonly BsonDocument document = new BsonDocument();

        public UpdateBuilder Set(string name, BsonValue value)
        {
            if (!document.Contains("$set"))
                document["$set"] = new BsonDocument();
            document["$set"].AsBsonDocument[name] = value;
            return this;
        }

        public BsonDocument ToBsonDocument()
        {
            return document;
        }
    }

    public static class Update
    {
        public static UpdateBuilder Set(string name, BsonValue value)
        {
            return new UpdateBuilder().Set(name, value);
        }
    }

    public class CollectionOptionsBuilder : IMongoCollectionOptions
    {
        private readonly BsonDocument document = new BsonDocument();

        public CollectionOptionsBuilder SetAutoIndexId(bool value) { document["autoIndexId"] = value; return this; }
        public CollectionOptionsBuilder SetCapped(bool value) { document["capped"] = value; return this; }
        public CollectionOptionsBuilder SetMaxDocuments(long value) { document["max"] = value; return this; }
        public CollectionOptionsBuilder SetMaxSize(long value) { document["size"] = value; return this; }
        public CollectionOptionsBuilder SetValidator(IMongoQuery value) { document["validator"] = value.ToBsonDocument(); return this; }
        public CollectionOptionsBuilder SetValidationAction(DocumentValidationAction value) { document["validationAction"] = value.ToString().ToLowerInvariant(); return this; }
        public CollectionOptionsBuilder SetValidationLevel(DocumentValidationLevel value) { document["validationLevel"] = value.ToString().ToLowerInvariant(); return this; }

        public BsonDocument ToBsonDocument()
        {
            return document;
        }
    }

    public class IndexKeysBuilder
    {
        private readonly BsonDocument document = new BsonDocument();

        public IndexKeysBuilder Ascending(params string[] names) { foreach (var name in names) document[name] = 1; return this; }
        public IndexKeysBuilder Descending(params string[] names) { foreach (var name in names) document[name] = -1; return this; }

        public BsonDocument ToBsonDocument()
        {
            return document;
        }
    }

    public class IndexOptionsBuilder
    {
        private readonly BsonDocument document = new BsonDocument();

        public IndexOptionsBuilder SetName(string value) { document["name"] = value; return this; }
        public IndexOptionsBuilder SetBackground(bool value) { document["background"] = value; return this; }
        public IndexOptionsBuilder SetDropDups(bool value) { document["dropDups"] = value; return this; }
        public IndexOptionsBuilder SetUnique(bool value) { document["unique"] = value; return this; }
        public IndexOptionsBuilder SetTimeToLive(TimeSpan value) { document["expireAfterSeconds"] = (long)value.TotalSeconds; return this; }
        public IndexOptionsBuilder SetTextDefaultLanguage(string value) { document["default_language"] = value; return this; }
        public IndexOptionsBuilder SetTextLanguageOverride(string value) { document["language_override"] = value; return this; }

        public BsonDocument ToBsonDocument()
        {
            return document;
        }
    }
}
