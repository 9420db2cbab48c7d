/*
 * Contract for giving a message-queue producer its server, identity and keys in one call.
 */
namespace DotNet.Utilities.MQ
{
    /// <summary>
    /// 消息队列的生产者客户端
    /// </summary>
    public interface IProducerClient
    {
        void SetConnectInfo(string serverAddr, int serverPort, string producerId, string accessKey, string secretKey);
    }
}
