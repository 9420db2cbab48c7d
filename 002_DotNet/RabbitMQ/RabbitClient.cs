/*
 * Base class for RabbitMQ clients. Each instance owns one ConnectionFactory, which
 * SetConnectionFactory fills with host, port and credentials, using the client id as the virtual
 * host.
 */
using RabbitMQ.Client;

namespace DotNet.RabbitMQ
{
    /// <summary>
    /// RabbitMQ 客户端的连接设置：服务器地址、端口、虚拟主机（客户端 id）、用户名（AccessKey）和密码（SecretKey）
    /// </summary>
    public abstract class RabbitClient
    {
        public ConnectionFactory ConnectionFactory { get; } = new ConnectionFactory();

        protected void SetConnectionFactory(string serverAddr, int serverPort, string clientId, string accessKey, string secretKey)
        {
            ConnectionFactory.HostName = serverAddr;
            ConnectionFactory.Port = serverPort;
            ConnectionFactory.VirtualHost = clientId;
            ConnectionFactory.UserName = accessKey;
            ConnectionFactory.Password = secretKey;
        }
    }
}
