/*
 * Producer-side setup that passes the connection details straight to the inherited
 * ConnectionFactory, with the producer id as the virtual host.
 */
using DotNet.Utilities.MQ;

namespace DotNet.RabbitMQ
{
    /// <summary>
    /// RabbitMQ 生产者客户端
    /// </summary>
    public class RabbitProducerClient : RabbitClient, IProducerClient
    {
        public void SetConnectInfo(string serverAddr, int serverPort, string producerId, string accessKey, string secretKey)
        {
            SetConnectionFactory(serverAddr, serverPort, producerId, accessKey, secretKey);
        }
    }
}
