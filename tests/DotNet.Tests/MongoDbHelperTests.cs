/*
 * Exercises MongoDbHelper against a server object that each test instance creates, since xUnit
 * constructs the class anew for every test. Each test writes to its own collection named with a
 * GUID, so counts start at zero and tests never see each other's documents. The constructor builds
 * the connection string from the server's port and binds a helper to the Shop database, and
 * Dispose stops the server. NewBill and Where build documents and single equality queries, while
 * Direct opens a raw driver database to check results without the helper. The split test writes a
 * JSON layout, points MongoSpliteConfig at it and clears the setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNet.Utilities;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using MongoServer;
using Xunit;

namespace DotNet.Tests
{
    public class MongoDbHelperTests : IDisposable
    {
        /// <summary>
        /// Document shape for every test; under the driver's default conventions the Id property
        /// maps to _id, so FindEntityById and Query.EQ("_id", ...) find bills by these string ids.
        /// </summary>
        public class Bill
        {
            public string Id { get; set; }
            public int CompanyId { get; set; }
            public string Name { get; set; }
            public int Amount { get; set; }
            /// <summary>
            /// NewBill always fills this with a one-item list, which gives FirstOrDefaultExculdList
            /// a list field to leave out.
            /// </summary>
            public List<string> ScanRecList { get; set; }
        }

        private readonly MongoStandInServer server = new MongoStandInServer(0);
        private readonly string connection;
        private readonly MongoDbHelper helper;
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) makes the collection name unique per
        /// test, so GetCollectionRecordCount reflects only this test's writes.
        /// </summary>
        private readonly string table = "Bill" + Guid.NewGuid().ToString("N");

        public MongoDbHelperTests()
        {
            // The split-layout test injects this same string into its JSON, so the split databases
            // live on the same server.
            connection = "mongodb://127.0.0.1:" + server.Port;
            helper = new MongoDbHelper(connection, "Shop");
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Name is derived from the id, e.g. NewBill("1", 7, 10) gives Name "bill 1", CompanyId 7,
        /// Amount 10; amount defaults to 0.
        /// </summary>
        private static Bill NewBill(string id, int companyId, int amount = 0)
        {
            return new Bill { Id = id, CompanyId = companyId, Name = "bill " + id, Amount = amount, ScanRecList = new List<string> { "scan" } };
        }

        /// <summary>
        /// Wraps a single Query.EQ in a list, the form the helper's list-based overloads take.
        /// </summary>
        private static List<IMongoQuery> Where(string name, BsonValue value)
        {
            return new List<IMongoQuery> { Query.EQ(name, value) };
        }

        /// <summary>
        /// A fresh MongoClient bypasses the helper so collection options and index listings are
        /// read as the server reports them.
        /// </summary>
        private IMongoDatabase Direct(string db = "Shop")
        {
            return new MongoClient(connection).GetDatabase(db);
        }

        [Fact]
        public void InsertAndReadBack()
        {
            // Both insert forms store their bill; the last assertion shows that Insert surfaces a
            // MongoWriteException on a repeated _id rather than overwriting it.
            helper.Insert(table, NewBill("1", 7, 10));
            helper.SafeInsert(table, NewBill("2", 8, 20));
            Assert.Equal("bill 1", helper.FindEntityById<Bill>(table, "1").Name);
            Assert.Equal("2", helper.FirstOrDefault<Bill>(table, Where("CompanyId", 8)).Id);
            // No bill has CompanyId 9, so FirstOrDefault gives null instead of throwing.
            Assert.Null(helper.FirstOrDefault<Bill>(table, Where("CompanyId", 9)));
            Assert.True(helper.Exists<Bill>(table, Where("Amount", 20)));
            Assert.True(helper.Exists<Bill>(table, "CompanyId", 7));
            // Matching is by BSON type as well as value: CompanyId is stored as an int, so the
            // string "7" matches nothing.
            Assert.False(helper.Exists<Bill>(table, "CompanyId", "7"));
            Assert.Equal(2, helper.GetCollectionRecordCount(table));
            Assert.Throws<MongoWriteException>(() => helper.Insert(table, NewBill("1", 7)));
        }

        [Fact]
        public void SaveUpdateAndUpsert()
        {
            // Save replaces by _id: the second Save with id "1" turns Amount 10 into 11, and the
            // count stays at 1.
            helper.Save(table, NewBill("1", 7, 10));
            var saved = NewBill("1", 7, 11);
            helper.Save(table, saved);
            Assert.Equal(11, helper.FindEntityById<Bill>(table, "1").Amount);
            Assert.Equal(1, helper.GetCollectionRecordCount(table));

            // No document has _id "9", so this upsert inserts one and UpdatedExisting is false;
            // the next call finds it, reports true and leaves Amount 91, which is checked at the
            // end.
            var upsert = helper.UpdateOrInsert<Bill>(table, Query.EQ("_id", "9"), Update.Set("Amount", 90).Set("CompanyId", 3));
            Assert.False(upsert.UpdatedExisting);
            Assert.Equal(90, helper.FindEntityById<Bill>(table, "9").Amount);
            Assert.True(helper.UpdateOrInsert<Bill>(table, Query.EQ("_id", "9"), Update.Set("Amount", 91)).UpdatedExisting);

            // Only bill 1 has CompanyId 7, so one document is affected; a query matching nothing
            // reports zero and does not throw.
            var update = helper.Update<Bill>(table, Query.EQ("CompanyId", 7), Update.Set("Name", "renamed"));
            Assert.Equal(1, update.DocumentsAffected);
            Assert.Equal("renamed", helper.FindEntityById<Bill>(table, "1").Name);
            Assert.Equal(0, helper.Update<Bill>(table, Query.EQ("CompanyId", 99), Update.Set("Name", "x")).DocumentsAffected);
            Assert.Equal(91, helper.FindEntityById<Bill>(table, "9").Amount);
        }

        [Fact]
        public void RemoveTheFirstMatchOrAllAndRemoveAll()
        {
            helper.BulkWrite(table, new List<Bill> { NewBill("1", 7), NewBill("2", 7), NewBill("3", 7), NewBill("4", 8) });
            // Of three CompanyId 7 bills, removeOne deletes just one; the plain Remove then takes
            // the other two, leaving only the CompanyId 8 bill.
            Assert.Equal(1, helper.Remove(table, Where("CompanyId", 7), removeOne: true).DocumentsAffected);
            Assert.Equal(2, helper.Remove(table, Where("CompanyId", 7)).DocumentsAffected);
            Assert.Equal(1, helper.GetCollectionRecordCount(table));
            // RemoveAll empties the collection, but GetTableNames still lists the collection
            // afterwards.
            Assert.Equal(1, helper.RemoveAll(table).DocumentsAffected);
            Assert.Equal(0, helper.GetCollectionRecordCount(table));
            Assert.Contains(table, helper.GetTableNames());
        }

        [Fact]
        public void GetListByQueriesFilterAndExpressionPaged()
        {
            // Ids 1 to 7 get CompanyId i % 2 and Amount i, so odd ids 1, 3, 5 and 7 belong to
            // company 1 and even ids 2, 4 and 6 to company 0.
            var bulk = helper.BulkWrite(table, Enumerable.Range(1, 7).Select(i => NewBill(i.ToString(), i % 2, i)).ToList());
            Assert.Equal(7, bulk.InsertedCount);
            Assert.Equal(new[] { "1", "3", "5", "7" }, helper.GetList<Bill>(table, Where("CompanyId", 1)).Select(b => b.Id));
            // With the arguments 2, 2, the four company-1 matches give ids 5 and 7, the third and
            // fourth in insertion order.
            Assert.Equal(new[] { "5", "7" }, helper.GetList<Bill>(table, Where("CompanyId", 1), 2, 2).Select(b => b.Id));
            // A null query list applies no filter, so all seven come back; the cast only selects
            // the overload.
            Assert.Equal(7, helper.GetList<Bill>(table, (List<IMongoQuery>)null).Count);
            // A typed driver filter Amount >= 6 matches ids 6 and 7.
            Assert.Equal(new[] { "6", "7" }, helper.GetList<Bill>(table, Builders<Bill>.Filter.Gte(b => b.Amount, 6)).Select(b => b.Id));
            // A null filter with 2, 2 also picks the third and fourth of all bills, ids 3 and 4.
            Assert.Equal(new[] { "3", "4" }, helper.GetList<Bill>(table, (FilterDefinition<Bill>)null, 2, 2).Select(b => b.Id));
            // CompanyId 0 selects the even ids 2, 4 and 6, and Amount < 6 drops 6.
            Assert.Equal(new[] { "2", "4" }, helper.GetList<Bill>(table, b => b.CompanyId == 0 && b.Amount < 6).Select(b => b.Id));
            Assert.Equal(7, helper.GetList<Bill>(table, (System.Linq.Expressions.Expression<Func<Bill, bool>>)null).Count);
        }

        [Fact]
        public void MaxAndMinGiveTheWholeDocument()
        {
            // With amounts 5, 50 and -3, Max and Min return whole documents b and c rather than
            // bare amounts.
            helper.BulkWrite(table, new List<Bill> { NewBill("a", 1, 5), NewBill("b", 1, 50), NewBill("c", 1, -3) });
            Assert.Equal("b", helper.Max<Bill>(table, "Amount").Id);
            Assert.Equal("c", helper.Min<Bill>(table, "Amount").Id);
            // An empty collection makes Max return null.
            Assert.Null(helper.Max<Bill>("Empty" + table, "Amount"));
        }

        [Fact]
        public void BulkWriteModelsAndDeleteById()
        {
            var models = new WriteModel<Bill>[] { new InsertOneModel<Bill>(NewBill("1", 1)), new InsertOneModel<Bill>(NewBill("2", 1)), new InsertOneModel<Bill>(NewBill("3", 1)) };
            Assert.Equal(3, helper.BulkWrite(table, models).InsertedCount);
            // Three bills are passed but only two are stored, so DeletedCount is 2; an empty list
            // makes Delete return null instead of a result.
            var deleted = helper.Delete(table, new List<Bill> { NewBill("1", 1), NewBill("3", 1), NewBill("missing", 1) });
            Assert.Equal(2, deleted.DeletedCount);
            Assert.Equal(new[] { "2" }, helper.GetList<Bill>(table, (List<IMongoQuery>)null).Select(b => b.Id));
            Assert.Null(helper.Delete(table, new List<Bill>()));
        }

        [Fact]
        public void FirstOrDefaultExculdListLeavesTheListsOutAndRejectsABlankBillCode()
        {
            helper.Insert(table, NewBill("1", 7, 10));
            // Returns a raw BsonDocument without the list-typed ScanRecList; a whitespace-only
            // code is rejected with ArgumentNullException.
            BsonDocument header = helper.FirstOrDefaultExculdList<Bill>(table, "1");
            Assert.Equal("bill 1", header["Name"].AsString);
            Assert.False(header.Contains("ScanRecList"));
            Assert.Throws<ArgumentNullException>(() => helper.FirstOrDefaultExculdList<Bill>(table, " "));
        }

        [Fact]
        public void CreateTableAndIndexesAsTheServerListsThem()
        {
            Assert.True(helper.CreateTable(table).Ok);
            Assert.True(helper.CreateTable("Shop", "Capped" + table, capped: true, maxDocs: 10, maxSize: 4096).Ok);
            helper.Insert("Capped" + table, NewBill("1", 1));
            // Creating the capped collection again with maxDocs 20 succeeds after an insert; the
            // listed options show max 20 and the count is 0, so the inserted bill is gone after
            // the second create.
            Assert.True(helper.CreateTable("Shop", "Capped" + table, capped: true, maxDocs: 20, maxSize: 4096).Ok);
            var options = Direct().ListCollections(new ListCollectionsOptions { Filter = new BsonDocument("name", "Capped" + table) }).Single()["options"].AsBsonDocument;
            Assert.True(options["capped"].AsBoolean);
            Assert.Equal(20, options["max"].ToInt64());
            Assert.Equal(0, helper.GetCollectionRecordCount("Capped" + table));
            // The validator requires Amount >= 0 under strict validation, so the insert with -5 is
            // refused with MongoWriteException.
            Assert.True(helper.CreateTable("Shop", "Valid" + table, validator: "{ Amount: { $gte: 0 } }", dvl: DocumentValidationLevel.Strict).Ok);
            helper.Insert("Valid" + table, NewBill("1", 1, 5));
            Assert.Throws<MongoWriteException>(() => helper.Insert("Valid" + table, NewBill("2", 1, -5)));

            // The single-field form gets the server's default name Name_1. The named form takes
            // ascending fields and then descending fields, and the stored key lists CompanyId -1
            // before Name 1.
            helper.CreateIndex(table, "Name");
            helper.CreateIndex(table, "ix_company", new[] { "Name" }, new[] { "CompanyId" }, timeToLive: TimeSpan.FromHours(1));
            var indexes = Direct().GetCollection<BsonDocument>(table).Indexes.List().ToList();
            Assert.Equal(new[] { "_id_", "Name_1", "ix_company" }, indexes.Select(i => i["name"].AsString));
            Assert.Equal(new BsonDocument { { "CompanyId", -1 }, { "Name", 1 } }, indexes[2]["key"]);
            // A one-hour TTL shows up as 3600 expireAfterSeconds, and the index is not unique.
            Assert.Equal(3600, indexes[2]["expireAfterSeconds"].ToInt64());
            Assert.False(indexes[2]["unique"].AsBoolean);
        }

        [Fact]
        public void MoveChunkAndSplitChunkOnANamespaceTheRouterHolds()
        {
            helper.Insert(table, NewBill("1", 1));
            // Both commands succeed and the server records them in Chunks: entry 0 is the move
            // with its target shard, entry 1 the split with its middle key. An unknown namespace
            // fails with MongoCommandException.
            Assert.True(helper.MoveChunk("Shop." + table, "CompanyId", "1", "shard0001").Ok);
            Assert.True(helper.SplitChunk("Shop." + table, "CompanyId", "500").Ok);
            Assert.Equal("shard0001", server.Chunks[0]["to"].AsString);
            Assert.Equal(new BsonDocument("CompanyId", "500"), server.Chunks[1]["middle"]);
            Assert.Throws<MongoCommandException>(() => helper.MoveChunk("Shop.Missing", "CompanyId", "1", "shard0001"));
        }

        [Fact]
        public void SplitCallsRouteByTheSplitFieldAndFanOut()
        {
            // The layout splits Express by CompanyId into Express_0 (0 to 999) and Express_1 (1000
            // to 1999). Table Bill maps to Bill_0 (0 to 499) and Bill_1 (500 to 999) in Express_0,
            // and to Bill_2 (1000 to 1999) in Express_1. Single quotes become double quotes and
            // CONN becomes the live connection string.
            string layout = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(layout, ("{'Databases':[{'DbName':'Express','SpliteField':'CompanyId','Ranges':["
                + "{'Min':0,'Max':999,'SpliteDbName':'Express_0','ConnStr':'CONN'},{'Min':1000,'Max':1999,'SpliteDbName':'Express_1','ConnStr':'CONN'}],"
                + "'Tables':[{'TableName':'Bill','Ranges':[{'SpliteDbName':'Express_0','Min':0,'Max':499,'SpliteTableName':'Bill_0'},"
                + "{'SpliteDbName':'Express_0','Min':500,'Max':999,'SpliteTableName':'Bill_1'},{'SpliteDbName':'Express_1','Min':1000,'Max':1999,'SpliteTableName':'Bill_2'}]}]}]}")
                .Replace('\'', '"').Replace("CONN", connection));
            TestSettings.Set("MongoSpliteConfig", layout);
            try
            {
                var express = new MongoDbHelper(connection, "Express");
                // With split set, the bill's CompanyId picks the target: 100 lands in
                // Express_0.Bill_0, 600 in Express_0.Bill_1, and 1500 and 1600 in
                // Express_1.Bill_2, as the direct reads below confirm.
                express.Insert("Bill", NewBill("a", 100), true);
                express.Insert("Bill", NewBill("b", 600), true);
                express.BulkWrite("Bill", new List<Bill> { NewBill("c", 1500), NewBill("d", 1600) }, true);
                Assert.Equal(new[] { "a" }, new MongoDbHelper(connection, "Express_0").GetList<Bill>("Bill_0", (List<IMongoQuery>)null).Select(b => b.Id));
                Assert.Equal(new[] { "b" }, new MongoDbHelper(connection, "Express_0").GetList<Bill>("Bill_1", (List<IMongoQuery>)null).Select(b => b.Id));
                Assert.Equal(new[] { "c", "d" }, new MongoDbHelper(connection, "Express_1").GetList<Bill>("Bill_2", (List<IMongoQuery>)null).Select(b => b.Id).OrderBy(i => i));

                // The split value decides which table is searched: "600" routes to Bill_1, where b
                // lives, while "100" routes to Bill_0 and finds nothing.
                Assert.Equal("b", express.FindEntityById<Bill>("Bill", "b", true, "600").Id);
                Assert.Null(express.FindEntityById<Bill>("Bill", "b", true, "100"));
                // Without a split value, the read fans out over every range table and merges the
                // results; the test sorts them because their merged order is not checked.
                Assert.Equal(new[] { "a", "b", "c", "d" }, express.GetList<Bill>("Bill", (List<IMongoQuery>)null, split: true).Select(b => b.Id).OrderBy(i => i));
                Assert.Equal(new[] { "c", "d" }, express.GetList<Bill>("Bill", b => b.CompanyId > 1000, split: true).Select(b => b.Id).OrderBy(i => i));
                // d is routed by its CompanyId 1600 to Bill_2 and deleted; afterwards a read
                // limited to split value "1500" sees only c.
                Assert.Equal(1, express.Delete("Bill", new List<Bill> { NewBill("d", 1600) }, true).DeletedCount);
                Assert.Equal(new[] { "c" }, express.GetList<Bill>("Bill", (FilterDefinition<Bill>)null, split: true, splitFieldValue: "1500").Select(b => b.Id));

                // A split update given no split field value throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => express.Update<Bill>("Bill", Query.EQ("_id", "a"), Update.Set("Amount", 1), true));
                // helper is bound to Shop, which the layout does not describe, so its split read
                // throws exactly Exception, the type xUnit's Throws requires.
                Assert.Throws<Exception>(() => helper.GetList<Bill>("Bill", (List<IMongoQuery>)null, split: true));
            }
            finally
            {
                // Cleared in finally so later tests run without a split layout even when an
                // assertion here fails.
                TestSettings.Set("MongoSpliteConfig", null);
            }
        }

        [Fact]
        public void FirstOrDefaultWithNoQueriesGivesDefault()
        {
            helper.Insert(table, NewBill("1", 7));
            // An empty query list gives null even though a bill exists, and a null list makes
            // Exists false, unlike GetList, where a null list returns everything.
            Assert.Null(helper.FirstOrDefault<Bill>(table, new List<IMongoQuery>()));
            Assert.False(helper.Exists<Bill>(table, (List<IMongoQuery>)null));
        }
    }
}
