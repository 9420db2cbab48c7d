// Stand-in for a MongoDB server (and, for moveChunk and split, a router), which these machines
// cannot install. It listens on 127.0.0.1 at the port it is given and keeps databases and
// collections in memory. It speaks the wire protocol's OP_QUERY handshake and OP_MSG, with the
// commands MongoDbHelper's calls send: hello, insert, update, delete, find, count,
// listCollections, listIndexes, create, drop, createIndexes, and moveChunk and split on admin.
// An insert is checked against the collection's validator unless validation is off or warns.
// MongoDB.Bson reads and writes the documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    public class MongoStandInServer : IDisposable
    {
        private class Collection
        {
            public List<BsonDocument> Documents = new List<BsonDocument>();
            public BsonDocument Options = new BsonDocument();
            public List<BsonDocument> Indexes = new List<BsonDocument>();
        }

        private readonly TcpListener listener;
        private readonly object dataLock = new object();
        private readonly Dictionary<string, Dictionary<string, Collection>> databases = new Dictionary<string, Dictionary<string, Collection>>();
        private int connectionId;

        /// <summary>
        /// The moveChunk and split commands it accepted, as a router records them.
        /// </summary>
        public List<BsonDocument> Chunks { get; } = new List<BsonDocument>();

        public int Port { get; private set; }

        public static void Main(string[] args)
        {
            using (var server = new MongoStandInServer(args.Length > 0 ? int.Parse(args[0]) : 27017))
            {
                Console.WriteLine("MongoDB stand-in listening on 127.0.0.1:" + server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public MongoStandInServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        #region Wire protocol
        private void Serve(TcpClient client)
        {
            int id = Interlocked.Increment(ref connectionId);
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] header = ReadExactly(stream, 16);
                        if (header == null)
                            return;
                        int length = BitConverter.ToInt32(header, 0);
                        int requestId = BitConverter.ToInt32(header, 4);
                        int opCode = BitConverter.ToInt32(header, 12);
                        byte[] body = ReadExactly(stream, length - 16);
                        if (opCode == 2004)
                            ServeQuery(stream, requestId, body, id);
                        else if (opCode == 2013)
                            ServeMessage(stream, requestId, body, id);
                        else
                            return;
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private static string ReadCString(byte[] data, ref int position)
        {
            int end = Array.IndexOf(data, (byte)0, position);
            string text = Encoding.UTF8.GetString(data, position, end - position);
            position = end + 1;
            return text;
        }

        private static BsonDocument ReadDocument(byte[] data, ref int position)
        {
            int size = BitConverter.ToInt32(data, position);
            var document = BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(data, position, size));
            position += size;
            return document;
        }

        private static void Write(Stream stream, int responseTo, int opCode, byte[] payload)
        {
            var message = new MemoryStream();
            var writer = new BinaryWriter(message);
            writer.Write(16 + payload.Length);
            writer.Write(0);
            writer.Write(responseTo);
            writer.Write(opCode);
            writer.Write(payload);
            stream.Write(message.ToArray(), 0, (int)message.Length);
        }

        /// <summary>
        /// OP_QUERY, which the driver uses for its first hello: a command on "db.$cmd", answered by OP_REPLY.
        /// </summary>
        private void ServeQuery(Stream stream, int requestId, byte[] body, int connection)
        {
            int position = 4;
            string fullName = ReadCString(body, ref position);
            position += 8;
            BsonDocument query = ReadDocument(body, ref position);
            if (query.Contains("$query"))
                query = query["$query"].AsBsonDocument;
            BsonDocument reply = Run(fullName.Substring(0, fullName.IndexOf('.')), query, connection);
            var payload = new MemoryStream();
            var writer = new BinaryWriter(payload);
            writer.Write(0);
            writer.Write(0L);
            writer.Write(0);
            writer.Write(1);
            writer.Write(reply.ToBson());
            Write(stream, requestId, 1, payload.ToArray());
        }

        /// <summary>
        /// OP_MSG: the body section and any document sequences make the command.
        /// </summary>
        private void ServeMessage(Stream stream, int requestId, byte[] body, int connection)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            int end = body.Length - ((flags & 1) != 0 ? 4 : 0);
            int position = 4;
            BsonDocument command = null;
            var sequences = new List<KeyValuePair<string, BsonArray>>();
            while (position < end)
            {
                byte kind = body[position++];
                if (kind == 0)
                {
                    command = ReadDocument(body, ref position);
                }
                else
                {
                    int sectionEnd = position + BitConverter.ToInt32(body, position);
                    position += 4;
                    string identifier = ReadCString(body, ref position);
                    var documents = new BsonArray();
                    while (position < sectionEnd)
                        documents.Add(ReadDocument(body, ref position));
                    sequences.Add(new KeyValuePair<string, BsonArray>(identifier, documents));
                }
            }
            foreach (var sequence in sequences)
                command[sequence.Key] = sequence.Value;
            BsonDocument reply = Run(command.GetValue("$db", "admin").AsString, command, connection);
            if ((flags & 2) != 0)
                return;
            var payload = new MemoryStream();
            var writer = new BinaryWriter(payload);
            writer.Write(0u);
            writer.Write((byte)0);
            writer.Write(reply.ToBson());
            Write(stream, requestId, 2013, payload.ToArray());
        }
        #endregion

        #region Commands
        private static BsonDocument Error(int code, string codeName, string message)
        {
            return new BsonDocument { { "ok", 0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
        }

        private static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> batch)
        {
            return new BsonDocument
            {
                { "cursor", new BsonDocument { { "firstBatch", new BsonArray(batch) }, { "id", 0L }, { "ns", ns } } },
                { "ok", 1 }
            };
        }

        private Dictionary<string, Collection> Database(string name)
        {
            if (!databases.TryGetValue(name, out var database))
                databases[name] = database = new Dictionary<string, Collection>();
            return database;
        }

        private Collection GetCollection(string db, string name, bool create)
        {
            var database = Database(db);
            if (!database.TryGetValue(name, out var collection) && create)
                database[name] = collection = new Collection();
            return collection;
        }

        private BsonDocument Run(string db, BsonDocument command, int connection)
        {
            string name = command.GetElement(0).Name;
            try
            {
                lock (dataLock)
                    return Run(db, name, command, connection);
            }
            catch (Exception ex)
            {
                return Error(2, "BadValue", ex.Message);
            }
        }

        private BsonDocument Run(string db, string name, BsonDocument command, int connection)
        {
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "connectionId", connection },
                        { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }, { "ok", 1 }
                    };
                case "insert":
                    return Insert(db, command);
                case "update":
                    return Update(db, command);
                case "delete":
                    return Delete(db, command);
                case "find":
                    return Find(db, command);
                case "count":
                    return Count(db, command);
                case "listcollections":
                    return ListCollections(db, command);
                case "listindexes":
                    return ListIndexes(db, command);
                case "create":
                    return Create(db, command);
                case "drop":
                    return Drop(db, command);
                case "createindexes":
                    return CreateIndexes(db, command);
                case "movechunk":
                case "split":
                    return Chunk(db, name, command);
                default:
                    return Error(59, "CommandNotFound", "no such command: '" + name + "'");
            }
        }

        private BsonDocument Insert(string db, BsonDocument command)
        {
            var collection = GetCollection(db, command[0].AsString, true);
            var validator = collection.Options.GetValue("validator", null) as BsonDocument;
            bool validate = validator != null && collection.Options.GetValue("validationLevel", "strict") != "off" && collection.Options.GetValue("validationAction", "error") == "error";
            var writeErrors = new BsonArray();
            int n = 0, index = 0;
            // Every document is tried even after a write error, so the ordered flag is ignored,
            // whereas MongoDB stops an ordered insert (the default) at its first error. Only _id
            // duplicates are refused here: indexes from createIndexes are stored but never
            // enforced, unique or not.
            foreach (BsonDocument document in command["documents"].AsBsonArray)
            {
                if (!document.Contains("_id"))
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                if (collection.Documents.Any(d => Equal(d["_id"], document["_id"])))
                    writeErrors.Add(new BsonDocument { { "index", index }, { "code", 11000 }, { "errmsg", "E11000 duplicate key error collection: " + db + "." + command[0].AsString + " index: _id_ dup key: { _id: " + document["_id"].ToJson() + " }" } });
                else if (validate && !Matches(document, validator))
                    writeErrors.Add(new BsonDocument { { "index", index }, { "code", 121 }, { "errmsg", "Document failed validation" } });
                else
                {
                    collection.Documents.Add(document);
                    n++;
                }
                index++;
            }
            var reply = new BsonDocument { { "n", n }, { "ok", 1 } };
            if (writeErrors.Count > 0)
                reply["writeErrors"] = writeErrors;
            return reply;
        }

        private BsonDocument Update(string db, BsonDocument command)
        {
            var collection = GetCollection(db, command[0].AsString, true);
            int n = 0, modified = 0, index = 0;
            var upserted = new BsonArray();
            foreach (BsonDocument update in command["updates"].AsBsonArray)
            {
                BsonDocument filter = update["q"].AsBsonDocument;
                BsonDocument change = update["u"].AsBsonDocument;
                // Take(1) updates at most one document per statement whatever its multi flag says,
                // whereas MongoDB updates every match when multi is true. Updates are also never
                // checked against the collection's validator.
                var matches = collection.Documents.Where(d => Matches(d, filter)).Take(1).ToList();
                foreach (var document in matches)
                {
                    string before = document.ToJson();
                    ApplyUpdate(document, change);
                    if (document.ToJson() != before)
                        modified++;
                }
                n += matches.Count;
                if (matches.Count == 0 && update.GetValue("upsert", false).ToBoolean())
                {
                    var document = new BsonDocument();
                    CopyEqualities(filter, document);
                    ApplyUpdate(document, change);
                    if (!document.Contains("_id"))
                        document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    collection.Documents.Add(document);
                    upserted.Add(new BsonDocument { { "index", index }, { "_id", document["_id"] } });
                    n++;
                }
                index++;
            }
            var reply = new BsonDocument { { "n", n }, { "nModified", modified }, { "ok", 1 } };
            if (upserted.Count > 0)
                reply["upserted"] = upserted;
            return reply;
        }

        private BsonDocument Delete(string db, BsonDocument command)
        {
            var collection = GetCollection(db, command[0].AsString, false);
            int n = 0;
            foreach (BsonDocument delete in command["deletes"].AsBsonArray)
            {
                if (collection == null)
                    break;
                var matches = collection.Documents.Where(d => Matches(d, delete["q"].AsBsonDocument)).ToList();
                if (delete.GetValue("limit", 0).ToInt32() == 1)
                    matches = matches.Take(1).ToList();
                foreach (var document in matches)
                    collection.Documents.Remove(document);
                n += matches.Count;
            }
            return new BsonDocument { { "n", n }, { "ok", 1 } };
        }

        private IEnumerable<BsonDocument> Query(string db, string name, BsonDocument filter, BsonDocument sort, int skip, int limit)
        {
            var collection = GetCollection(db, name, false);
            IEnumerable<BsonDocument> documents = collection == null ? new List<BsonDocument>() : collection.Documents.Where(d => Matches(d, filter ?? new BsonDocument()));
            if (sort != null && sort.ElementCount > 0)
                documents = documents.OrderBy(d => d, Comparer<BsonDocument>.Create((a, b) => CompareBySort(a, b, sort)));
            documents = documents.Skip(skip);
            if (limit > 0)
                documents = documents.Take(limit);
            return documents.ToList();
        }

        private BsonDocument Find(string db, BsonDocument command)
        {
            string name = command[0].AsString;
            var documents = Query(db, name, command.GetValue("filter", null) as BsonDocument, command.GetValue("sort", null) as BsonDocument,
                command.GetValue("skip", 0).ToInt32(), Math.Abs(command.GetValue("limit", 0).ToInt32()));
            var projection = command.GetValue("projection", null) as BsonDocument;
            // Every match comes back in firstBatch with cursor id 0, so batchSize is ignored and
            // the driver never sends getMore, which Run would answer with CommandNotFound.
            return Cursor(db + "." + name, documents.Select(d => Project(d, projection)));
        }

        private BsonDocument Count(string db, BsonDocument command)
        {
            var documents = Query(db, command[0].AsString, command.GetValue("query", null) as BsonDocument, null,
                command.GetValue("skip", 0).ToInt32(), Math.Abs(command.GetValue("limit", 0).ToInt32()));
            return new BsonDocument { { "n", documents.Count() }, { "ok", 1 } };
        }

        private BsonDocument ListCollections(string db, BsonDocument command)
        {
            var filter = command.GetValue("filter", null) as BsonDocument ?? new BsonDocument();
            var collections = Database(db).OrderBy(c => c.Key)
                .Select(c => new BsonDocument { { "name", c.Key }, { "type", "collection" }, { "options", c.Value.Options }, { "info", new BsonDocument("readOnly", false) } })
                .Where(c => Matches(c, filter));
            return Cursor(db + ".$cmd.listCollections", collections);
        }

        private BsonDocument ListIndexes(string db, BsonDocument command)
        {
            string name = command[0].AsString;
            var collection = GetCollection(db, name, false);
            if (collection == null)
                return Error(26, "NamespaceNotFound", "ns does not exist: " + db + "." + name);
            var indexes = new[] { new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } } }.Concat(collection.Indexes);
            return Cursor(db + "." + name, indexes);
        }

        private BsonDocument Create(string db, BsonDocument command)
        {
            string name = command[0].AsString;
            if (GetCollection(db, name, false) != null)
                return Error(48, "NamespaceExists", "Collection already exists. NS: " + db + "." + name);
            var collection = GetCollection(db, name, true);
            foreach (var option in command.Skip(1).Where(e => !e.Name.StartsWith("$") && e.Name != "lsid" && e.Name != "writeConcern"))
                collection.Options[option.Name] = option.Value;
            return new BsonDocument("ok", 1);
        }

        private BsonDocument Drop(string db, BsonDocument command)
        {
            string name = command[0].AsString;
            var collection = GetCollection(db, name, false);
            if (collection == null)
                return Error(26, "NamespaceNotFound", "ns not found");
            Database(db).Remove(name);
            return new BsonDocument { { "ns", db + "." + name }, { "nIndexesWas", collection.Indexes.Count + 1 }, { "ok", 1 } };
        }

        private BsonDocument CreateIndexes(string db, BsonDocument command)
        {
            string name = command[0].AsString;
            bool created = GetCollection(db, name, false) == null;
            var collection = GetCollection(db, name, true);
            int before = collection.Indexes.Count + 1;
            foreach (BsonDocument index in command["indexes"].AsBsonArray)
            {
                if (collection.Indexes.All(i => i["name"] != index["name"]))
                {
                    var spec = new BsonDocument("v", 2);
                    spec.AddRange(index);
                    collection.Indexes.Add(spec);
                }
            }
            return new BsonDocument { { "createdCollectionAutomatically", created }, { "numIndexesBefore", before }, { "numIndexesAfter", collection.Indexes.Count + 1 }, { "ok", 1 } };
        }

        /// <summary>
        /// moveChunk and split on admin: recorded for a namespace it holds, an error for any other.
        /// </summary>
        private BsonDocument Chunk(string db, string name, BsonDocument command)
        {
            if (db != "admin")
                return Error(13, "Unauthorized", name + " may only be run against the admin database.");
            string ns = command[0].AsString;
            int dot = ns.IndexOf('.');
            if (dot < 0 || GetCollection(ns.Substring(0, dot), ns.Substring(dot + 1), false) == null)
                return Error(26, "NamespaceNotFound", "ns not found: " + ns);
            var record = new BsonDocument(command.Where(e => !e.Name.StartsWith("$") && e.Name != "lsid"));
            Chunks.Add(record);
            return new BsonDocument("ok", 1);
        }
        #endregion

        #region Documents
        private static BsonValue GetPath(BsonDocument document, string path)
        {
            BsonValue current = document;
            foreach (string part in path.Split('.'))
            {
                if (current is BsonDocument doc && doc.Contains(part))
                    current = doc[part];
                else if (current is BsonArray array && int.TryParse(part, out int i) && i < array.Count)
                    current = array[i];
                else
                    return null;
            }
            return current;
        }

        private static void SetPath(BsonDocument document, string path, BsonValue value)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!document.Contains(parts[i]) || !document[parts[i]].IsBsonDocument)
                    document[parts[i]] = new BsonDocument();
                document = document[parts[i]].AsBsonDocument;
            }
            document[parts[parts.Length - 1]] = value;
        }

        private static bool Equal(BsonValue a, BsonValue b)
        {
            if (a == null)
                return b.IsBsonNull;
            if (a.IsNumeric && b.IsNumeric)
                return a.ToDecimal() == b.ToDecimal();
            if (a is BsonArray array && !b.IsBsonArray)
                return array.Any(v => Equal(v, b));
            return a.Equals(b);
        }

        private static bool Comparable(BsonValue a, BsonValue b)
        {
            return a != null && ((a.IsNumeric && b.IsNumeric) || a.BsonType == b.BsonType);
        }

        private static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (var element in filter)
            {
                switch (element.Name)
                {
                    case "$and":
                        if (!element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument))) return false;
                        continue;
                    case "$or":
                        if (!element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument))) return false;
                        continue;
                    case "$nor":
                        if (element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument))) return false;
                        continue;
                }
                BsonValue value = GetPath(document, element.Name);
                if (element.Value is BsonDocument condition && condition.ElementCount > 0 && condition.GetElement(0).Name.StartsWith("$"))
                {
                    if (!condition.All(c => MatchesOperator(value, c.Name, c.Value, condition))) return false;
                }
                else if (!Equal(value, element.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool MatchesOperator(BsonValue value, string op, BsonValue argument, BsonDocument condition)
        {
            switch (op)
            {
                case "$eq": return Equal(value, argument);
                case "$ne": return !Equal(value, argument);
                // The range operators need comparable types here, so unlike MongoDB they never
                // match an array field through one of its elements; only $eq, $ne, $in and $nin
                // look inside arrays, through Equal.
                case "$gt": return Comparable(value, argument) && value.CompareTo(argument) > 0;
                case "$gte": return Comparable(value, argument) && value.CompareTo(argument) >= 0;
                case "$lt": return Comparable(value, argument) && value.CompareTo(argument) < 0;
                case "$lte": return Comparable(value, argument) && value.CompareTo(argument) <= 0;
                case "$in": return argument.AsBsonArray.Any(a => Equal(value, a));
                case "$nin": return !argument.AsBsonArray.Any(a => Equal(value, a));
                case "$exists": return (value != null) == argument.ToBoolean();
                case "$not": return !argument.AsBsonDocument.All(c => MatchesOperator(value, c.Name, c.Value, argument.AsBsonDocument));
                case "$options": return true;
                case "$regex":
                    string pattern = argument.IsBsonRegularExpression ? argument.AsBsonRegularExpression.Pattern : argument.AsString;
                    string options = argument.IsBsonRegularExpression ? argument.AsBsonRegularExpression.Options : condition.GetValue("$options", "").AsString;
                    return value != null && value.IsString && Regex.IsMatch(value.AsString, pattern, options.Contains("i") ? RegexOptions.IgnoreCase : RegexOptions.None);
                // Operators not listed here, such as $elemMatch, $size or $type, throw, and Run
                // then turns the whole command into a BadValue error with code 2 rather than
                // MongoDB's own error.
                default: throw new NotSupportedException("unknown operator: " + op);
            }
        }

        private static int CompareBySort(BsonDocument a, BsonDocument b, BsonDocument sort)
        {
            foreach (var element in sort)
            {
                int result = (GetPath(a, element.Name) ?? BsonNull.Value).CompareTo(GetPath(b, element.Name) ?? BsonNull.Value);
                if (result != 0)
                    return element.Value.ToInt32() < 0 ? -result : result;
            }
            return 0;
        }

        private static BsonDocument Project(BsonDocument document, BsonDocument projection)
        {
            if (projection == null || projection.ElementCount == 0)
                return document;
            var result = document.DeepClone().AsBsonDocument;
            // Every field named in the projection is removed whether its value is 1 or 0, while
            // MongoDB treats 1 as an inclusion that keeps only the named fields and _id.
            foreach (var element in projection)
                result.Remove(element.Name);
            return result;
        }

        private static void CopyEqualities(BsonDocument filter, BsonDocument document)
        {
            foreach (var element in filter)
            {
                if (element.Name == "$and")
                    foreach (BsonDocument part in element.Value.AsBsonArray)
                        CopyEqualities(part, document);
                else if (!element.Name.StartsWith("$") && !(element.Value is BsonDocument condition && condition.ElementCount > 0 && condition.GetElement(0).Name.StartsWith("$")))
                    SetPath(document, element.Name, element.Value);
                else if (element.Value is BsonDocument eq && eq.Contains("$eq"))
                    SetPath(document, element.Name, eq["$eq"]);
            }
        }

        private static void ApplyUpdate(BsonDocument document, BsonDocument update)
        {
            if (update.ElementCount == 0 || !update.GetElement(0).Name.StartsWith("$"))
            {
                BsonValue id = document.GetValue("_id", null);
                document.Clear();
                if (id != null)
                    document["_id"] = id;
                foreach (var element in update)
                    document[element.Name] = element.Value;
                return;
            }
            foreach (var op in update)
            {
                foreach (var field in op.Value.AsBsonDocument)
                {
                    // Only $set is handled; MongoDB's other update operators such as $inc, $unset
                    // or $push throw here, and the command fails with BadValue.
                    switch (op.Name)
                    {
                        case "$set":
                            SetPath(document, field.Name, field.Value);
                            break;
                        default:
                            throw new NotSupportedException("unknown update operator: " + op.Name);
                    }
                }
            }
        }
        #endregion
    }
}
