// Stand-in for the ServiceStack.Redis driver: the pooled client manager, its settings and the key
// types. One StackExchange.Redis multiplexer per manager serves every client it hands out.
using System;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    public class RedisClientManagerConfig
    {
        public int MaxReadPoolSize { get; set; }
        public int MaxWritePoolSize { get; set; }
        public bool AutoStart { get; set; }
        public long DefaultDb { get; set; }
    }

    public enum RedisKeyType
    {
        None,
        String,
        List,
        Set,
        SortedSet,
        Hash
    }

    public class PooledRedisClientManager : IDisposable
    {
        private readonly ConnectionMultiplexer connection;
        private readonly RedisClientManagerConfig config;
        private readonly string host;
        private readonly int port;
        private readonly string password;

        /// <summary>
        /// Hosts are "host:port" or "password@host:port"; the first read-write host is used.
        /// </summary>
        public PooledRedisClientManager(string[] readWriteHosts, string[] readHosts, RedisClientManagerConfig config)
        {
            this.config = config ?? new RedisClientManagerConfig();
            string hostText = readWriteHosts[0];
            int at = hostText.LastIndexOf('@');
            if (at >= 0)
            {
                password = hostText.Substring(0, at);
                hostText = hostText.Substring(at + 1);
            }
            int colon = hostText.LastIndexOf(':');
            host = colon >= 0 ? hostText.Substring(0, colon) : hostText;
            port = colon >= 0 ? int.Parse(hostText.Substring(colon + 1)) : 6379;
            var options = new ConfigurationOptions { AllowAdmin = true, Password = password, AbortOnConnectFail = false };
            options.EndPoints.Add(host, port);
            connection = ConnectionMultiplexer.Connect(options);
        }

        /// <summary>
        /// Pool sizes and readHosts are ignored: each call makes a new client on the shared
        /// multiplexer, whereas ServiceStack's manager hands out pooled clients limited by
        /// MaxWritePoolSize.
        /// </summary>
        public RedisClient GetClient()
        {
            return new RedisClient(connection, host, port, password, config.DefaultDb);
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
