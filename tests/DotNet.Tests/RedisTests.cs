/*
 * Runs the ICommonRedisClient surface against the shared redis server. Most tests are theories
 * over the ServiceStack and StackExchange drivers, so both implementations must agree. Others
 * cover what only one driver is tested for, such as transactions, pipelines, geo commands and
 * connection replacement on StackExchange. Every key carries a GUID suffix so tests sharing the
 * server never collide. Client builds a new manager per call, and Connections with WaitFor poll
 * the server's client list to watch connections appear and vanish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNet.Utilities.Base;
using DotNet.Utilities.CommonRedis;
using Xunit;

namespace DotNet.Tests
{
    [Collection("redis")]
    public class RedisTests
    {
        private readonly RedisServer server;

        public RedisTests(RedisServer server)
        {
            this.server = server;
        }

        public class Order
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public decimal Amount { get; set; }
            public DateTime Created { get; set; }
        }

        private ICommonRedisClient Client(RedisClientDriverType driver)
        {
            // A new manager each call, so separate calls give separate clients, which the lock
            // test relies on.
            return new CommonRedisClientManager(server.Host, driver).GetClient();
        }

        private static string Key(string name)
        {
            return name + ":" + Guid.NewGuid().ToString("N");
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void StringsAndCounters(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string key = Key("s"), counter = Key("c");
            client.SetEntry(key, "hello");
            Assert.Equal("hello", client.GetValue(key));
            // The append returns the new length: "hello" plus " x" is 7.
            Assert.Equal(7, client.AppendToValue(key, " x"));
            // Set-if-absent refuses an existing key, with or without an expiry.
            Assert.False(client.SetEntryIfNotExists(key, "other"));
            Assert.False(client.SetEntryIfNotExists(key, "other", TimeSpan.FromMinutes(1)));
            Assert.Equal("hello x", client[key]);
            // The counter starts absent, so adding 5 gives 5 and decrementing gives 4.
            Assert.Equal(5, client.IncrementValueBy(counter, 5));
            Assert.Equal(4, client.DecrementValue(counter));
            Assert.True(client.ExpireEntryIn(counter, TimeSpan.FromMinutes(1)));
            // The lower bound leaves room for time passed since the expiry was set.
            Assert.InRange(client.GetTimeToLive(counter), TimeSpan.FromSeconds(50), TimeSpan.FromMinutes(1));
            Assert.True(client.RemoveEntry(key));
            Assert.False(client.ContainsKey(key));
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void Lists(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string list = Key("l"), other = Key("l");
            client.AddRangeToList(list, new List<string> { "a", "b" });
            client.PrependItemToList(list, "z");
            Assert.Equal(new[] { "z", "a", "b" }, client.GetAllItemsFromList(list));
            // The range keeps its given order at the head, so the list reads 1 to 8 rather than
            // reversed.
            client.PrependRangeToList(other, new List<string> { "1", "2", "3", "4", "5", "6", "7", "8" });
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8" }, client.GetAllItemsFromList(other));
            // With 2, 2 the result is "3" and "4", the third and fourth entries.
            Assert.Equal(new[] { "3", "4" }, client.GetSortedEntryValues(other, 2, 2));
            client.RemoveAllFromList(other);
            // The pop takes the tail ("b") and RemoveStartFromList the head ("z"), leaving one
            // item.
            Assert.Equal("b", client.PopItemFromList(list));
            Assert.Equal("z", client.RemoveStartFromList(list));
            Assert.Equal(1, client.GetListCount(list));
            client.RemoveAllFromList(list);
            Assert.Equal(0, client.GetListCount(list));
            if (driver == RedisClientDriverType.StackExchange)
            {
                // The StackExchange client refuses queue operations with NotSupportedException, so
                // the queue steps below run only for ServiceStack.
                Assert.Throws<NotSupportedException>(() => client.EnqueueItemOnList(other, "first"));
                return;
            }
            client.EnqueueItemOnList(other, "first");
            client.EnqueueItemOnList(other, "second");
            Assert.Equal("first", client.DequeueItemFromList(other));
            Assert.Equal("second", client.BlockingDequeueItemFromList(other, TimeSpan.FromSeconds(1)));
            // On a now empty list the blocking dequeue returns null once 50 ms pass.
            Assert.Null(client.BlockingDequeueItemFromList(other, TimeSpan.FromMilliseconds(50)));
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void Sets(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string a = Key("a"), b = Key("b");
            client.AddRangeToSet(a, new List<string> { "1", "2", "3" });
            client.AddItemToSet(b, "2");
            Assert.True(client.SetContainsItem(a, "3"));
            // The difference a minus b is {1, 3}, and the intersection is {2}.
            Assert.Equal(new HashSet<string> { "1", "3" }, client.GetDifferencesFromSet(a, b));
            Assert.Equal(new HashSet<string> { "2" }, client.GetIntersectFromSets(a, b));
            // Moving "1" from a into b leaves a with 2 and 3.
            client.MoveBetweenSets(a, b, "1");
            Assert.Equal(new HashSet<string> { "1", "2" }, client.GetAllItemsFromSet(b));
            Assert.Equal(2, client.GetSetCount(a));
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void SortedSets(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string set = Key("z");
            client.AddItemToSortedSet(set, "low", 1);
            client.AddItemToSortedSet(set, "mid", 5);
            client.AddItemToSortedSet(set, "high", 9);
            Assert.Equal(new[] { "low", "mid", "high" }, client.GetAllItemsFromSortedSet(set));
            // The trailing 1, null skip the first match, so low is left out and mid and high
            // remain.
            Assert.Equal(new[] { "mid", "high" }, client.GetRangeFromSortedSetByLowestScore(set, 0.0, 10.0, 1, null));
            // The highest-score form returns matches in descending score order.
            Assert.Equal(new[] { "high", "mid" }, client.GetRangeFromSortedSetByHighestScore(set, 2, 10));
            Assert.Equal(new[] { "mid" }, client.GetRangeFromSortedSetByLowestScore(set, 2.0, 6.0));
            // mid goes from 5 to 7, still ranked 1 between low (1) and high (9).
            Assert.Equal(7, client.IncrementItemInSortedSet(set, "mid", 2.0));
            Assert.Equal(1, client.GetItemIndexInSortedSet(set, "mid"));
            Assert.Equal("high", client.PopItemWithHighestScoreFromSortedSet(set));
            Assert.Equal(2, client.GetSortedSetCount(set));

            string words = Key("zw");
            // No score is given, so the client supplies one; the test pins apple's value. The
            // lexical range "a" to "c" returns apple and banana, since "cherry" sorts after "c".
            client.AddItemToSortedSet(words, "apple");
            client.AddItemToSortedSet(words, "banana");
            client.AddItemToSortedSet(words, "cherry");
            Assert.Equal(1634758764, client.GetItemScoreInSortedSet(words, "apple"));
            Assert.Equal(new[] { "apple", "banana" }, client.GetRangeFromSortedSetByLowestScore(words, "a", "c"));
            Assert.Equal(2, client.GetSortedSetCount(words, "a", "c"));
            // A member beginning with a non-ASCII letter sorts after the others.
            client.AddItemToSortedSet(words, "été");
            Assert.Equal("été", client.GetAllItemsFromSortedSet(words).Last());
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void Hashes(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string hash = Key("h");
            // True for a new field; the if-not-exists form then refuses the existing name, and age
            // goes from 30 to 32.
            Assert.True(client.SetEntryInHash(hash, "name", "Li"));
            client.SetRangeInHash(hash, new Dictionary<string, string> { { "age", "30" }, { "city", "Xi'an" } });
            Assert.False(client.SetEntryInHashIfNotExists(hash, "name", "Wang"));
            Assert.Equal(32, client.IncrementValueInHash(hash, "age", 2));
            Assert.Equal("Li", client.GetValueFromHash(hash, "name"));
            Assert.Equal(new Dictionary<string, string> { { "name", "Li" }, { "age", "32" }, { "city", "Xi'an" } }, client.GetAllEntriesFromHash(hash));
            Assert.True(client.RemoveEntryFromHash(hash, "city"));
            Assert.Equal(2, client.GetHashCount(hash));
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void SearchKeys(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string prefix = Key("search");
            client.SetEntry(prefix + ":1", "a");
            client.SetEntry(prefix + ":2", "b");
            client.SetEntry(Key("elsewhere"), "c");
            // Only keys matching the glob pattern come back; sorting removes any dependence on the
            // server's return order.
            Assert.Equal(new[] { prefix + ":1", prefix + ":2" }, client.SearchKeys(prefix + ":*").OrderBy(k => k));
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void LuaByBodyAndBySha(RedisClientDriverType driver)
        {
            var client = Client(driver);
            string key = Key("lua");
            const string body = "redis.call('SET', KEYS[1], ARGV[1]); return redis.call('GET', KEYS[1])";
            Assert.Equal("v1", client.ExecLuaAsString(body, new[] { key }, new[] { "v1" }));
            // #ARGV counts the three arguments.
            Assert.Equal(3, client.ExecLuaAsInt("return #ARGV", "a", "b", "c"));
            Assert.Equal(new List<string> { "x", "y" }, client.ExecLuaAsList("return ARGV", "x", "y"));
            // ServiceStack loads the script and returns its SHA1, while StackExchange computes the
            // SHA1 locally. Both give the same digest, and running by SHA succeeds because the
            // same body already ran by body earlier in this test.
            string sha = driver == RedisClientDriverType.ServiceStack ? client.LoadLuaScript(body) : client.CalculateSha1(body);
            Assert.Equal("18d788194860a281b19910d462b1e96dabf3c984", sha.ToLowerInvariant());
            Assert.Equal("v2", client.ExecLuaShaAsString(sha, new[] { key }, new[] { "v2" }));
            Assert.Equal("v2", client.GetValue(key));
        }

        [Fact]
        public void ALockCannotBeTakenTwiceWhileItIsHeld()
        {
            string key = Key("lock");
            var serviceStack = Client(RedisClientDriverType.ServiceStack);
            // While a ServiceStack lock is held, a second client waiting 200 ms times out with
            // TimeoutException; after release the lock can be taken and freed at once.
            using (serviceStack.AcquireLock(key, TimeSpan.FromSeconds(5)))
            {
                Assert.Throws<TimeoutException>(() => Client(RedisClientDriverType.ServiceStack).AcquireLock(key, TimeSpan.FromMilliseconds(200)));
            }
            Client(RedisClientDriverType.ServiceStack).AcquireLock(key, TimeSpan.FromSeconds(1)).Dispose();

            var stackExchange = Client(RedisClientDriverType.StackExchange);
            string other = Key("lock");
            // The StackExchange lock signals a held key by returning null instead of throwing, and
            // the key can be locked again once the using block releases it.
            using (var held = stackExchange.AcquireLock(other, TimeSpan.FromSeconds(5)))
            {
                Assert.NotNull(held);
                Assert.Null(Client(RedisClientDriverType.StackExchange).AcquireLock(other, TimeSpan.FromSeconds(5)));
            }
            Assert.NotNull(stackExchange.AcquireLock(other, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void PopTransactionRollbackPutsTheItemBackAndCommitDoesNot()
        {
            var client = Client(RedisClientDriverType.StackExchange);
            string queue = Key("queue"), pending = Key("pending");
            client.AddItemToSortedSet(queue, "job1", 10);
            client.AddItemToSortedSet(queue, "job2", 20);

            string item;
            // The pop moves job1 out of the sorted set and records its score "10" in the pending
            // hash. Rollback puts the score back and clears the pending entry, while Commit for
            // job2 leaves it removed and the hash empty.
            using (var transaction = client.PopItemWithLowestScoreFromSortedSet(queue, pending, out item))
            {
                Assert.Equal("job1", item);
                Assert.False(client.SortedSetContainsItem(queue, "job1"));
                Assert.Equal("10", client.GetValueFromHash(pending, "job1"));
                transaction.Rollback();
            }
            Assert.Equal(10, client.GetItemScoreInSortedSet(queue, "job1"));
            Assert.False(client.HashContainsEntry(pending, "job1"));

            using (var transaction = client.PopItemWithHighestScoreFromSortedSet(queue, pending, out item))
            {
                Assert.Equal("job2", item);
                transaction.Commit();
            }
            Assert.False(client.SortedSetContainsItem(queue, "job2"));
            Assert.Equal(0, client.GetHashCount(pending));
            // An empty sorted set yields null instead of a transaction.
            Assert.Null(client.PopItemWithHighestScoreFromSortedSet(Key("empty"), pending, out item));
        }

        [Fact]
        public void PipelineCommandsTakeEffectAndEndWithoutOneThrows()
        {
            var client = Client(RedisClientDriverType.StackExchange);
            string key = Key("p"), hash = Key("ph");
            // Commands inside the pipeline are queued, and ExcePipeline returns their results in
            // order, with null for the missing key. Once the using ends, EndPipeline with no open
            // pipeline throws InvalidOperationException.
            using (client.BeginPipeline())
            {
                client.SetEntry(key, "queued", TimeSpan.FromMinutes(1));
                client.SetEntryInHash(hash, "f", "v");
                client.GetValue(Key("missing"));
                client.GetValue(key);
                Assert.Equal(new object[] { true, true, null, "queued" }, client.ExcePipeline());
            }
            Assert.Equal("queued", client.GetValue(key));
            Assert.Equal("v", client.GetValueFromHash(hash, "f"));
            Assert.Throws<InvalidOperationException>(() => client.EndPipeline());
        }

        [Fact]
        public void GeoAddDistanceAndRadius()
        {
            var client = Client(RedisClientDriverType.StackExchange);
            string key = Key("geo");
            Assert.True(client.GeoAdd(key, 116.397128, 39.916527, "beijing"));
            Assert.True(client.GeoAdd(key, 117.200983, 39.084158, "tianjin"));
            Assert.True(client.GeoAdd(key, 121.473701, 31.230416, "shanghai"));
            Assert.InRange(client.GeoDistance(key, "beijing", "tianjin", false).Value, 100, 130);
            string other = Key("geo");
            client.GeoAdd(other, 117.200983, 39.084158, "tianjin");
            // The two-key overload measures between members held in different keys; it matches the
            // same-key distance exactly and gives null when the second key lacks the member.
            Assert.Equal(client.GeoDistance(key, "beijing", "tianjin").Value, client.GeoDistance(key, "beijing", other, "tianjin").Value, 0);
            Assert.Null(client.GeoDistance(key, "beijing", other, "shanghai"));
            // Within 200 of the centre, beijing comes first and tianjin second, shanghai is left
            // out, and the returned positions carry coordinates.
            var near = client.GeoRadius(key, 116.4, 39.9, 200, false);
            Assert.Equal(new[] { "beijing", "tianjin" }, near.Select(p => p.Member));
            Assert.InRange(near[0].Position.Longitude, 116.39, 116.40);
        }

        private long[] Connections(string name)
        {
            // CLIENT LIST needs an admin-enabled connection; the result is the ids of connections
            // carrying the given client name.
            using (var admin = StackExchange.Redis.ConnectionMultiplexer.Connect(server.Host + ",allowAdmin=true"))
                return admin.GetServer(server.Host).ClientList().Where(c => c.Name == name).Select(c => c.Id).ToArray();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, then asserts once more so a timeout fails on the
            // condition's final state.
            for (int i = 0; i < 100 && !condition(); i++)
                System.Threading.Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void ClusterDownReplacesTheCommandConnectionEachTimeAndDisposeClosesIt()
        {
            string name = Key("probe");
            // name= in the configuration names this client's connections so Connections can pick
            // them out.
            var client = (StackExchangeRedisClient)new CommonRedisClientManager(server.Host + ",name=" + name, RedisClientDriverType.StackExchange).GetClient();
            int reconnected = 0;
            client.OnReConnected += (sender, e) => System.Threading.Interlocked.Increment(ref reconnected);
            string key = Key("rc");
            client.SetEntry(key, "kept");
            long[] before = Connections(name);
            for (int outage = 1; outage <= 2; outage++)
            {
                // A script replying with a CLUSTERDOWN error makes the call throw and the client
                // reconnect, raising OnReConnected once per outage; the key written earlier
                // survives because the server is unchanged.
                Assert.Throws<StackExchange.Redis.RedisServerException>(() => client.ExecLuaAsString("return redis.error_reply('CLUSTERDOWN The cluster is down')"));
                WaitFor(() => reconnected == outage);
                Assert.Equal("kept", client.GetValue(key));
            }
            // In time none of the original connection ids remain, so reconnecting replaced them;
            // after Dispose no connection with the name is left.
            WaitFor(() => !Connections(name).Intersect(before).Any());
            client.Dispose();
            WaitFor(() => Connections(name).Length == 0);
        }

        [Theory]
        [InlineData(RedisClientDriverType.ServiceStack)]
        [InlineData(RedisClientDriverType.StackExchange)]
        public void TypedClientRoundTrip(RedisClientDriverType driver)
        {
            var client = Client(driver);
            var typed = client.GetTypedClient<Order>();
            string key = Key("order"), list = Key("orders");
            var order = new Order { Id = 1, Name = "tea", Amount = 12.5m, Created = new DateTime(2026, 1, 2, 3, 4, 5) };
            typed.SetEntry(key, order);
            // A value written by the typed client reads back through the untyped Get<Order>.
            Order read = client.Get<Order>(key);
            Assert.Equal(new object[] { "tea", 12.5m, order.Created }, new object[] { read.Name, read.Amount, read.Created });
            // A ServiceStack client stores the hash and the driver under test reads it back by id
            // 1, so both drivers must share the hash layout.
            Client(RedisClientDriverType.ServiceStack).GetTypedClient<Order>().StoreAsHash(order);
            Order hashed = typed.GetFromHash(1);
            Assert.Equal(new object[] { "tea", order.Created }, new object[] { hashed.Name, hashed.Created });
            typed.AddItemToList(list, new Order { Id = 3, Name = "salt" });
            typed.AddItemToList(list, new Order { Id = 2, Name = "rice" });
            Assert.Equal(new[] { "salt", "rice" }, typed.GetAllItemsFromList(list).Select(o => o.Name));
            // Plain reading keeps insertion order (salt, rice), while SortList with 0, 1 returns
            // only rice.
            Assert.Equal(new[] { "rice" }, typed.SortList(list, 0, 1).Select(o => o.Name));
            long next = typed.GetNextSequence();
            // Each call advances the sequence by one.
            Assert.Equal(next + 1, typed.GetNextSequence());
            Assert.Equal(CommonRedisKeyType.List, typed.GetEntryType(list));
        }

        [Fact]
        public void SharedHelpersUseTheConfiguredHostOnDatabaseTen()
        {
            // Both shared helpers read the host settings RedisServer set and select database 10,
            // so a key written through one is visible through the other.
            var track = CommonRedisHelper.GetTrackClient();
            var cluster = CommonClusterRedisHelper.GetClient();
            Assert.Equal(10, track.Db);
            Assert.Equal(10, cluster.Db);
            Assert.Equal(server.Port, track.Port);
            string key = Key("shared");
            track.SetEntry(key, "from track");
            Assert.Equal("from track", cluster.GetValue(key));
        }
    }
}
