using DotNet.Utilities.CommonRedis;

namespace DotNet.Utilities.Base
{
    /// <summary>
    /// 公用的Redis辅助操作类
    /// </summary>
    public class CommonRedisHelper
    {
        #region 属性

        /// <summary>
        /// 库Name
        /// </summary>
        private static long db = 10;
        /// <summary>
        /// 连接字符串
        /// </summary>
        private static string connectionString = ConfigurationHelper.AppSettings("CommonRedisHosts", false);
        /// <summary>
        /// 连接字符串
        /// </summary>
        static CommonRedisHelper()
        {
            // Being a static constructor, this fallback runs before any static member is used.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                connectionString = "127.0.0.1:6379";
            }
        }

        #endregion

        #region 创建单例

        /// <summary>
        /// 用于跟踪数 60%幷发锁定
        /// </summary>
        private static CommonRedisClientManager _instanceTrack = null;
        private static readonly object _InstanceLock = new object();
        /// <summary>
        /// 用于跟踪数 60%幷发锁定
        /// </summary>
        public static CommonRedisClientManager InstanceTrack
        {
            get
            {
                // The check runs under a lock, so threads arriving together share one manager.
                lock (_InstanceLock)
                {
                    if (_instanceTrack == null)
                    {
                        _instanceTrack = new CommonRedisClientManager(connectionString, RedisClientDriverType.ServiceStack);
                    }
                }
                return _instanceTrack;
            }
        }
        #endregion

        private static ICommonRedisClient _Client;

        /// <summary>
        /// 获取用于跟踪数统计的Redis 客户端
        /// </summary>
        public static ICommonRedisClient GetTrackClient()
        {
            // One client is shared by all callers and Db is set only once, so anyone who changes
            // Db changes it for every caller.
            lock (_InstanceLock)
            {
                if (_Client == null)
                {
                     _Client = InstanceTrack.GetClient();
                    _Client.Db = db;
                }
            }
            return _Client;
        }
    }

    /// <summary>
    /// Same shape as CommonRedisHelper but reads CommonClusterRedisHelper hosts and uses the
    /// StackExchange driver.
    /// </summary>
    public class CommonClusterRedisHelper
    {
        #region 属性

        /// <summary>
        /// 库Name
        /// </summary>
        private static long db = 10;
        /// <summary>
        /// 连接字符串
        /// </summary>
        private static string connectionString = ConfigurationHelper.AppSettings("CommonClusterRedisHosts", false);

        /// <summary>
        /// 队列数 60%幷发锁定
        /// </summary>
        private static CommonRedisClientManager _instance = null;
        private static readonly object _InstanceLock = new object();

        /// <summary>
        /// 链接字符串
        /// </summary>
        static CommonClusterRedisHelper()
        {
            // Being a static constructor, this fallback runs before any static member is used,
            // as in CommonRedisHelper.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                connectionString = "127.0.0.1:6379";
            }
        }

        public CommonClusterRedisHelper()
        {
        }
        #endregion

        #region 创建单例

        /// <summary>
        /// 队列数 60%幷发锁定
        /// </summary>
        public static CommonRedisClientManager Instance
        {
            get
            {
                lock (_InstanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new CommonRedisClientManager(connectionString, RedisClientDriverType.StackExchange);
                    }
                }
                return _instance;
            }
        }

        #endregion

        private static ICommonRedisClient _Client;
        /// <summary>
        /// 获取用于计算队列数的Redis 客户端
        /// </summary>
        public static ICommonRedisClient GetClient()
        {
            // The check and the assignment run under a lock, so concurrent first calls share one
            // client.
            lock (_InstanceLock)
            {
                if (_Client == null)
                {
                    _Client = Instance.GetClient();
                    _Client.Db = db;
                }
            }
            return _Client;
        }
    }
}
