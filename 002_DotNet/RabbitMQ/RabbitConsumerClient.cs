/*
 * Consumer-side setup: fills the inherited ConnectionFactory and caps concurrent consumer dispatch
 * at the requested thread count.
 */
using DotNet.Utilities.MQ;

namespace DotNet.RabbitMQ
{
    /// <summary>
    /// RabbitMQ 消费客户端
    /// </summary>
    public class RabbitConsumerClient : RabbitClient, IConsumerClient
    {
        public void SetConnectInfo(string serverAddr, int serverPort, string consumerId, string accessKey, string secretKey, int maxConsumerThreads)
        {
            SetConnectionFactory(serverAddr, serverPort, consumerId, accessKey, secretKey);
            ConnectionFactory.ConsumerDispatchConcurrency = (ushort)maxConsumerThreads;
        }
    }
}
