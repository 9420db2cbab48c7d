/*
 * Contract for giving a message-queue consumer its server, identity, keys and worker-thread limit
 * in one call.
 */
namespace DotNet.Utilities.MQ
{
    /// <summary>
    /// 消息队列的消费客户端
    /// </summary>
    public interface IConsumerClient
    {
        void SetConnectInfo(string serverAddr, int serverPort, string consumerId, string accessKey, string secretKey, int maxConsumerThreads);
    }
}
