/*
 * Owns one shared driver object, either a ServiceStack PooledRedisClientManager or a StackExchange
 * ConnectionMultiplexer built from a connection string, and wraps it in a new client object on
 * each GetClient call. For StackExchange it also keeps the connection alive. A null instance or an
 * exception in GetClient, a ConnectionFailed event from the multiplexer, and an
 * OnNeedReConnectToServer event from a wrapper all lead to ReConnectToStackExchange. That method
 * replaces the multiplexer under _InstanceLock and raises OnReConnected. It uses _IsReConnecting
 * and _ReConnectCompleted so that a trigger arriving after a finished rebuild does not repeat it
 * unless the completed flag is cleared first.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using ServiceStack.Redis;

namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// Redis客户端管理类
    /// </summary>
    public class CommonRedisClientManager : IDisposable
    {
        /// <summary>
        /// Redis重新连接成功触发事件
        /// </summary>
        public event EventHandler OnReConnected;

        private System.Reflection.Assembly _ClientAssembly = null;
        /// <summary>
        /// Selects the branch in GetClient and the reconnect behaviour; the host-array constructor
        /// fixes it to ServiceStack.
        /// </summary>
        private RedisClientDriverType _ClientType = RedisClientDriverType.ServiceStack;
        /// <summary>
        /// The shared driver object. Under StackExchange it is replaced during a reconnect, and it
        /// is null between disposal and a successful connect.
        /// </summary>
        private object _ClientInstance = null;

        /// <summary>
        /// SpinLock is a mutable struct, so it is kept as a non-readonly field and used in place; a
        /// copy would lock a separate instance.
        /// </summary>
        private SpinLock _InstanceLock = new SpinLock();
        /// <summary>
        /// True once a reconnect has produced a new multiplexer. While it is true,
        /// ReConnectToStackExchange does nothing, so callers that need a fresh rebuild clear it
        /// first, as GetClient and Muxer_ConnectionFailed do.
        /// </summary>
        private bool _ReConnectCompleted = false;
        private bool _IsReConnecting = false;
        /// <summary>
        /// Kept for rebuilding the multiplexer and for masked logging; it stays empty when the
        /// host-array constructor is used.
        /// </summary>
        private string _ConnectConfig = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectConfig"></param>
        /// <param name="driverType"></param>
        public CommonRedisClientManager(string connectConfig,RedisClientDriverType driverType)
        {
            this._ClientType = driverType;
            this._ConnectConfig = connectConfig;
            this._ClientInstance = GetClientDriverInstance(connectConfig, driverType);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectConfig"></param>
        public CommonRedisClientManager(string connectConfig)
            : this(connectConfig,RedisClientDriverType.ServiceStack)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="readWriteHosts"></param>
        /// <param name="readHosts"></param>
        /// <param name="config"></param>
        public CommonRedisClientManager(string[] readWriteHosts, string[] readHosts, RedisClientManagerConfig config)
        {
            this._ClientType = RedisClientDriverType.ServiceStack;
            // Uses the caller's pool configuration; the DateTime serializer setup in
            // GetClientDriverInstance does not run on this path.
            this._ClientInstance = new PooledRedisClientManager(readWriteHosts, readHosts, config);
        }
        
        /// <summary>
        /// 获取Redis客户端
        /// </summary>
        /// <returns></returns>
        public ICommonRedisClient GetClient()
        {
            ICommonRedisClient result = null;
            switch (this._ClientType)
            {
                case RedisClientDriverType.ServiceStack:
                    result = new ServicStackRedisClient(this._ClientInstance);
                    break;
                case RedisClientDriverType.StackExchange:
                    
                    try
                    {
                        bool reConnect = false;
                        //如果重新连接的过程中且有其他线程正在调用获取客户端，则卡住直到连接重新完成。
                        //重新连接的过程中，调用invalidateConnection()检查标识会是可用的，然后引发异常，
                        //为避免此异常，此处先行检查连接状态。
                        if (GetClientInstance() != null)
                        {
                            StackExchange.Redis.ConnectionMultiplexer _ClientManage = (StackExchange.Redis.ConnectionMultiplexer)this._ClientInstance;
                        }
                        else
                        {
                            reConnect = true;
                        }
                        // A null instance means an earlier reconnect disposed the old multiplexer
                        // and then failed to connect. Clearing the completed flag makes
                        // ReConnectToStackExchange try to connect again.
                        if (reConnect)
                        {
                            _ReConnectCompleted = false;
                            ReConnectToStackExchange("!muxer.IsConnected");
                        }

                        // Reads the instance again through the lock, so the wrapper gets whatever
                        // multiplexer a reconnect above produced.
                        result = new StackExchangeRedisClient(GetClientInstance());
                    }
                    catch (Exception ex)
                    {
                        // NotSupportedException is rethrown. Any other failure is logged with the
                        // password masked and answered with one forced reconnect and one more
                        // wrapping attempt; exceptions from that second attempt are not caught
                        // here.
                        if (!(ex is NotSupportedException))
                        {
                            DotNet.Utilities.LogUtilities.WriteLine("连接Redis服务器 {0} 发生异常，自动重新连接。异常={1}", MaskConnectConfig(_ConnectConfig), ex);
                            _ReConnectCompleted = false;
                            ReConnectToStackExchange("Exception, 自动重新连接");
                            result = new StackExchangeRedisClient(GetClientInstance());
                        }
                        else
                        {
                            throw ex;
                        }
                    }


                    ((StackExchangeRedisClient)result).OnNeedReConnectToServer += CommonRedisClientManager_OnNeedReConnectToServer;
                    ((StackExchangeRedisClient)result).OnReConnected += CommonRedisClientManager_OnReConnected;
                    break;
                default:
                    throw new NotSupportedException(string.Format("不支持类型为 {0} 的Redis客户端驱动。",this._ClientType));
            }
            return result;
        }

        private void CommonRedisClientManager_OnNeedReConnectToServer(object sender, EventArgs e)
        {
            try
            {
                // This path does not clear _ReConnectCompleted, so after an earlier successful
                // reconnect no new multiplexer is built, and the sender just receives the current
                // shared instance below.
                ReConnectToStackExchange("OnNeedReConnectToServer");
                //异常出现后，实例重新生成了，这里把生成的实例代入client的实例中
                if (sender is StackExchangeRedisClient)
                {
                    ((StackExchangeRedisClient)sender)._InternalRedisClient = GetClientInstance() as StackExchange.Redis.ConnectionMultiplexer;
                }
            }
            catch (Exception ex)
            {
                LogUtilities.WriteLine("CommonRedisClientManager_OnNeedReConnectToServer:{0}", ex);
            }
        }

        private void CommonRedisClientManager_OnReConnected(object sender, EventArgs e)
        {
            
        }

        private static string MaskConnectConfig(string connectConfig)
        {
            if (string.IsNullOrEmpty(connectConfig))
                return connectConfig;
            // Example: "host:6379,password=secret,ssl=true" becomes
            // "host:6379,password=******,ssl=true". Matching is case-insensitive, allows spaces
            // before '=', and stops at the next comma.
            return Regex.Replace(connectConfig, @"(password\s*=)[^,]*", "$1******", RegexOptions.IgnoreCase);
        }

        #region 获取客户端驱动实例
        private object GetClientDriverInstance(string connectConfig, RedisClientDriverType driverType)
        {
            object result = null;
            switch (driverType)
            {
                case RedisClientDriverType.ServiceStack:
                    // These assignments change ServiceStack.Text's DateTime serialization for the
                    // whole process, not just for this manager. Values are written as "yyyy-MM-dd
                    // HH:mm:ss", dropping fractions of a second and any offset, and a null
                    // DateTime? is written as null.
                    ServiceStack.Text.JsConfig<DateTime>.SerializeFn
                        = time => time.ToString("yyyy-MM-dd HH:mm:ss");
                    ServiceStack.Text.JsConfig<DateTime?>.SerializeFn
                        = time => time.HasValue ? time.Value.ToString("yyyy-MM-dd HH:mm:ss") : null;
                    // Pools up to 100 read clients and 100 write clients against connectConfig,
                    // which serves as the only read-write host; no read-only hosts are passed.
                    RedisClientManagerConfig redisClientManagerConfig = new RedisClientManagerConfig()
                    {
                        MaxReadPoolSize = 100,
                        MaxWritePoolSize = 100,
                        AutoStart = true,
                        DefaultDb = 0
                    };
                    result = new PooledRedisClientManager(new string[] { connectConfig }, null, redisClientManagerConfig);
                    break;
                case RedisClientDriverType.StackExchange:
                    LogUtilities.WriteLine("开始连接Redis服务器 " + MaskConnectConfig(connectConfig));
                    StackExchange.Redis.ConfigurationOptions redisConfig = StackExchange.Redis.ConfigurationOptions.Parse(connectConfig);
                    // Keeps admin-only commands disabled on the multiplexer, whatever the
                    // connection string says.
                    redisConfig.AllowAdmin = false;
                    // Connects synchronously, so the calling thread blocks until the connection
                    // completes or fails. During a reconnect, every thread waiting on
                    // _InstanceLock blocks as well.
                    result = StackExchange.Redis.ConnectionMultiplexer.Connect(redisConfig, null);
                    LogUtilities.WriteLine("完成连接Redis服务器 " + MaskConnectConfig(connectConfig));
                    StackExchange.Redis.ConnectionMultiplexer _ClientManageInstance = result as StackExchange.Redis.ConnectionMultiplexer;
                    // Handlers are attached to each newly built multiplexer, so after a reconnect
                    // the new instance also reports its failures to this manager.
                    _ClientManageInstance.ConfigurationChanged += new EventHandler<StackExchange.Redis.EndPointEventArgs>(Muxer_ConfigurationChanged);
                    _ClientManageInstance.ConnectionFailed += Muxer_ConnectionFailed;
                    _ClientManageInstance.ConnectionRestored += Muxer_ConnectionRestored;
                    break;
                default:
                    throw new NotSupportedException(string.Format("不支持类型为 {0} 的Redis客户端驱动。", driverType));
            }
            return result;
        }

        private void Muxer_ConnectionRestored(object sender, StackExchange.Redis.ConnectionFailedEventArgs e)
        {
            LogUtilities.WriteLine("触发Muxer_ConnectionRestored事件。");
        }

        /// <summary>
        /// When the failed connection is still the shared one, the completed flag is cleared under
        /// the lock first, so that the reconnect below rebuilds it even if an earlier reconnect
        /// succeeded; further events of an already replaced connection rebuild nothing.
        /// </summary>
        private void Muxer_ConnectionFailed(object sender, StackExchange.Redis.ConnectionFailedEventArgs e)
        {
            //自动重新连接Redis
            bool lockTaken = false;
            _InstanceLock.Enter(ref lockTaken);
            if (sender == this._ClientInstance)
                _ReConnectCompleted = false;
            _InstanceLock.Exit();

            try
            {
                ReConnectToStackExchange("Muxer_ConnectionFailed");
            }
            catch (Exception ex)
            {
                DotNet.Utilities.LogUtilities.WriteLine("Muxer_ConnectionFailed:{0},{1}", e, ex);
            }
        }

        private void Muxer_ConfigurationChanged(object sender, StackExchange.Redis.EndPointEventArgs e)
        {
            LogUtilities.WriteLine("触发Muxer_ConfigurationChanged事件。");
        }
        #endregion

        /// <summary>
        /// 在锁内读取共享的客户端驱动实例，重新连接的过程中则等到实例替换完成。
        /// </summary>
        private object GetClientInstance()
        {
            bool lockTaken = false;
            _InstanceLock.Enter(ref lockTaken);
            try
            {
                return this._ClientInstance;
            }
            finally
            {
                _InstanceLock.Exit();
            }
        }

        private void ReConnectToStackExchange(string source)
        {
            LogUtilities.WriteLine("{0} 触发Redis StackExchange重新连接redis事件。",source);
            bool _lockTaken = false;
            _InstanceLock.Enter(ref _lockTaken);
            if (_lockTaken)
            {
                try
                {
                    // Both checks run inside the lock, so a trigger arriving after a finished
                    // rebuild finds _ReConnectCompleted true and leaves the current multiplexer in
                    // place.
                    if (!_IsReConnecting)
                    {
                        if (!_ReConnectCompleted)
                        {
                            _IsReConnecting = true;
                            // The old multiplexer is disposed and its reference cleared before
                            // connecting. If the connect below throws, the instance stays null and
                            // _ReConnectCompleted stays false, so the next GetClient sees null and
                            // tries again.
                            if (this._ClientInstance != null)
                            {
                                ((StackExchange.Redis.ConnectionMultiplexer)this._ClientInstance).Dispose();
                                this._ClientInstance = null;
                            }
                            this._ClientInstance = GetClientDriverInstance(this._ConnectConfig, RedisClientDriverType.StackExchange);

                            //触发重新连接成功事件
                            if (OnReConnected != null)
                            {
                                // Subscribers run while _InstanceLock is still held, so they must
                                // not call GetClient or anything else that takes this lock.
                                OnReConnected(this, new EventArgs());
                            }
                            _ReConnectCompleted = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Connection failures are logged and not rethrown, so a caller cannot tell
                    // from this call alone whether a new multiplexer exists.
                    LogUtilities.WriteException(ex);
                } 
                finally
                {
                    _IsReConnecting = false;
                    _InstanceLock.Exit();
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Errors during disposal are logged and swallowed. The reference is cleared only
                // if disposal did not throw.
                if (this._ClientInstance is IDisposable)
                {
                    ((IDisposable)this._ClientInstance).Dispose();
                }
                this._ClientInstance = null;
            }
            catch (Exception ex)
            {
                LogUtilities.WriteException(ex);
            }
        }
    }
}
