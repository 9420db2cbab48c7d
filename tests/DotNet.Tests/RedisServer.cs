/*
 * Provides a collection fixture: one redis-server process shared by every test marked with the
 * "redis" collection. The process runs with persistence turned off, and the constructor waits for
 * the port to accept connections before setting the two host settings. Dispose kills the process
 * and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DotNet.Tests
{
    /// <summary>
    /// A redis-server of its own on a free 127.0.0.1 port; the helpers' host settings point at it.
    /// </summary>
    public class RedisServer : IDisposable
    {
        private readonly Process process;

        public RedisServer()
        {
            Port = BaiduTests.FreePort();
            Host = "127.0.0.1:" + Port;
            // --save "" and --appendonly no turn off snapshots and the append-only file, so
            // nothing is persisted between runs.
            process = Process.Start(new ProcessStartInfo("redis-server", "--port " + Port + " --bind 127.0.0.1 --save \"\" --appendonly no")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Polls up to 100 times at 100 ms, about ten seconds; if the port never opens,
            // construction still finishes and the tests fail when they connect.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            TestSettings.Set("CommonRedisHosts", Host);
            TestSettings.Set("CommonClusterRedisHosts", Host);
        }

        public int Port { get; private set; }

        public string Host { get; private set; }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit creates one RedisServer for every class in this collection before the first test and
    /// disposes it after the last.
    /// </summary>
    [CollectionDefinition("redis")]
    public class RedisCollection : ICollectionFixture<RedisServer>
    {
    }
}
