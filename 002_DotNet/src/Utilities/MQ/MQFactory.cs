/*
 * Creates message-queue consumer and producer clients by reflection: assembly and type names come
 * from app settings, falling back to RabbitMQ defaults when empty. The created object must
 * implement the matching client interface, and SetConnectInfo then receives the connection
 * details. The consumer path catches any failure, logs it and returns null, while the producer
 * path lets exceptions reach the caller.
 */
using System;

namespace DotNet.Utilities.MQ
{
    public static class MQFactory
    {
        public static IConsumerClient GetConsumerClient(string serverAddr, int serverPort, string consumerId, string accessKey = "", string secretKey = "", int maxConsumerThreads = 4)
        {
            IConsumerClient client = null;
            try
            {
                string mqAssembly = ConfigurationHelper.AppSettings("MQAssembly");
                string mqType = ConfigurationHelper.AppSettings("MQCounsumerClientType");
                // Empty or missing settings fall back to the RabbitMQ assembly and type names.
                if (string.IsNullOrEmpty(mqAssembly)) mqAssembly = "DotNet.RabbitMQ";
                if (string.IsNullOrEmpty(mqType)) mqType = "DotNet.RabbitMQ.RabbitConsumerClient";
                // An empty consumerId is replaced by "/" before it is passed on.
                if (string.IsNullOrEmpty(consumerId)) consumerId = "/";

                System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(mqAssembly);
                // CreateInstance returns null when the type is not found, and the as cast gives
                // null for a type that does not implement the interface; both lead to the
                // exception below.
                object obj = assembly.CreateInstance(mqType);
                client = obj as IConsumerClient;
                // Thrown inside the try, so it is logged by the catch and the caller receives
                // null.
                if (client == null) throw new Exception(string.Format("创建消息队列的消费客户端实例失败，Assembly = {0},Type = {1}。", mqAssembly, mqType));
                client.SetConnectInfo(serverAddr, serverPort, consumerId, accessKey, secretKey, maxConsumerThreads);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed Assembly.Load or SetConnectInfo, ends up here
                // and leaves client null.
                LogUtilities.WriteException(ex);
            }
            return client;
        }

        public static IProducerClient GetProducerClient(string serverAddr, int serverPort, string producerId, string accessKey = "", string secretKey = "")
        {
            IProducerClient client = null;
            string mqAssembly = ConfigurationHelper.AppSettings("MQAssembly");
            string mqType = ConfigurationHelper.AppSettings("MQProducerClientType");
            if (string.IsNullOrEmpty(mqAssembly)) mqAssembly = "DotNet.RabbitMQ";
            if (string.IsNullOrEmpty(mqType)) mqType = "DotNet.RabbitMQ.RabbitProducerClient";

            System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(mqAssembly);
            object obj = assembly.CreateInstance(mqType);
            client = obj as IProducerClient;
            // No catch in this method: a missing assembly, type or interface throws to the caller.
            // Unlike the consumer path, an empty producerId is passed on as given.
            if (client == null) throw new Exception(string.Format("创建消息队列的生产者客户端实例失败，Assembly = {0},Type = {1}。", mqAssembly, mqType));
            client.SetConnectInfo(serverAddr, serverPort, producerId, accessKey, secretKey);
            return client;
        }
    }
}
