/*
 * Lists the two Redis client driver choices, ServiceStack and StackExchange.
 */
namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// Redis客户端驱动
    /// </summary>
    public enum RedisClientDriverType
    {
        ServiceStack,
        StackExchange
    }
}
