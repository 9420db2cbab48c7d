// Stand-in for the MongoDB legacy driver API: the server, database and command classes that
// MongoDbHelper calls, each handed on to the served MongoDB.Driver (IMongoDatabase).
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public static class MongoClientExtensions
    {
        public static MongoServer GetServer(this MongoClient client)
        {
            return new MongoServer(client);
        }
    }

    public class MongoServer
    {
        private readonly MongoClient client;

        internal MongoServer(MongoClient client)
        {
            this.client = client;
        }

        public MongoDatabase GetDatabase(string databaseName)
        {
            return new MongoDatabase(client.GetDatabase(databaseName));
        }
    }

    public class CommandDocument : BsonDocument
    {
        public CommandDocument(BsonDocument document)
            : base(document)
        {
        }
    }

    public class CommandResult
    {
        public CommandResult(BsonDocument response)
        {
            Response = response;
        }

        public BsonDocument Response { get; private set; }

        public bool Ok
        {
            get { return Response.GetValue("ok", 0).ToBoolean(); }
        }

        public string ErrorMessage
        {
            get { return Response.GetValue("errmsg", BsonNull.Value).IsString ? Response["errmsg"].AsString : null; }
        }
    }

    public class MongoDatabase
    {
        private readonly IMongoDatabase database;

        internal MongoDatabase(IMongoDatabase database)
        {
            this.database = database;
        }

        public string Name
        {
            get { return database.DatabaseNamespace.DatabaseName; }
        }

        public MongoCollection<T> GetCollection<T>(string collectionName)
        {
            return new MongoCollection<T>(database, collectionName);
        }

        public MongoCollection<BsonDocument> GetCollection(string collectionName)
        {
            return GetCollection<BsonDocument>(collectionName);
        }

        public IEnumerable<string> GetCollectionNames()
        {
            return database.ListCollectionNames().ToList().OrderBy(n => n);
        }

        public bool CollectionExists(string collectionName)
        {
            return GetCollectionNames().Contains(collectionName);
        }

        public CommandResult DropCollection(string collectionName)
        {
            return RunCommand(new CommandDocument(new BsonDocument("drop", collectionName)));
        }

        public CommandResult CreateCollection(string collectionName)
        {
            return RunCommand(new CommandDocument(new BsonDocument("create", collectionName)));
        }

        public CommandResult CreateCollection(string collectionName, IMongoCollectionOptions options)
        {
            var command = new BsonDocument("create", collectionName);
            command.AddRange(options.ToBsonDocument());
            return RunCommand(new CommandDocument(command));
        }

        /// <summary>
        /// A failing command throws the driver's MongoCommandException.
        /// </summary>
        public CommandResult RunCommand(CommandDocument command)
        {
            return new CommandResult(database.RunCommand<BsonDocument>(new BsonDocumentCommand<BsonDocument>(new BsonDocument(command.Elements))));
        }
    }
}
