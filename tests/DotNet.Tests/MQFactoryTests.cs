/*
 * Checks that MQFactory builds RabbitMQ consumer and producer clients from a host, port, virtual
 * host and credentials, and what it does when a configured client type name does not resolve.
 */
using System;
using System.IO;
using DotNet.RabbitMQ;
using DotNet.Utilities.MQ;
using Xunit;

namespace DotNet.Tests
{
    public class MQFactoryTests
    {
        [Fact]
        public void WithNoSettingsEachFactoryGivesTheRabbitClientWithItsConnectInfo()
        {
            // An empty virtual host comes out as /, and the last argument becomes the dispatch
            // concurrency.
            var consumer = Assert.IsType<RabbitConsumerClient>(MQFactory.GetConsumerClient("127.0.0.1", 5672, "", "guest", "secret", 8));
            Assert.Equal("127.0.0.1", consumer.ConnectionFactory.HostName);
            Assert.Equal("/", consumer.ConnectionFactory.VirtualHost);
            Assert.Equal("guest", consumer.ConnectionFactory.UserName);
            Assert.Equal(8, consumer.ConnectionFactory.ConsumerDispatchConcurrency);

            var producer = Assert.IsType<RabbitProducerClient>(MQFactory.GetProducerClient("localhost", 5673, "orders", "user", "key"));
            Assert.Equal(5673, producer.ConnectionFactory.Port);
            Assert.Equal("orders", producer.ConnectionFactory.VirtualHost);
            Assert.Equal("key", producer.ConnectionFactory.Password);
        }

        [Fact]
        public void AnUnknownClientTypeGivesNullForTheConsumerAndThrowsForTheProducer()
        {
            // Both type settings point at a class that does not exist. The finally block clears
            // them so that later tests get the default clients again.
            TestSettings.Set("MQCounsumerClientType", "DotNet.RabbitMQ.NoSuchClient");
            TestSettings.Set("MQProducerClientType", "DotNet.RabbitMQ.NoSuchClient");
            try
            {
                // The consumer's failure is absorbed: null comes back, and the type name is
                // written to the day's log file under the Log folder of the output directory.
                Assert.Null(MQFactory.GetConsumerClient("127.0.0.1", 5672, "/"));
                string log = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
                Assert.Contains("DotNet.RabbitMQ.NoSuchClient", log);
                // The producer lets the failure through instead. Assert.Throws passes only for an
                // exception of exactly type Exception.
                Assert.Throws<Exception>(() => MQFactory.GetProducerClient("127.0.0.1", 5672, "/"));
            }
            finally
            {
                TestSettings.Set("MQCounsumerClientType", null);
                TestSettings.Set("MQProducerClientType", null);
            }
        }
    }
}
