/*
 * Implements the shared Redis client contract on top of StackExchange.Redis: most members turn
 * their arguments into RedisKey and RedisValue, send one command through _Database and convert the
 * reply into strings, lists, sets or dictionaries. The multiplexer given to the constructor is
 * closed if connected and supplies only its configuration string. Commands run on a second
 * connection built lazily from that string, and Connect subscribes it to error, slot-move and
 * internal-error events. Those events call ReConectToServer, which under the spin lock swaps in a
 * fresh lazy connection and raises the reconnect events. Some string, hash and expiry methods can
 * also queue into a pipeline: CreatPipelineMode stores an IBatch and a task list under an
 * identity, those methods add commands to it, ExcePipeline sends the batch and collects the
 * results in order, and DisposePipelineMode discards both.
 */
using System;
using DotNet.Utilities.CommonRedis.Generic;
using StackExchange.Redis;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ServiceStack.Text;
using System.Threading.Tasks;
using DotNet.Model;
using DotNet.Utilities.Redis;
using System.Threading;


namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// 使用redis的StackExchange.Redis驱动实现的redis客户端
    /// </summary>
    public class StackExchangeRedisClient : CommonRedisClient
    {
        /// <summary>
        /// Raised after ReConectToServer has installed a new lazy connection, on the thread running
        /// ReConectToServer and while _InstanceLock is still held. SpinLock is not re-entrant, so a
        /// handler must not call ReConnect or cause another ReConectToServer on the same thread.
        /// </summary>
        public event EventHandler OnReConnected = null;

        /// <summary>
        /// When this event has handlers, ReConectToServer invokes them instead of closing and
        /// reopening _InternalRedisClient itself. The lazy connection used for commands is replaced
        /// in either case, and these handlers also run inside the spin lock.
        /// </summary>
        public event EventHandler OnNeedReConnectToServer = null;

        /// <summary>
        /// Guards the creation and replacement of lazyConnection in the constructor,
        /// ReConectToServer and ReConnect. SpinLock is a mutable struct, so this field must stay
        /// non-readonly and must never be copied; otherwise Enter and Exit would act on separate
        /// copies.
        /// </summary>
        private SpinLock _InstanceLock = new SpinLock();

        /// <summary>
        /// Set once ReConectToServer has finished replacing the connection. It is cleared again
        /// only when a new request names the connection still in use, so requests captured before a
        /// finished reconnect do nothing.
        /// </summary>
        private bool _ReConnectCompleted = false;

        /// <summary>
        /// Set while ReConectToServer replaces the connection, and cleared in its finally block
        /// before the lock is released.
        /// </summary>
        private bool _IsReConnecting = false;

        /// <summary>
        /// 命令连接是否发生过错误消息或内部异常。
        /// </summary>
        private bool _HadExceptions = false;

        /// <summary>
        /// The multiplexer handed to the constructor. Commands never run on it: its Configuration
        /// string is written to log lines, and without OnNeedReConnectToServer handlers
        /// ReConectToServer closes it and connects a new one from the same configuration. That new
        /// one gets no event handlers, because only Connect attaches them.
        /// </summary>
        internal ConnectionMultiplexer _InternalRedisClient = null;

        /// <summary>
        /// The connection that every command uses, through _Database and _Server. Lazy&lt;T&gt; in
        /// its default thread-safety mode runs the Connect factory once, even when several threads
        /// read Value together. Replacing the whole Lazy is how ReConectToServer and ReConnect
        /// force a fresh connection on the next use.
        /// </summary>
        private Lazy<ConnectionMultiplexer> lazyConnection = null;

        /// <summary>
        /// Pipeline batches, one per identity: CreatPipelineMode adds one, the pipeline-aware
        /// methods queue commands onto it, and DisposePipelineMode removes it. While an entry is
        /// present, CreatPipelineMode refuses to start a second pipeline for the same identity.
        /// </summary>
        private ConcurrentDictionary<long, IBatch> _PipelineChanels = new ConcurrentDictionary<long, IBatch>();
        /// <summary>
        /// Tasks of the commands queued in the matching batch, kept in queue order. ExcePipeline
        /// reports results in this order, so entries are only ever appended.
        /// </summary>
        private ConcurrentDictionary<long, List<Task>> _PipelineTasks = new ConcurrentDictionary<long, List<Task>>();

        /// <summary>
        /// Throws InvalidCastException unless clientManageInstance is a ConnectionMultiplexer.
        /// Field initializers have already run when the body starts, so _LockObjectPoolLength is
        /// 1000 here, and _ConfigOptions is then overwritten with the multiplexer's configuration.
        /// </summary>
        internal StackExchangeRedisClient(object clientManageInstance)
            : base(clientManageInstance, RedisClientDriverType.StackExchange)
        {
            _InternalRedisClient = (ConnectionMultiplexer)clientManageInstance;
            _ConfigOptions = _InternalRedisClient.Configuration;


            // The given multiplexer is closed if it is connected, and Close(true) lets its queued
            // commands finish first. From here on only its configuration is used, and no
            // connection is opened until the first command reads lazyConnection.Value.
            bool lockTaken = false;
            if (_InternalRedisClient.IsConnected)
                _InternalRedisClient.Close(true);
            // The factory captures this instance and reads _ConfigOptions when Value is first
            // touched, not at this point.
            _InstanceLock.Enter(ref lockTaken);
            try
            {
                if (lockTaken)
                {
                    if (lazyConnection == null)
                    {
                        lazyConnection = new Lazy<ConnectionMultiplexer>(() =>
                        {
                            return Connect(_ConfigOptions);
                        });
                    }
                }
            }
            finally
            {
                _InstanceLock.Exit();
            }
            // Allocates _LockObjectPoolLength plain objects, 1000 with the field's initializer.
            _LockObjectPools = new object[_LockObjectPoolLength];
            for (int i = 0; i < _LockObjectPoolLength; i++)
            {
                _LockObjectPools[i] = new object();
            }
        }

        private object[] _LockObjectPools = null;
        private int _LockObjectPoolLength = 1000;

        private string _ConfigOptions = "";
        /// <summary>
        /// -1 means no database has been chosen: GetDatabase(-1) picks the default database named
        /// in the connection configuration, and the Db getter then caches the number that database
        /// reports. Setting Db to another number redirects every later command, because _Database
        /// is looked up again on each access.
        /// </summary>
        private long _Db = -1;

        /// <summary>
        /// Looked up anew from the current lazy connection on every access, so after a reconnect
        /// commands reach the new connection with no further work. The first access creates the
        /// connection.
        /// </summary>
        private IDatabase _Database
        {
            get
            {
                return lazyConnection.Value.GetDatabase((int)_Db);
            }
        }

        /// <summary>
        /// The server at the first endpoint the connection reports. Server-wide calls such as Keys,
        /// DatabaseSize, Info, Save, ScriptLoad and Shutdown therefore reach that one node only,
        /// even when the configuration lists several.
        /// </summary>
        private IServer _Server
        {
            get
            {
                return lazyConnection.Value.GetServer(lazyConnection.Value.GetEndPoints()[0]);
            }
        }

        #region 事件监视  &  监视处理

        /// <summary>
        /// 按配置建立执行命令所用的连接，并监视它的错误消息、槽位迁移和内部异常事件。
        /// </summary>
        private ConnectionMultiplexer Connect(string configOptions)
        {
            // If this throws, Lazy<T> keeps the exception, and every later read of
            // lazyConnection.Value throws it again until ReConnect or ReConectToServer puts a new
            // Lazy in place.
            ConnectionMultiplexer connection = ConnectionMultiplexer.Connect(configOptions);
            // The three handlers are attached to this connection only, so errors on
            // _InternalRedisClient never reach them.
            connection.ErrorMessage += _InternalRedisClient_ErrorMessage;
            connection.HashSlotMoved += _InternalRedisClient_HashSlotMoved;
            connection.InternalError += _InternalRedisClient_InternalError;
            return connection;
        }

        /// <summary>
        /// Runs on the connection's event thread for every error reply from the server. Any error
        /// marks HadExceptions, but only a message containing CLUSTERDOWN followed by a space
        /// triggers a reconnect. A failed reconnect is logged and swallowed, so the exception never
        /// reaches the event source.
        /// </summary>
        private void _InternalRedisClient_ErrorMessage(object sender, RedisErrorEventArgs e)
        {
            _HadExceptions = true;
            if (e.Message.Contains("CLUSTERDOWN "))
            {
                try
                {
                    this.ReConectToServer("CLUSTERDOWN ");
                }
                catch (Exception ex)
                {
                    LogUtilities.WriteLine("ReConectToServer（CLUSTERDOWN）发生错误，错误：{0}", ex);
                }
            }
            // Logged for every error message, after any reconnect attempt; the configuration shown
            // is that of _InternalRedisClient.
            LogUtilities.WriteLine("Redis发生错误，错误消息={0}，服务器连接={1}", e.Message, _InternalRedisClient.Configuration);
        }

        /// <summary>
        /// Each slot-move event leads to a reconnect attempt, and unlike the other two handlers
        /// this one leaves HadExceptions unchanged. The log line and the source text carry the slot
        /// and both endpoints only when the new endpoint is an IPEndPoint; otherwise the source
        /// text is just HashSlotMoved: with nothing after it.
        /// </summary>
        private void _InternalRedisClient_HashSlotMoved(object sender, HashSlotMovedEventArgs e)
        {
            IPEndPoint ipe = e.NewEndPoint as IPEndPoint;
            IPEndPoint oldIpe = e.OldEndPoint as IPEndPoint;
            string reConnectKey = "";
            if (ipe != null)
            {
                reConnectKey = string.Format("Redis发生HashSlotMoved事件，Slot={0}，新的服务器={1}:{2}，旧的服务器={3}:{4}", e.HashSlot, ipe.Address, ipe.Port, oldIpe.Address, oldIpe.Port);
                LogUtilities.WriteLine(reConnectKey);
            }
            try
            {
                this.ReConectToServer("HashSlotMoved:" + reConnectKey);
            }
            catch (Exception ex)
            {
                LogUtilities.WriteLine("ReConectToServer（HashSlotMoved）发生错误，错误：{0}", ex);
            }
        }

        /// <summary>
        /// Marks HadExceptions for every internal error. Only RedisServerException and
        /// NullReferenceException lead to a reconnect, each with its own source text; any other
        /// exception type is only logged by the last line.
        /// </summary>
        private void _InternalRedisClient_InternalError(object sender, InternalErrorEventArgs e)
        {
            _HadExceptions = true;
            if (e.Exception is RedisServerException)
            {
                try
                {
                    this.ReConectToServer("RedisClientInternalError-RedisServerException:" + e.Exception.Message);
                }
                catch (Exception ex)
                {
                    LogUtilities.WriteLine("ReConectToServer（RedisClientInternalError-RedisServerException）发生错误，错误：{0}", ex);
                }
            }
            else if (e.Exception is NullReferenceException)
            {
                try
                {
                    this.ReConectToServer("RedisClientInternalError-NullReferenceException:" + e.Exception.Message);
                }
                catch (Exception ex)
                {
                    LogUtilities.WriteLine("ReConectToServer（RedisClientInternalError-NullReferenceException）发生错误，错误：{0}", ex);
                }
            }
            // Logged for every internal error, after any reconnect attempt.
            LogUtilities.WriteLine("Redis 发生内部异常，服务连接={0},异常={1}", _InternalRedisClient.Configuration, e.Exception);
        }

        /// <summary>
        /// Replaces the connection after an event handler reports trouble. The body runs under
        /// _InstanceLock, so concurrent reports are handled one after another, and the
        /// failedConnection comparison lets only the first of them rebuild. Example: two threads
        /// report the same broken connection. The first swaps in a new Lazy and sets
        /// _ReConnectCompleted; the second then finds failedConnection different from
        /// lazyConnection, keeps the flag true and does nothing.
        /// </summary>
        private void ReConectToServer(string source)
        {
            // Read before the lock is taken. This configuration is used both for the log lines and
            // for the new _InternalRedisClient.
            string configOptions = _InternalRedisClient.Configuration;
            // The connection in use when the reconnect was requested. Only a request about the
            // connection still in use starts a new reconnect; one made before the last reconnect
            // replaced it has already been served.
            Lazy<ConnectionMultiplexer> failedConnection = lazyConnection;
            LogUtilities.WriteLine("{0} 触发Redis StackExchange重新连接redis事件。", source);
            bool lockTaken = false;
            _InstanceLock.Enter(ref lockTaken);
            if (lockTaken)
            {
                try
                {
                    if (failedConnection == lazyConnection)
                        _ReConnectCompleted = false;
                    //8支线程情况下，也只能一支线程进行等待或初始化工作
                    if (!_IsReConnecting)
                    {
                        // _ReConnectCompleted starts false, so on a new instance the first request
                        // that reaches this point rebuilds the connection.
                        if (!_ReConnectCompleted)
                        {
                            _IsReConnecting = true;
                            // db is used only in the log lines.
                            int db = _Database.Database;
                            #region 创建新的链接

                            // With handlers present, reconnecting _InternalRedisClient is left to
                            // them. They run synchronously, so the new lazy connection below is
                            // created only after they return.
                            if (OnNeedReConnectToServer != null)
                            {
                                LogUtilities.WriteLine("开始 等待外部重新连接完成，db={0},连接={1}", db, configOptions);
                                OnNeedReConnectToServer.Invoke(this, new EventArgs());
                            }
                            else
                            {
                                // Close(true) lets queued commands finish before Dispose. The
                                // replacement connects synchronously and throws if the server
                                // cannot be reached; that leaves the old lazy connection in place,
                                // and the exception goes to the calling event handler after the
                                // finally block releases the lock.
                                _InternalRedisClient.Close(true);
                                _InternalRedisClient.Dispose();
                                _InternalRedisClient = ConnectionMultiplexer.Connect(configOptions);
                            }
                            // Commands run on the lazy connection, so it is the one replaced: the
                            // broken one is disposed and the next command connects anew.
                            if (lazyConnection.IsValueCreated)
                                lazyConnection.Value.Dispose();
                            // The new Lazy does not connect yet. The first command after this call
                            // runs Connect, which attaches the three event handlers to the fresh
                            // connection.
                            lazyConnection = new Lazy<ConnectionMultiplexer>(() =>
                            {
                                return Connect(_ConfigOptions);
                            });
                            LogUtilities.WriteLine("重新连接已完成，db={0},连接={1}", db, configOptions);
                            if (OnReConnected != null)
                                OnReConnected.Invoke(this, new EventArgs());
                            // Marks the rebuild as done, so requests captured before the swap,
                            // which no longer match lazyConnection, do nothing when they get the
                            // lock.
                            _ReConnectCompleted = true;
                            #endregion
                        }
                    }
                }
                finally
                {
                    // Cleared even when a step above throws, so a failed attempt does not block
                    // later ones; the lock is released right after.
                    _IsReConnecting = false;
                    _InstanceLock.Exit();
                }
            }
        }

        #endregion

        /// <summary>
        /// 索引器，获取或设置指定key的值。
        /// 说明：由于该操作不是一个原子操作，所以该方法不能保证线程安全性，请不要在多线程中调用此方法。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override string this[string key]
        {
            get
            {
                // A missing key gives null, through RedisValue's conversion to string.
                return _Database.StringGet(key);
            }
            set
            {
                // A plain SET with no expiry, which replaces whatever value and type the key held.
                _Database.StringSet(key, value);
            }
        }
        /// <summary>
        /// 获取和设置客户端连接超时。
        /// </summary>
        public override int ConnectTimeout
        {
            get
            {
                // Reading this forces the lazy connection to be created. It reports that
                // connection's timeout for synchronous commands, in milliseconds.
                return lazyConnection.Value.TimeoutMilliseconds;
            }
            set
            {
            }
        }

        /// <summary>
        /// 获取或设置当前连接使用的db。
        /// </summary>
        public override long Db
        {
            get
            {
                // The first read asks the database object for its number and caches it. Example:
                // with a configured default database of 2, Db returns 2, and _Database then keeps
                // asking for database 2 explicitly.
                if (_Db == -1)
                {
                    _Db = _Database.Database;
                }
                return _Db;
            }
            set
            {
                _Db = value;
            }
        }
        /// <summary>
        /// 获取已使用的db数。
        /// </summary>
        public override long DbSize
        {
            get
            {
                // DBSIZE on the first endpoint's server only. Reading Db here fills in the cached
                // database number if it was still -1.
                return _Server.DatabaseSize((int)Db);
            }
        }
        /// <summary>
        /// True once any error message or internal error has arrived on a lazy connection of this
        /// instance. Nothing in this class sets it back to false, and a reconnect does not clear
        /// it.
        /// </summary>
        public override bool HadExceptions
        {
            get { return _HadExceptions; }
        }
        /// <summary>
        /// 获取连接的实例。
        /// </summary>
        public override string Host
        {
            get
            {
                string res = "";
                // The endpoints come from the current lazy connection, which is opened if needed.
                // Each endpoint must be an IPEndPoint, because the cast in the lambda throws
                // InvalidCastException for any other kind. The result is address:port pairs
                // separated by commas, or an empty string when there are none.
                System.Net.EndPoint[] epArray = lazyConnection.Value.GetEndPoints();
                if (epArray != null && epArray.Length > 0)
                {
                    IPEndPoint[] ipArray = epArray.ConvertAllX(endpoint => (IPEndPoint)endpoint);
                    res = ipArray.Join(",", p => p.Address.ToString() + ":" + p.Port);
                }
                return res;

            }
        }
        /// <summary>
        /// 获取服务器信息和状态。
        /// </summary>
        public override Dictionary<string, string> Info
        {
            get
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // INFO from the first endpoint's server, grouped by section. Each field becomes a
                // key of the form section-field; for example, field used_memory in section Memory
                // gives the key Memory-used_memory. Dictionary.Add throws ArgumentException if the
                // same pair occurs twice.
                var infoArray = _Server.Info();
                foreach (var info in infoArray)
                {
                    foreach (var item in info.AsEnumerable())
                    {
                        dic.Add(string.Format("{0}-{1}", info.Key, item.Key), item.Value);
                    }
                }
                return dic;
            }
        }
        /// <summary>
        /// 获取服务器上次保存的时间
        /// </summary>
        public override DateTime LastSave
        {
            get
            {
                // LASTSAVE of the first endpoint's server, returned as a DateTime.
                return _Server.LastSave();
            }
        }
        public override string Password
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        /// <summary>
        /// 获取连接的端口。
        /// </summary>
        public override int Port
        {
            get
            {
                // Port of the first endpoint. The as-cast yields null for an endpoint that is not
                // an IPEndPoint, and reading Port on it then throws NullReferenceException.
                return (lazyConnection.Value.GetEndPoints()[0] as IPEndPoint).Port;
            }
        }
        public override int RetryCount
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public override int RetryTimeout
        {

            get
            {
                return 0;
            }
            set
            {
            }
        }

        public override int SendTimeout
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// 获取锁（独占）
        /// </summary>
        /// <param name="key"></param>
        /// <returns>返回null：获取锁失败  成功：释放锁的对象（释放后，锁允许其他资源获取）</returns>
        public override IDisposable AcquireLock(string key)
        {
            // The lock lives 100 milliseconds. After that Redis drops the key on its own, even if
            // the returned object is never disposed.
            TimeSpan expiry = new TimeSpan(0, 0, 0, 0, 100);
            RedisLockObject retVal = null;
            var expir = DateTime.UtcNow.Add(expiry);
            // The lock value is the expiry instant in Unix milliseconds, as ToUnixTimeMs computes
            // it, plus one; it is passed on to RedisLockObject together with the key and the
            // expiry. ToUniversalTime leaves this already-UTC value unchanged.
            string stamp = (expir.ToUniversalTime().ToUnixTimeMs() + 1).ToString();
            // LockTake sets the key only if it does not already exist, with the given expiry, and
            // returns false when another holder has it. Nothing here waits or retries, so a busy
            // key yields null at once.
            if (_Database.LockTake(key, stamp, expiry))
            {
                retVal = new RedisLockObject(_Database, key, stamp, expiry);
            }
            return retVal;
        }
        /// <summary>
        /// 获取锁（独占）
        /// </summary>
        /// <param name="key"></param>
        /// <param name="timeOut">超时时间</param>
        /// <returns>返回null：获取锁失败  成功：释放锁的对象（释放后，锁允许其他资源获取）</returns>
        public override IDisposable AcquireLock(string key, TimeSpan timeOut)
        {
            // Works like the overload above, except that the caller's timeOut is both the key's
            // expiry and the basis of the stamp.
            RedisLockObject retVal = null;
            var expir = DateTime.UtcNow.Add(timeOut);
            string stamp = (expir.ToUniversalTime().ToUnixTimeMs() + 1).ToString();
            if (_Database.LockTake(key, stamp, timeOut))
            {
                retVal = new RedisLockObject(_Database, key, stamp, timeOut);
            }
            return retVal;
        }
        /// <summary>
        /// 将某个值添加到列表的末尾。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="value"></param>
        public override void AddItemToList(string listId, string value)
        {
            // RPUSH creates the list when it is missing.
            _Database.ListRightPush(listId, value);
        }
        /// <summary>
        /// 将某个值添加到指定set中。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="item"></param>
        public override void AddItemToSet(string setId, string item)
        {
            // SADD; adding a value already in the set changes nothing.
            _Database.SetAdd(setId, item);
        }
        /// <summary>
        /// 将某个值添加到有序集合中，分数由值本身计算得出。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool AddItemToSortedSet(string setId, string value)
        {
            // The score comes from GetLexicalScore, so only the first four characters decide the
            // order, and values that share them get equal scores. Returns false when the member
            // already existed, in which case only its score is updated.
            return _Database.SortedSetAdd(setId, value, GetLexicalScore(value));
        }
        /// <summary>
        /// 将某个值及其分数添加到有序集合中。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        public override bool AddItemToSortedSet(string setId, string value, double score)
        {
            return _Database.SortedSetAdd(setId, value, score);
        }
        /// <summary>
        /// 将多个值添加到列表的末尾。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="values"></param>
        public override void AddRangeToList(string listId, List<string> values)
        {
            // Each string is copied into a RedisValue so that all values go out in one RPUSH,
            // appended in list order.
            List<RedisValue> redisValues = new List<RedisValue>();
            foreach (string value in values)
            {
                redisValues.Add(value);
            }
            _Database.ListRightPush(listId, redisValues.ToArray());
        }
        /// <summary>
        /// 将多个值添加到指定set中。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="items"></param>
        public override void AddRangeToSet(string setId, List<string> items)
        {
            // All items go to the server in one SADD; duplicates among them count only once.
            List<RedisValue> redisValues = new List<RedisValue>();
            foreach (string item in items)
            {
                redisValues.Add(item);
            }
            _Database.SetAdd(setId, redisValues.ToArray());
        }
        /// <summary>
        /// 将多个值以相同的分数添加到有序集合中。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="values"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        public override bool AddRangeToSortedSet(string setId, List<string> values, long score)
        {
            // Every value gets the same score, so Redis orders these members among themselves by
            // their bytes.
            List<SortedSetEntry> entries = new List<SortedSetEntry>();
            foreach (string value in values)
            {
                entries.Add(new SortedSetEntry(value, score));
            }
            // SortedSetAdd returns how many members were newly added; members already present get
            // the new score and are not counted. The count is never negative, so the comparison
            // yields true whenever the command completes.
            return _Database.SortedSetAdd(setId, entries.ToArray()) > -1;
        }
        /// <summary>
        /// 将多个值以相同的分数添加到有序集合中。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="values"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        public override bool AddRangeToSortedSet(string setId, List<string> values, double score)
        {
            List<SortedSetEntry> entries = new List<SortedSetEntry>();
            foreach (string value in values)
            {
                entries.Add(new SortedSetEntry(value, score));
            }
            return _Database.SortedSetAdd(setId, entries.ToArray()) > -1;
        }
        /// <summary>
        /// 将值追加到key对应的字符串末尾，返回追加后字符串的长度。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override long AppendToValue(string key, string value)
        {
            // APPEND creates the key when it does not exist and returns the new string length.
            // Example: appending cd to ab returns 4.
            return _Database.StringAppend(key, value);
        }
        /// <summary>
        /// 发布消息到频道。
        /// </summary>
        /// <param name="toChannel"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public override long PublishMessage(string toChannel, string message)
        {
            // Returns how many subscribers received the message, as PUBLISH reports it; the result
            // is zero when nobody listens on the channel.
            return _Database.Publish(toChannel, message);
        }
        #region List 批量操作
        /// <summary>
        /// 将一个值插入到已存在的列表头部。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="value"></param>
        public override void PrependItemToList(string listId, string value)
        {
            // LPUSH makes the value the new head and creates the list when it is missing.
            _Database.ListLeftPush(listId, value);
        }
        /// <summary>
        /// 将多个值插入到已存在的列表头部。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="values"></param>
        public override void PrependRangeToList(string listId, List<string> values)
        {
            // One LPUSH of the values in reverse, so the head of the list keeps the order of values.
            _Database.ListLeftPush(listId, Enumerable.Reverse(values).Select(p => (RedisValue)p).ToArray());
        }
        #endregion
        #region List 阻止方式批量操作
        /// <summary>
        /// BLPOP 是列表的阻塞式(blocking)弹出原语（Primitive）
        /// 它是 LPOP 命令的阻塞版本，当给定列表内没有任何元素可供弹出的时候，连接将被 BLPOP 命令阻塞，直到等待超时或发现可弹出元素为止。
        /// 
        /// 此方法StackExchange不支持。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override string BlockingDequeueItemFromList(string listId, TimeSpan? timeOut)
        {
            // Throws on every call, as do the other three methods in this region.
            throw new NotSupportedException("StackExchange不支持此方法，官方建议使用发布/订阅模式代替。");
        }
        /// <summary>
        /// BRPOPLPUSH 是 RPOPLPUSH 的阻塞版本，当给定列表 source 不为空时， BRPOPLPUSH 的表现和 RPOPLPUSH 一样。
        /// 当列表 source 为空时， BRPOPLPUSH 命令将阻塞连接，直到等待超时，或有另一个客户端对 source 执行 LPUSH 或 RPUSH 命令为止。
        /// 
        /// 此方法StackExchange不支持。
        /// </summary>
        /// <param name="fromListId"></param>
        /// <param name="toListId"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override string BlockingPopAndPushItemBetweenLists(string fromListId, string toListId, TimeSpan? timeOut)
        {
            throw new NotSupportedException("StackExchange不支持此方法，官方建议使用发布/订阅模式代替。");
        }
        /// <summary>
        /// BLPOP 是列表的阻塞式(blocking)弹出原语。
        /// 它是 LPOP 命令的阻塞版本，当给定列表内没有任何元素可供弹出的时候，连接将被 BLPOP 命令阻塞，直到等待超时。
        /// 
        /// 此方法StackExchange不支持。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override string BlockingPopItemFromList(string listId, TimeSpan? timeOut)
        {
            throw new NotSupportedException("StackExchange不支持此方法，官方建议使用发布/订阅模式代替。");
        }
        /// <summary>
        /// 如果存在,从列表源头弹出第一个元素;如果列表是空,客户端连接被锁定直到等到非阻塞列表的超时时间后返回空;每个调用会等到相同的超时时间。
        /// 
        /// 此方法StackExchange不支持。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public override string BlockingRemoveStartFromList(string listId, TimeSpan? timeOut)
        {
            throw new NotSupportedException("StackExchange不支持此方法，官方建议使用发布/订阅模式代替。");
        }
        #endregion
        /// <summary>
        /// 计算指定lua脚本的sha1值，此方法用户可忽略使用
        /// </summary>
        /// <param name="luaBody"></param>
        /// <returns></returns>
        public override string CalculateSha1(string luaBody)
        {
            if (luaBody == null)
                throw new ArgumentNullException("luaBody");
            // Hashes the UTF-8 bytes of the script text, so the digest matches the SHA1 that Redis
            // computes for the same script.
            byte[] buffer = Encoding.UTF8.GetBytes(luaBody);
            System.Security.Cryptography.SHA1CryptoServiceProvider crypto = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            // BitConverter writes each byte as two upper-case hex digits separated by dashes.
            // Removing the dashes leaves 40 characters, which IsSHA1 accepts because its pattern
            // ignores case.
            return BitConverter.ToString(crypto.ComputeHash(buffer)).Replace("-", "");
        }
        /// <summary>
        /// 判断某个key是否存在。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override bool ContainsKey(string key)
        {
            // EXISTS on a single key.
            return _Database.KeyExists(key);
        }
        /// <summary>
        /// 对key对应的数字做减1操作。如果key不存在，则在操作之前，key对应的值会被置为0，与给定的数字类型无关。
        /// 如果key对应的值不能解析为数字类型，则返回一个错误。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override long DecrementValue(string key)
        {
            // DECRBY 1; a missing key counts as 0, so the first call returns -1.
            return _Database.StringDecrement(key, 1);
        }
        /// <summary>
        /// 对key对应的数字做减count操作。如果key不存在，则在操作之前，key对应的值会被置为0，与给定的数字类型无关。
        /// 如果key对应的值不能解析为数字类型，则返回一个错误。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override long DecrementValueBy(string key, int count)
        {
            // Example: a stored value of 10 with count 3 gives 7, and a negative count raises the
            // value.
            return _Database.StringDecrement(key, count);
        }
        /// <summary>
        /// 对存储在key上的散列表dataKey对应的数字做减amount操作。如果key或dataKey不存在，则在操作之前，dataKey对应的值会被置为0，与给定的数字类型无关。
        /// 如果dataKey对应的值不能解析为数字类型，则返回一个错误。
        /// </summary>
        /// <param name="hashKey"></param>
        /// <param name="dataKey"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override long DecrementValueInHash(string hashKey, string dataKey, int count)
        {
            // Lowers the field by count. A missing field starts from 0, so count 5 on a new field
            // returns -5.
            return _Database.HashDecrement(hashKey, dataKey, count);
        }
        /// <summary>
        /// 从队列中弹出第一个元素.PopItemFromList
        /// 
        /// 此方法StackExchange不支持。
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        public override string DequeueItemFromList(string listId)
        {
            throw new NotSupportedException("StackExchange不支持此方法，官方建议使用发布/订阅模式代替。");
        }
        /// <summary>
        /// 将新值追加到队列的末尾.PushItemToList
        /// 
        /// 此方法StackExchange不支持。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="value"></param>
        public override void EnqueueItemOnList(string listId, string value)
        {
            throw new NotSupportedException("StackExchange不支持此方法，官方建议使用发布/订阅模式代替。");
        }
        /// <summary>
        /// 指定key的失效时间点。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expireAt"></param>
        /// <returns>成功返回true</returns>
        public override bool ExpireEntryAt(string key, DateTime expireAt)
        {
            // EXPIREAT built from the DateTime; returns false when the key does not exist.
            return _Database.KeyExpire(key, expireAt);
        }
        /// <summary>
        /// 指定key的失效时长。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expireIn"></param>
        /// <returns></returns>
        public override bool ExpireEntryIn(string key, TimeSpan expireIn)
        {
            bool retVal = true;
            long threadIdenfity = 0;
            // In pipeline mode the expiry is only queued and true is returned at once. The real
            // outcome appears as a bool in the array from ExcePipeline, at the position of this
            // command.
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // Both dictionaries are indexed directly, so they must hold entries for
                // threadIdenfity; CreatPipelineMode adds the two together.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].KeyExpireAsync(key, expireIn));
            }
            else
                retVal = _Database.KeyExpire(key, expireIn);
            return retVal;
        }
        /// <summary>
        /// 清除所有数据，此方法不支持
        /// </summary>
        public override void FlushDb()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 从指定哈希表获取所有的key-value。
        /// </summary>
        /// <param name="hashId"></param>
        /// <returns></returns>
        public override Dictionary<string, string> GetAllEntriesFromHash(string hashId)
        {
            // HGETALL; each HashEntry is turned into a string pair before the dictionary is built,
            // so a hash with no fields gives no entries.
            return _Database.HashGetAll(hashId).ConvertAllX<HashEntry, KeyValuePair<string, string>>(p => new KeyValuePair<string, string>(p.Name, p.Value)).ToArray().ToDictionary();
        }
        /// <summary>
        /// 获得某个列表
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        public override List<string> GetAllItemsFromList(string listId)
        {
            // The range 0 to -1 covers the whole list; a missing key gives an empty list.
            return new List<string>(_Database.ListRange(listId, 0, -1).ToStringArray());
        }
        /// <summary>
        /// 获得指定set的所有元素
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override HashSet<string> GetAllItemsFromSet(string setId)
        {
            // SMEMBERS; the HashSet does not keep any order.
            return new HashSet<string>(_Database.SetMembers(setId).ToStringArray());
        }
        /// <summary>
        /// 按索引顺序列出指定的有序集合(由低到高排序)
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override List<string> GetAllItemsFromSortedSet(string setId)
        {
            // Ranks 0 to -1 span every member, lowest score first; equal scores follow the byte
            // order of the members.
            var items = _Database.SortedSetRangeByRank(setId, 0, -1, Order.Ascending).ToStringArray();
            return new List<string>(items);
        }
        /// <summary>
        /// 按索引顺序列出指定的有序集合(由高到低排序)
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override List<string> GetAllItemsFromSortedSetDesc(string setId)
        {
            var items = _Database.SortedSetRangeByRank(setId, 0, -1, Order.Descending).ToStringArray();
            return new List<string>(items);
        }
        /// <summary>
        /// 获取redis库中所有的key。
        /// </summary>
        /// <returns></returns>
        public override List<string> GetAllKeys()
        {
            var retVal = new List<string>();
            // Enumerates every key of Db on the first endpoint's server. The library pages through
            // SCAN where the server supports it, and ToArray pulls all pages before this returns.
            var array = _Server.Keys((int)Db).ToArray();
            if (array != null)
                retVal = array.Select(p => (string)p).ToList();
            return retVal;
        }
        public override IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId)
        {
            // Ranks 0 to -1 cover the whole set, lowest score first.
            return _Database.SortedSetRangeByRankWithScores(setId, 0, -1, Order.Ascending).ToStringDictionary();
        }
        /// <summary>
        /// 获得key对应的值，并设置此key新的值，并返回key原来的值。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string GetAndSetEntry(string key, string value)
        {
            // GETSET returns the previous value, or null when the key did not exist. The new value
            // is stored with no expiry.
            return _Database.StringGetSet(key, value);
        }
        /// <summary>
        /// 返回给定集合与其他给定集合的差异
        /// </summary>
        /// <param name="fromSetId"></param>
        /// <param name="withSetIds"></param>
        /// <returns></returns>
        public override HashSet<string> GetDifferencesFromSet(string fromSetId, params string[] withSetIds)
        {
            // fromSetId must come first, because SDIFF subtracts every later set from the first.
            // Example: {a,b,c} with {b} and {c,d} gives {a}.
            var setIds = new List<RedisKey>(withSetIds.ConvertAllX<string, RedisKey>(p => p));
            setIds.Insert(0, fromSetId);
            return new HashSet<string>(_Database.SetCombine(SetOperation.Difference, setIds.ToArray()).ToStringArray());
        }
        /// <summary>
        /// 返回指定id的对象。若类型未标记[Serializable]，返回null。
        /// 
        /// 此方法无探针代码。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public override T GetFromHash<T>(object id)
        {
            // The key is built by UrnKey<T> from id. The hash fields are serialized to JSON as one
            // object and read back as T, so field names have to match T's member names.
            string urn = this.UrnKey<T>(id);
            return JsonUtilities.FastFromJson<T>(JsonUtilities.FastToJson(GetAllEntriesFromHash(urn)));
        }
        /// <summary>
        /// 获取某个哈希散列中的元素个数。
        /// </summary>
        /// <param name="hashId"></param>
        /// <returns></returns>
        public override long GetHashCount(string hashId)
        {
            return _Database.HashLength(hashId);
        }
        /// <summary>
        /// 返回某个哈希散列中的keys
        /// </summary>
        /// <param name="hashId"></param>
        /// <returns></returns>
        public override List<string> GetHashKeys(string hashId)
        {
            var retVal = new List<string>();
            var array = _Database.HashKeys(hashId);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        /// <summary>
        /// 返回某个哈希表中所有值的集合
        /// </summary>
        /// <param name="hashId"></param>
        /// <returns></returns>
        public override List<string> GetHashValues(string hashId)
        {
            var retVal = new List<string>();
            long threadIdenfity = 0;
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // Queues HVALS and returns the still empty list at once; the values come back as a
                // string array in ExcePipeline's results.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].HashValuesAsync(hashId));
            }
            else
            {
                var array = _Database.HashValues(hashId);
                if (array != null)
                    retVal.AddRange(array.ToStringArray());
            }
            return retVal;
        }
        /// <summary>
        /// 返回给定集合的交集
        /// </summary>
        /// <param name="setIds"></param>
        /// <returns></returns>
        public override HashSet<string> GetIntersectFromSets(params string[] setIds)
        {
            // SINTER over all given sets. A missing set counts as empty, which makes the whole
            // intersection empty.
            return new HashSet<string>(_Database.SetCombine(SetOperation.Intersect, setIds.Select(p => (RedisKey)p).ToArray()).ToStringArray());
        }
        /// <summary>
        /// 获取集合中指定索引位置的元素。0表示第一个元素，1表示第二个元素，-1表示最后一个元素，-2表示倒数第二个元素，以此类推。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="listIndex"></param>
        /// <returns></returns>
        public override string GetItemFromList(string listId, int listIndex)
        {
            // LINDEX; gives null when the index is out of range or the list is missing.
            return _Database.ListGetByIndex(listId, listIndex);
        }
        /// <summary>
        /// 获取指定集合元素的索引顺序（由低到高排序）。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override long GetItemIndexInSortedSet(string setId, string value)
        {
            // ZRANK gives no value for a missing member or set, and that case is mapped to -1.
            long? retVal = _Database.SortedSetRank(setId, value, Order.Ascending);
            return retVal.HasValue ? retVal.Value : -1L;
        }
        /// <summary>
        /// 获取指定集合元素的索引顺序（由高到低排序）。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override long GetItemIndexInSortedSetDesc(string setId, string value)
        {
            // Ranks are counted from the highest score, so the top member has rank 0.
            long? retVal = _Database.SortedSetRank(setId, value, Order.Descending);
            return retVal.HasValue ? retVal.Value : -1L;
        }
        /// <summary>
        /// 获取某个有序集合指定value的分数。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override double? GetItemScoreInSortedSet(string setId, string value)
        {
            // Null when the member or the set is missing.
            return _Database.SortedSetScore(setId, value);
        }
        /// <summary>
        /// 获得列表中元素的个数。
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        public override long GetListCount(string listId)
        {
            // LLEN; 0 for a missing key.
            return _Database.ListLength(listId);
        }
        /// <summary>
        /// 从给定的set中随机获取一个元素。
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override string GetRandomItemFromSet(string setId)
        {
            // SRANDMEMBER leaves the member in place; it gives null for an empty or missing set.
            return _Database.SetRandomMember(setId);
        }
        /// <summary>
        /// 随机获取库中任意一个key
        /// </summary>
        /// <returns></returns>
        public override string GetRandomKey()
        {
            // RANDOMKEY in Db; null when the database is empty.
            return _Database.KeyRandom();
        }
        /// <summary>
        /// 获得某个区间列表的元素
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="startingFrom"></param>
        /// <param name="endingAt"></param>
        /// <returns></returns>
        public override List<string> GetRangeFromList(string listId, int startingFrom, int endingAt)
        {
            var retVal = new List<string>();
            // Both ends are inclusive and may count back from the tail when negative. Example: 0
            // and 2 give the first three elements.
            var array = _Database.ListRange(listId, startingFrom, endingAt);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        /// <summary>
        /// 获得某个列表根据索引排序后某个区间的元素
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="startingFrom"></param>
        /// <param name="endingAt"></param>
        /// <returns></returns>
        public override List<string> GetRangeFromSortedList(string listId, int startingFrom, int endingAt)
        {
            var retVal = new List<string>();
            // Reads a sorted set by rank, lowest score first, with both ends inclusive.
            var array = _Database.SortedSetRangeByRank(listId, startingFrom, endingAt, Order.Ascending);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        /// <summary>
        /// 获取有序集合中指定索引范围的元素，按照索引顺序（由低到高排序）。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="fromRank"></param>
        /// <param name="toRank"></param>
        /// <returns></returns>
        public override List<string> GetRangeFromSortedSet(string setId, int fromRank, int toRank)
        {
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByRank(setId, fromRank, toRank, Order.Ascending);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        /// <summary>
        /// 获取有序集合中指定分数区间内的元素，按照索引顺序（由高到低排序），距离大的在前面。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="fromScore"></param>
        /// <param name="toScore"></param>
        /// <returns></returns>
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore)
        {
            var retVal = new List<string>();
            // ZRANGEBYSCORE in descending order, with both bounds inclusive (Exclude.None).
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            // String bounds become scores through GetLexicalScore; for example, b gives 98 * 256^3
            // = 1644167168. This only matches sets whose scores were made the same way, as
            // AddItemToSortedSet(setId, value) does.
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            var retVal = new List<string>();
            // A missing skip means start at the first match, and a missing take becomes -1, which
            // returns all remaining matches. Example: skip 10 and take 5 return matches 11 to 15.
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Descending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore)
        {
            var retVal = new List<string>();
            // The default arguments give ascending order with both bounds inclusive.
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            var retVal = new List<string>();
            var array = _Database.SortedSetRangeByScore(setId, fromScore, toScore);
            if (array != null)
                retVal.AddRange(array.ToStringArray());
            return retVal;
        }
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            // Follows the same paging rules as the descending overloads: skip defaults to 0, and
            // take defaults to -1, meaning all.
            return new List<string>(_Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringArray());
        }
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return new List<string>(_Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringArray());
        }
        public override List<string> GetRangeFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            return new List<string>(_Database.SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringArray());
        }
        public override List<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            // Ranks are counted from the highest score.
            return new List<string>(_Database.SortedSetRangeByRank(setId, fromRank, toRank, Order.Descending).ToStringArray());
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSet(string setId, int fromRank, int toRank)
        {
            return _Database.SortedSetRangeByRankWithScores(setId, fromRank, toRank, Order.Ascending).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Descending).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Descending).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Descending).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Descending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Descending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByHighestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Descending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, long fromScore, long toScore, int? skip, int? take)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, double fromScore, double toScore, int? skip, int? take)
        {
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetByLowestScore(string setId, string fromStringScore, string toStringScore, int? skip, int? take)
        {
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            return _Database.SortedSetRangeByScoreWithScores(setId, fromScore, toScore, Exclude.None, Order.Ascending, skip.HasValue ? skip.Value : 0, take.HasValue ? take.Value : -1).ToStringDictionary();
        }
        public override IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank)
        {
            return _Database.SortedSetRangeByRankWithScores(setId, fromRank, toRank, Order.Descending).ToStringDictionary();
        }
        /// <summary>
        /// 返回set中元素的个数。
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override long GetSetCount(string setId)
        {
            return _Database.SetLength(setId);
        }
        public override List<string> GetSortedEntryValues(string key, int startingFrom, int endingAt)
        {
            return new List<string>(_Database.Sort(key, startingFrom, endingAt, Order.Ascending, SortType.Alphabetic).ToStringArray());
        }
        public override long GetSortedSetCount(string setId)
        {
            // ZCOUNT from negative to positive infinity counts every member.
            var stats = _Database.SortedSetLength(setId, double.NegativeInfinity, double.PositiveInfinity);
            return stats;
        }
        public override long GetSortedSetCount(string setId, double fromScore, double toScore)
        {
            var stats = _Database.SortedSetLength(setId, fromScore, toScore);
            return stats;
        }
        public override long GetSortedSetCount(string setId, long fromScore, long toScore)
        {
            var stats = _Database.SortedSetLength(setId, fromScore, toScore);
            return stats;
        }
        public override long GetSortedSetCount(string setId, string fromStringScore, string toStringScore)
        {
            // Both bounds go through GetLexicalScore. Example: a to b counts members scored from
            // 1627389952 to 1644167168, inclusive.
            double fromScore = GetLexicalScore(fromStringScore);
            double toScore = GetLexicalScore(toStringScore);
            var stats = _Database.SortedSetLength(setId, fromScore, toScore);
            return stats;
        }
        /// <summary>
        /// 截取key所对应的value字符串
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fromIndex"></param>
        /// <param name="toIndex"></param>
        /// <returns></returns>
        public override string GetSubstring(string key, int fromIndex, int toIndex)
        {
            // GETRANGE with inclusive offsets that may be negative. Example: on hello, 1 and 3
            // give ell.
            return _Database.StringGetRange(key, fromIndex, toIndex);
        }
        public override TimeSpan GetTimeToLive(string key)
        {
            // KeyTimeToLive has no value for a missing key or for a key without expiry. Both give
            // a zero TimeSpan, so the two cases cannot be told apart here.
            var retVal = _Database.KeyTimeToLive(key);
            return retVal.HasValue ? retVal.Value : new TimeSpan(0);
        }
        /// <summary>
        /// 返回给定集合的并集
        /// </summary>
        /// <param name="setIds"></param>
        /// <returns></returns>
        public override HashSet<string> GetUnionFromSets(params string[] setIds)
        {
            // SUNION over all given sets.
            return new HashSet<string>(_Database.SetCombine(SetOperation.Union, setIds.Select(p => (RedisKey)p).ToArray()).ToStringArray());
        }
        public override string GetValue(string key)
        {
            string retVal = string.Empty;
            long threadIdenfity = 0;
            // In pipeline mode the GET is queued and string.Empty is returned at once. The value
            // arrives in ExcePipeline's results, as null for a missing key.
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].StringGetAsync(key));
            }
            else
                retVal = _Database.StringGet(key);
            return retVal;
        }
        public override string GetValueFromHash(string hashId, string key)
        {
            string retVal = "";
            long threadIdenfity = 0;
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // Follows the same pipeline rule as GetValue: HGET is queued and an empty string
                // is returned. Outside pipeline mode a missing field gives null.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].HashGetAsync(hashId, key));
            }
            else
                retVal = _Database.HashGet(hashId, key);
            return retVal;
        }
        /// <summary>
        /// 返回哈希表中指定存储位置的值。
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public override List<string> GetValuesFromHash(string hashId, params string[] keys)
        {
            // HMGET keeps the order of keys, and a missing field gives a null entry.
            return new List<string>(_Database.HashGet(hashId, keys.Select(p => (RedisValue)p).ToArray()).ToStringArray());
        }
        /// <summary>
        /// 返回给定keys对应的value列表。
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public override List<string> GetValues(List<string> keys)
        {
            // MGET in key order; missing keys give null entries.
            return new List<string>(_Database.StringGet(keys.ConvertAll<RedisKey>(p => p).ToArray()).ToStringArray());
        }
        /// <summary>
        /// 返回给定keys对应的value列表。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keys"></param>
        /// <returns></returns>
        public override List<T> GetValues<T>(List<string> keys)
        {
            // Every entry, including a missing one, goes through JsonUtilities.FastFromJson.
            return new List<T>(_Database.StringGet(keys.ConvertAll<RedisKey>(p => p).ToArray()).ConvertAllX(p => JsonUtilities.FastFromJson<T>(p)));
        }
        /// <summary>
        /// 返回给定的多个key及其对应的value。
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public override Dictionary<string, string> GetValuesMap(List<string> keys)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();
            // MGET answers with one value per requested key, in the same order, so index i belongs
            // to keys[i].
            var list = _Database.StringGet(keys.ConvertAll<RedisKey>(p => p).ToArray());
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                string val = string.Empty;
                // Guards against a reply shorter than keys: such a key maps to string.Empty, as a
                // missing key does. A key listed twice makes Dictionary.Add throw
                // ArgumentException.
                if (i < list.Length)
                {
                    var item = list[i];
                    if (item.HasValue)
                        val = list[i].ToString();
                }
                retVal.Add(key, val);
            }
            return retVal;
        }
        /// <summary>
        /// 返回给定的多个key及其对应的value。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keys"></param>
        /// <returns></returns>
        public override Dictionary<string, T> GetValuesMap<T>(List<string> keys)
        {
            Dictionary<string, T> retVal = new Dictionary<string, T>();
            var list = _Database.StringGet(keys.ConvertAll<RedisKey>(p => p).ToArray());
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                // Missing keys map to default(T); only values that exist are deserialized.
                T val = default(T);
                if (i < list.Length)
                {
                    var item = list[i];
                    if (item.HasValue)
                        val = JsonUtilities.FastFromJson<T>(list[i].ToString());
                }
                retVal.Add(key, val);
            }
            return retVal;
        }
        /// <summary>
        /// 判断某个dataKey是否存在
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public override bool HashContainsEntry(string hashId, string key)
        {
            return _Database.HashExists(hashId, key);
        }
        /// <summary>
        /// 判断指定的sha1对应的lua代码是否已经在redis服务器存在。
        /// </summary>
        /// <param name="sha1Ref"></param>
        /// <returns></returns>
        public override bool HasLuaScript(string sha1Ref)
        {
            return IsSHA1(sha1Ref);
        }
        /// <summary>
        /// 在某个集合的值上增加某个值。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <param name="incrementBy"></param>
        /// <returns></returns>
        public override double IncrementItemInSortedSet(string setId, string value, long incrementBy)
        {
            // ZINCRBY returns the member's new score. A missing member starts from 0, so
            // incrementing by 5 gives 5.
            return _Database.SortedSetIncrement(setId, value, incrementBy);
        }
        /// <summary>
        /// 在某个集合的值上增加某个值。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <param name="incrementBy"></param>
        /// <returns></returns>
        public override double IncrementItemInSortedSet(string setId, string value, double incrementBy)
        {
            return _Database.SortedSetIncrement(setId, value, incrementBy);
        }
        /// <summary>
        /// 将key对应的数字加1。如果key不存在，则在操作之前，key对应的值会被置为0。
        /// 如果key对应的值不能解析为数字类型，则返回一个错误。
        /// 本操作的值限制在 64 位(bit)有符号数字表示之内。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override long IncrementValue(string key)
        {
            // INCR; a missing key starts at 0, so the first call returns 1.
            return _Database.StringIncrement(key);
        }
        /// <summary>
        /// 将key对应的数字增加count。如果key不存在，则在操作之前，key对应的值会被置为0。
        /// 如果key对应的值不能解析为数字类型，则返回一个错误。
        /// 本操作的值限制在 64 位(bit)有符号数字表示之内。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override long IncrementValueBy(string key, int count)
        {
            // INCRBY; a stored value of 7 with count 3 gives 10.
            return _Database.StringIncrement(key, count);
        }
        /// <summary>
        /// 将存储在key上的散列表中dataKey的数字增加amount。如果key、或dataKey不存在，则在操作之前，该dataKey对应的值会被置为0。
        /// 如果dataKey对应的值不能解析为数字类型，则返回一个错误。
        /// 本操作的值限制在 64 位(bit)有符号数字表示之内。
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <param name="incrementBy"></param>
        public override long IncrementValueInHash(string hashId, string key, int incrementBy)
        {
            // HINCRBY returns the field's new value; a missing field starts from 0.
            return _Database.HashIncrement(hashId, key, incrementBy);
        }
        /// <summary>
        /// 执行lua脚本，返回整数结果；args 依次为脚本中的 ARGV。
        /// </summary>
        public override long ExecLuaAsInt(string luaBody, params string[] args)
        {
            // EVAL with the script text and no KEYS; the reply is converted to long.
            return (long)_Database.ScriptEvaluate(luaBody, null, args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 执行lua脚本，返回整数结果；keys 为脚本中的 KEYS，args 为 ARGV。
        /// </summary>
        public override long ExecLuaAsInt(string luaBody, string[] keys, string[] args)
        {
            return (long)_Database.ScriptEvaluate(luaBody, keys.ConvertAllX<string, RedisKey>(p => p).ToArray(), args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 执行lua脚本，返回字符串列表。
        /// </summary>
        public override List<string> ExecLuaAsList(string luaBody, params string[] args)
        {
            // The reply is converted to a string array before it is copied into the list.
            return new List<string>((string[])_Database.ScriptEvaluate(luaBody, null, args.ConvertAllX<string, RedisValue>(p => p).ToArray()));
        }
        /// <summary>
        /// 执行lua脚本，返回字符串列表。
        /// </summary>
        public override List<string> ExecLuaAsList(string luaBody, string[] keys, string[] args)
        {
            return new List<string>((string[])_Database.ScriptEvaluate(luaBody, keys.ConvertAllX<string, RedisKey>(p => p).ToArray(), args.ConvertAllX<string, RedisValue>(p => p).ToArray()));
        }
        /// <summary>
        /// 执行lua脚本，返回字符串。
        /// </summary>
        public override string ExecLuaAsString(string luaBody, params string[] args)
        {
            return (string)_Database.ScriptEvaluate(luaBody, null, args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 执行lua脚本，返回字符串。
        /// </summary>
        public override string ExecLuaAsString(string luaBody, string[] keys, string[] args)
        {
            return (string)_Database.ScriptEvaluate(luaBody, keys.ConvertAllX<string, RedisKey>(p => p).ToArray(), args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 按sha1执行服务器上已有的lua脚本，返回整数结果。
        /// </summary>
        public override long ExecLuaShaAsInt(string sha1, params string[] args)
        {
            // Convert.FromHexString turns the 40 hex digits into the 20-byte hash, so
            // ScriptEvaluate sends EVALSHA. It throws FormatException for text that is not hex of
            // even length, and the server answers with an error when it has no script with that
            // hash.
            return (long)_Database.ScriptEvaluate(Convert.FromHexString(sha1), null, args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 按sha1执行服务器上已有的lua脚本，返回整数结果。
        /// </summary>
        public override long ExecLuaShaAsInt(string sha1, string[] keys, string[] args)
        {
            return (long)_Database.ScriptEvaluate(Convert.FromHexString(sha1), keys.ConvertAllX<string, RedisKey>(p => p).ToArray(), args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 按sha1执行服务器上已有的lua脚本，返回字符串列表。
        /// </summary>
        public override List<string> ExecLuaShaAsList(string sha1, params string[] args)
        {
            return new List<string>((string[])_Database.ScriptEvaluate(Convert.FromHexString(sha1), null, args.ConvertAllX<string, RedisValue>(p => p).ToArray()));
        }
        /// <summary>
        /// 按sha1执行服务器上已有的lua脚本，返回字符串列表。
        /// </summary>
        public override List<string> ExecLuaShaAsList(string sha1, string[] keys, string[] args)
        {
            return new List<string>((string[])_Database.ScriptEvaluate(Convert.FromHexString(sha1), keys.ConvertAllX<string, RedisKey>(p => p).ToArray(), args.ConvertAllX<string, RedisValue>(p => p).ToArray()));
        }
        /// <summary>
        /// 按sha1执行服务器上已有的lua脚本，返回字符串。
        /// </summary>
        public override string ExecLuaShaAsString(string sha1, params string[] args)
        {
            return (string)_Database.ScriptEvaluate(Convert.FromHexString(sha1), null, args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 按sha1执行服务器上已有的lua脚本，返回字符串。
        /// </summary>
        public override string ExecLuaShaAsString(string sha1, string[] keys, string[] args)
        {
            return (string)_Database.ScriptEvaluate(Convert.FromHexString(sha1), keys.ConvertAllX<string, RedisKey>(p => p).ToArray(), args.ConvertAllX<string, RedisValue>(p => p).ToArray());
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        public override void KillRunningLuaScript()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public override string LoadLuaScript(string body)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 将某个值从一个set移动到另一个set。
        /// </summary>
        /// <param name="fromSetId"></param>
        /// <param name="toSetId"></param>
        /// <param name="item"></param>
        public override void MoveBetweenSets(string fromSetId, string toSetId, string item)
        {
            // SMOVE; its bool, telling whether the item was moved, is not returned.
            _Database.SetMove(fromSetId, toSetId, item);
        }
        /// <summary>
        /// 传入两个list参数，将第一个list中右侧（后面）的元素移动到第二个list中左侧（头部）。
        /// RPOPLPUSH是个原子操作，effect such as:
        /// 假如source队列中有五个数{one,two,three,four,five}
        /// 右侧（后面）进左侧（头部）出操作：RPOPLPUSH source destination 得到的结果为：destination队列为{five},source队列为{one,two,three,four}。
        /// destination:目标是指将source中右侧末尾抛出的元素入放到destination的左侧,那么如果不存在destination队列程序会自行创建
        /// 这个队列的是定义为destination，左侧的出的值--右侧进的值
        /// </summary>
        /// <param name="fromListId"></param>
        /// <param name="toListId"></param>
        public override string PopAndPushItemBetweenLists(string fromListId, string toListId)
        {
            // RPOPLPUSH; null when the source list is empty.
            return _Database.ListRightPopLeftPush(fromListId, toListId);
        }
        /// <summary>
        /// 从某个列表中移除最后一个值。
        /// </summary>
        /// <param name="listId"></param>
        public override string PopItemFromList(string listId)
        {
            // RPOP; null for an empty or missing list.
            return _Database.ListRightPop(listId);
        }
        /// <summary>
        /// 从指定集合中随机移除一个值。
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override string PopItemFromSet(string setId)
        {
            // SPOP removes and returns a random member; it gives null for an empty set.
            return _Database.SetPop(setId);
        }
        /// <summary>
        /// 弹出最高分元素.ZREVRANGE. Gets the last element in the sorted set and removes it.
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override string PopItemWithHighestScoreFromSortedSet(string setId)
        {
            string retVal = "";
            if (!String.IsNullOrEmpty(setId))
            {
                // Both commands are queued in one MULTI/EXEC, so no other client can change the
                // set between reading the member and removing it.
                var transaction = _Database.CreateTransaction();
                // Rank -1 is the member with the highest score. The task completes only when
                // Execute runs the transaction.
                var range = transaction.SortedSetRangeByRankAsync(setId, -1, -1, Order.Ascending);
                transaction.SortedSetRemoveRangeByRankAsync(setId, -1, -1);
                transaction.Execute();

                // An empty or missing set leaves the range empty, and the method then returns an
                // empty string.
                if (range.Result != null && range.Result.Length > 0)
                {
                    retVal = range.Result[0];
                }
            }
            return retVal;
        }
        /// <summary>
        /// 弹出最低分元素.ZRANGE. Gets the first element in the sorted set and removes it.
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override string PopItemWithLowestScoreFromSortedSet(string setId)
        {
            string retVal = "";
            if (!String.IsNullOrEmpty(setId))
            {
                var transaction = _Database.CreateTransaction();
                // Rank 0 is the member with the lowest score.
                var range = transaction.SortedSetRangeByRankAsync(setId, 0, 0, Order.Ascending);
                transaction.SortedSetRemoveRangeByRankAsync(setId, 0, 0);
                transaction.Execute();

                if (range.Result != null && range.Result.Length > 0)
                {
                    retVal = range.Result[0];
                }
            }
            return retVal;
        }
        /// <summary>
        /// 弹出最低分元素.ZRANGE. Gets the first element in the sorted set and removes it.
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override RedisPopTransactionLockObject PopItemWithLowestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue)
        {
            itemValue = "";
            double score = 0;
            RedisPopTransactionLockObject retVal = null;
            if (!String.IsNullOrEmpty(setId))
            {
                // Runs as one script on the server. It takes the lowest-ranked member with its
                // score, records it in the hash popTranHashKey (field = member, value = score) and
                // removes it from the set. An empty set returns an empty array and changes
                // nothing.
                string luaBody = @"local itemValue = {};
                                    itemValue = redis.call(""ZRANGE"",@popSetid,0,0,""WITHSCORES"");
                                    if #itemValue > 0 then
                                        redis.call(""HSET"",@popHashKey,itemValue[1],itemValue[2]);
                                        redis.call(""ZREMRANGEBYRANK"",@popSetid,0,0);
                                    end
                                    return itemValue";
                // Prepare rewrites the @popSetid and @popHashKey names into script parameters, and
                // the anonymous object below supplies them by name. popSetid, being a RedisKey, is
                // passed as a key; the string popHashKey is passed as an argument.
                var redisLuaScript = LuaScript.Prepare(luaBody);
                // The script is loaded on the first endpoint's server on every call, and
                // ScriptEvaluate then runs the loaded version.
                var serverRedisScript = _Server.ScriptLoad(redisLuaScript);

                var res = _Database.ScriptEvaluate(serverRedisScript, new { popSetid = (RedisKey)setId, popHashKey = popTranHashKey });
                if (!res.IsNull)
                {
                    // A WITHSCORES reply alternates member and score, so index 0 holds the member
                    // and index 1 the score as text.
                    string[] array = (string[])res;
                    if (array.Length > 0)
                    {
                        itemValue = array[0];
                    }
                    if (array.Length > 1)
                    {
                        // If the score text does not parse, score stays 0.
                        double.TryParse(array[1], out score);
                    }
                }

            }
            // An empty itemValue gives null; it comes from an empty set or from a null or empty
            // setId. Otherwise the returned object carries the set, the hash key, the member and
            // its score.
            if (!string.IsNullOrEmpty(itemValue))
            {
                retVal = new RedisPopTransactionLockObject(_Database, setId, popTranHashKey, itemValue, score);
            }
            return retVal;
        }
        /// <summary>
        /// 弹出最高分元素.ZREVRANGE. Gets the last element in the sorted set and removes it.
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public override RedisPopTransactionLockObject PopItemWithHighestScoreFromSortedSet(string setId, string popTranHashKey, out string itemValue)
        {
            itemValue = "";
            double score = 0;
            RedisPopTransactionLockObject retVal = null;
            if (!String.IsNullOrEmpty(setId))
            {
                // Same script as the lowest-score variant, but at rank -1, the member with the
                // highest score.
                string luaBody = @"local itemValue = {};
                                    itemValue = redis.call(""ZRANGE"",@popSetid,-1,-1,""WITHSCORES"");
                                    if #itemValue > 0 then
                                        redis.call(""HSET"",@popHashKey,itemValue[1],itemValue[2]);
                                        redis.call(""ZREMRANGEBYRANK"",@popSetid,-1,-1);
                                    end
                                    return itemValue";
                var redisLuaScript = LuaScript.Prepare(luaBody);
                var serverRedisScript = _Server.ScriptLoad(redisLuaScript);

                var res = _Database.ScriptEvaluate(serverRedisScript, new { popSetid = (RedisKey)setId, popHashKey = popTranHashKey });
                if (!res.IsNull)
                {
                    string[] array = (string[])res;
                    if (array.Length > 0)
                    {
                        itemValue = array[0];
                    }
                    if (array.Length > 1)
                    {
                        double.TryParse(array[1], out score);
                    }
                }
            }
            if (!string.IsNullOrEmpty(itemValue))
            {
                retVal = new RedisPopTransactionLockObject(_Database, setId, popTranHashKey, itemValue, score);
            }
            return retVal;
        }
        /// <summary>
        /// 将某个值添加到某个key中。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="value"></param>
        public override void PushItemToList(string listId, string value)
        {
            // RPUSH, the same command AddItemToList sends.
            _Database.ListRightPush(listId, value);
        }

        /// <summary>
        /// 清空队列
        /// </summary>
        /// <param name="listId"></param>
        public override void RemoveAllFromList(string listId)
        {
            // Start 1 and end 0 leave an empty range, so the server removes every element and
            // with them the key.
            _Database.ListTrim(listId, 1, 0);
        }
        /// <summary>
        /// 清空加载到redis服务器的所有lua代码。
        /// </summary>
        public override void RemoveAllLuaScripts()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 从队列中移除最后一个元素，并返回结果。
        /// 此方法已被证实非原子操作。
        /// </summary>
        /// <param name="listId"></param>
        public override string RemoveEndFromList(string listId)
        {
            // RPOP; null for an empty list.
            return _Database.ListRightPop(listId);
        }
        /// <summary>
        /// 删除指定key的值。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override bool RemoveEntry(params string[] args)
        {
            // DEL over all keys in one command; true when at least one of them existed.
            return _Database.KeyDelete(args.ConvertAllX<string, RedisKey>(p => p).ToArray()) > 0;
        }
        /// <summary>
        /// 删除存储在key上的哈希表中的指定存储位置。
        /// 不存在指定key的哈希表、或指定存储位置不存在将被忽略，并返回false。
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        public override bool RemoveEntryFromHash(string hashId, string key)
        {
            bool retVal = true;
            long threadIdenfity = 0;
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // A queued HDEL returns true at once; the real bool lands in ExcePipeline's
                // results.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].HashDeleteAsync(hashId, key));
            }
            else
                retVal = _Database.HashDelete(hashId, key);
            return retVal;
        }
        /// <summary>
        /// 从列表中删除所有值为value的元素，并返回删除元素的数量。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="value"></param>
        public override long RemoveItemFromList(string listId, string value)
        {
            // LREM with count 0 removes every occurrence and returns how many were removed.
            return _Database.ListRemove(listId, value);
        }
        /// <summary>
        /// 从列表中删除最多count个值为value的元素，并返回删除元素的数量。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="value"></param>
        /// <param name="noOfMatches"></param>
        public override long RemoveItemFromList(string listId, string value, int noOfMatches)
        {
            // LREM count: a positive value removes up to that many from the head, a negative one
            // from the tail, and 0 removes all. Example: list a,b,a,a with value a and -2 leaves
            // a,b.
            return _Database.ListRemove(listId, value, noOfMatches);
        }
        /// <summary>
        /// 将某个值item从某个set中移除掉。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="item"></param>
        public override void RemoveItemFromSet(string setId, string item)
        {
            // SREM; the count of removed members is not returned.
            _Database.SetRemove(setId, item);
        }
        /// <summary>
        /// 从集合中删除某个元素。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        public override bool RemoveItemFromSortedSet(string setId, string value)
        {
            // ZREM; false when the member was not in the set.
            return _Database.SortedSetRemove(setId, value);
        }
        /// <summary>
        /// 从集合中删除指定索引范围的元素，按照索引顺序（由低到高）。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="minRank"></param>
        /// <param name="maxRank"></param>
        public override long RemoveRangeFromSortedSet(string setId, int minRank, int maxRank)
        {
            // ZREMRANGEBYRANK with inclusive ranks; 0 and 1 remove the two lowest-scored members,
            // and the number removed is returned.
            return _Database.SortedSetRemoveRangeByRank(setId, minRank, maxRank);
        }
        /// <summary>
        /// 从集合中删除指定分数区间的元素。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="fromScore"></param>
        /// <param name="toScore"></param>
        public override long RemoveRangeFromSortedSetByScore(string setId, long fromScore, long toScore)
        {
            // ZREMRANGEBYSCORE with both bounds inclusive.
            return _Database.SortedSetRemoveRangeByScore(setId, fromScore, toScore);
        }
        public override long RemoveRangeFromSortedSetByScore(string setId, double fromScore, double toScore)
        {
            return _Database.SortedSetRemoveRangeByScore(setId, fromScore, toScore);
        }
        /// <summary>
        /// 从队列中移除第一个元素，并返回结果。
        /// 此方法已被证实非原子操作。
        /// </summary>
        /// <param name="listId"></param>
        public override string RemoveStartFromList(string listId)
        {
            // LPOP; null for an empty list.
            return _Database.ListLeftPop(listId);
        }
        /// <summary>
        /// 对某个key重命名。
        /// </summary>
        /// <param name="fromName"></param>
        /// <param name="toName"></param>
        public override void RenameKey(string fromName, string toName)
        {
            // RENAME overwrites toName if it exists, and the server returns an error when fromName
            // is missing.
            _Database.KeyRename(fromName, toName);
        }
        /// <summary>
        /// 后台进行AOF重写
        /// </summary>
        public override void RewriteAppendOnlyFileAsync()
        {
            // BGREWRITEAOF on the first endpoint's server only.
            _Server.Save(SaveType.BackgroundRewriteAppendOnlyFile);
        }
        /// <summary>
        /// 保存所有数据到磁盘
        /// </summary>
        public override void Save()
        {
            // SAVE blocks that server until the snapshot is written.
            _Server.Save(SaveType.ForegroundSave);
        }
        /// <summary>
        /// 异步保存所有数据到磁盘
        /// </summary>
        public override void SaveAsync()
        {
            // BGSAVE: the server writes the snapshot in the background and the call returns at
            // once.
            _Server.Save(SaveType.BackgroundSave);
        }
        /// <summary>
        /// 搜索符合给定模式的key。
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public override List<string> SearchKeys(string pattern)
        {
            // Keys enumerates all matches of pattern in Db on the first server, and ToArray pulls
            // every page before the list is built.
            return new List<string>(_Server.Keys((int)Db, pattern).ToArray().ConvertAllX<RedisKey, string>(p => p));
        }
        /// <summary>
        /// 搜索符合给定模式的key（100条数据为一页）。
        /// 
        /// pageOffset 表示略过的个数
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageOffset"></param>
        /// <returns></returns>
        public override List<string> SearchKeys(string pattern, int pageSize = 10000, int pageOffset = 0)
        {
            // pageSize sets how many keys each SCAN round trip requests, and pageOffset how many
            // matches are skipped; cursor 0 starts from the beginning.
            return new List<string>(_Server.Keys((int)Db, pattern, pageSize, 0, pageOffset).ConvertAllX<RedisKey, string>(p => p));
        }
        /// <summary>
        /// 搜索符合给定模式的key，逐个交给keyFillProc处理，keyFillProc返回false时停止。
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="keyFillProc"></param>
        public override void SearchKeys(string pattern, Func<string, bool> keyFillProc)
        {
            // The enumerable is lazy and fetches 10000 keys per page as the loop asks for them.
            var enumerable = _Server.Keys((int)Db, pattern, 10000, CommandFlags.PreferSlave);
            foreach (RedisKey item in enumerable)
            {
                string key = item;
                // Returning false stops the loop, so later pages are never requested.
                if (!keyFillProc(key))
                {
                    break;
                }
            }
        }
        /// <summary>
        /// 批量创建或更新key及其对应的value。
        /// </summary>
        /// <param name="map"></param>
        public override void SetAll(Dictionary<string, string> map)
        {
            // MSET of all pairs in one command, none of them with an expiry.
            _Database.StringSet(map.ToArray().ConvertAllX<KeyValuePair<string, string>, KeyValuePair<RedisKey, RedisValue>>(p => new KeyValuePair<RedisKey, RedisValue>(p.Key, p.Value)).ToArray());
        }
        /// <summary>
        /// 批量创建或更新keys及其对应的values。
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        public override void SetAll(IEnumerable<string> keys, IEnumerable<string> values)
        {
            // Keys and values are paired by position.
            Dictionary<RedisKey, RedisValue> map = new Dictionary<RedisKey, RedisValue>();
            string[] keyArray = keys.ToArray();
            string[] valueArray = values.ToArray();
            for (int i = 0; i < keyArray.Length; i++)
            {
                RedisKey key = keyArray[i];
                // A key without a matching value gets an empty string, and surplus values are
                // ignored. Example: keys k1,k2 with values v1 store k1=v1 and an empty k2.
                RedisValue value = string.Empty;
                if (i < valueArray.Length)
                    value = valueArray[i];
                // A key listed twice throws ArgumentException here, before anything is sent.
                map.Add(key, value);
            }

            _Database.StringSet(map.ToArray());
        }
        /// <summary>
        /// 判断指定set中是否存在某个值。
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool SetContainsItem(string setId, string item)
        {
            // SISMEMBER.
            return _Database.SetContains(setId, item);
        }
        /// <summary>
        /// 设置某个key的值。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public override void SetEntry(string key, string value)
        {
            _Database.StringSet(key, value);
        }
        /// <summary>
        /// 设置某个key的值及过期时长。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expireIn"></param>
        public override void SetEntry(string key, string value, TimeSpan expireIn)
        {
            long threadIdenfity = 0;
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // In pipeline mode the SET with expiry is queued; its bool result appears in
                // ExcePipeline's output.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].StringSetAsync(key, value, expireIn));
            }
            else
                _Database.StringSet(key, value, expireIn, When.Always);
        }
        /// <summary>
        /// 指定key如果不存在，则设置。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SetEntryIfNotExists(string key, string value)
        {
            bool retVal = false;
            // SET with NX: false when the key already exists. No expiry is set.
            retVal = _Database.StringSet(key, value, null, When.NotExists);
            return retVal;
        }
        /// <summary>
        /// 指定key如果不存在，则设置及过期时长。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expireIn"></param>
        /// <returns></returns>
        public override bool SetEntryIfNotExists(string key, string value, TimeSpan expireIn)
        {
            bool retVal = false;
            // SET with NX and expiry in one command, so the expiry is applied only when the key
            // was created.
            retVal = _Database.StringSet(key, value, expireIn, When.NotExists);
            return retVal;
        }
        /// <summary>
        /// 在指定哈希散列的指定存储位置上设置或修改值。如果key不存在，则创建并设置。
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public override bool SetEntryInHash(string hashId, string key, string value)
        {
            bool retVal = true;
            long threadIdenfity = 0;
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // A queued HSET returns true at once. Outside pipeline mode HashSet returns true
                // only when the field was new, and false when an existing field was overwritten.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].HashSetAsync(hashId, key, value));
            }
            else
                retVal = _Database.HashSet(hashId, key, value);
            return retVal;
        }
        /// <summary>
        /// 判断指定哈希表的指定存储位置如果不存在，则设置。
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SetEntryInHashIfNotExists(string hashId, string key, string value)
        {
            bool retVal = false;
            if (!_Database.HashExists(hashId, key))
                retVal = _Database.HashSet(hashId, key, value);
            return retVal;
        }
        /// <summary>
        /// 设置集合中指定位置的元素。0表示第一个元素，1表示第二个元素，-1表示最后一个元素，-2表示倒数第二个元素。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="listIndex"></param>
        /// <param name="value"></param>
        public override void SetItemInList(string listId, int listIndex, string value)
        {
            // LSET; an index outside the list makes the server return an error.
            _Database.ListSetByIndex(listId, listIndex, value);
        }
        /// <summary>
        /// 在存储位置1上设置或修改对应的值，在存储位置2上设置或修改对应的值，...，等等。如果key不存在，则创建并设置。
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="keyValuePairs"></param>
        public override void SetRangeInHash(string hashId, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
        {
            // The pairs are converted before the mode check, so both paths send the same HSET with
            // all fields.
            var array = keyValuePairs.ConvertAllX<KeyValuePair<string, string>, HashEntry>(p => new HashEntry(p.Key, p.Value)).ToArray();
            long threadIdenfity = 0;
            if (this.IsInPipelineMode(out threadIdenfity))
            {
                // HashSetAsync with several entries gives a Task without a result, so ExcePipeline
                // reports null for this command.
                _PipelineTasks[threadIdenfity].Add(_PipelineChanels[threadIdenfity].HashSetAsync(hashId, array));
            }
            else
                _Database.HashSet(hashId, array);
        }
        /// <summary>
        /// 关闭redis服务。
        /// </summary>
        public override void Shutdown()
        {
            // SHUTDOWN of the first endpoint's server.
            _Server.Shutdown();
        }
        /// <summary>
        /// 判断是否存在某个集合
        /// </summary>
        /// <param name="setId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SortedSetContainsItem(string setId, string value)
        {
            // Membership is tested through ZSCORE: any score, including 0, means the member is
            // present.
            return _Database.SortedSetScore(setId, value).HasValue;
        }
        public override void StoreAsHash<T>(T entity)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 返回给定集合与其他给定集合的差异且存储到新的集合。
        /// </summary>
        /// <param name="intoSetId"></param>
        /// <param name="fromSetId"></param>
        /// <param name="withSetIds"></param>
        public override void StoreDifferencesFromSet(string intoSetId, string fromSetId, params string[] withSetIds)
        {
            var setIds = new List<string>(withSetIds);
            setIds.Insert(0, fromSetId);
            // fromSetId must come first; SDIFFSTORE overwrites intoSetId with the difference.
            _Database.SetCombineAndStore(SetOperation.Difference, intoSetId, setIds.ConvertAll<RedisKey>(p => p).ToArray());
        }
        /// <summary>
        ///返回给定集合的交集且存储到新的集合。
        /// </summary>
        /// <param name="intoSetId"></param>
        /// <param name="setIds"></param>
        public override void StoreIntersectFromSets(string intoSetId, params string[] setIds)
        {
            // SINTERSTORE overwrites intoSetId with the intersection.
            _Database.SetCombineAndStore(SetOperation.Intersect, intoSetId, setIds.Select(p => (RedisKey)p).ToArray());
        }
        /// <summary>
        /// 返回给定的多个有序集合的交集中的某个member的分数和，存储到一个新的有序集合destinationid中；如果destinationid已经存在，则覆盖。
        ///
        /// 注：当一个member属于所有有序集合时，该member成为交集的一员。新的member的分数是所有有序集合中该member的分数之和。
        /// * 如果destinationid成功的创建了有序集合，返回destinationid有序集合的大小；如果失败，返回0.
        /// * 
        /// * 联合操作也支持类似的用法，具体参考redis相关的命令。
        /// </summary>
        /// <param name="intoSetId"></param>
        /// <param name="setIds"></param>
        /// <returns></returns>
        public override long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds)
        {
            // ZINTERSTORE with no weights and SUM aggregation. Example: a member scored 2 in one
            // set and 3 in the other is stored with 5, and the size of intoSetId is returned.
            return _Database.SortedSetCombineAndStore(SetOperation.Intersect, intoSetId, setIds.Select(p => (RedisKey)p).ToArray(), null, Aggregate.Sum);
        }
        public override object StoreObject(object entity)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 返回给定集合的并集且覆盖存储到新的集合中。
        /// </summary>
        /// <param name="intoSetId"></param>
        /// <param name="setIds"></param>
        public override void StoreUnionFromSets(string intoSetId, params string[] setIds)
        {
            // SUNIONSTORE overwrites intoSetId.
            _Database.SetCombineAndStore(SetOperation.Union, intoSetId, setIds.Select(p => (RedisKey)p).ToArray());
        }
        /// <summary>
        /// 返回给定的多个有序集合的并集中的某个member的分数和，存储到一个新的有序集合destinationid中；如果destinationid已经存在，则覆盖。
        ///
        /// 注：当一个member属于所有有序集合时，该member成为并集的一员。新的member的分数是所有有序集合中该member的分数之和。
        /// * 如果destinationid成功的创建了有序集合，返回destinationid有序集合的大小；如果失败，返回0.
        /// </summary>
        /// <param name="intoSetId"></param>
        /// <param name="setIds"></param>
        public override long StoreUnionFromSortedSets(string intoSetId, params string[] setIds)
        {
            // ZUNIONSTORE with SUM: a member found in only one set keeps its score, and one found
            // in several gets the sum.
            return _Database.SortedSetCombineAndStore(SetOperation.Union, intoSetId, setIds.Select(p => (RedisKey)p).ToArray(), null, Aggregate.Sum);
        }
        /// <summary>
        /// 此操作将让list只保留指定区间（包括左右端点）的元素，区间以偏移量Start和End指定。超过索引总数的数自动忽略。
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="keepStartingFrom"></param>
        /// <param name="keepEndingAt"></param>
        public override void TrimList(string listId, int keepStartingFrom, int keepEndingAt)
        {
            // LTRIM with inclusive ends. Example: 0 and 9 keep the first ten elements.
            _Database.ListTrim(listId, keepStartingFrom, keepEndingAt);
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        public override void UnWatch()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        /// <param name="keys"></param>
        public override void Watch(params string[] keys)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        /// <param name="sha1Refs"></param>
        /// <returns></returns>
        public override Dictionary<string, bool> WhichLuaScriptsExists(params string[] sha1Refs)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entities"></param>
        public override void WriteAll<TEntity>(IEnumerable<TEntity> entities)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 插入一个key-value，若已存在此key-->覆盖。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool Add<T>(string key, T value)
        {
            // Serialized with ServiceStack.Text's SerializeToString, while Set and Replace use
            // JsonUtilities.FastToJson and Get<T> reads with FastFromJson. The SET overwrites the
            // value and drops any earlier expiry.
            return _Database.StringSet(key, value.SerializeToString());
        }
        /// <summary>
        /// 插入一个key-value和过期时长，若已存在此key-->覆盖。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiresIn"></param>
        /// <returns></returns>
        public override bool Add<T>(string key, T value, TimeSpan expiresIn)
        {
            // The TimeSpan becomes the key's expiry in the same SET.
            bool retVal = _Database.StringSet(key, value.SerializeToString(), expiresIn);
            return retVal;
        }
        /// <summary>
        /// 插入一个key-value和失效期时长，若已存在此key-->覆盖。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiresAt"></param>
        /// <returns></returns>
        public override bool Add<T>(string key, T value, DateTime expiresAt)
        {
            // The expiry is the time from DateTime.Now to expiresAt. Example: expiresAt ten
            // minutes ahead gives a ten-minute expiry.
            bool retVal = _Database.StringSet(key, value.SerializeToString(), expiresAt.Subtract(DateTime.Now));
            return retVal;
        }
        /// <summary>
        /// 将key对应的数字减amount。如果key不存在，则在操作之前，key对应的值会被置为0
        /// </summary>
        /// <param name="key"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public override long Decrement(string key, uint amount)
        {
            // DECRBY with amount widened to long; a missing key starts at 0.
            long retVal = _Database.StringDecrement(key, amount);
            return retVal;
        }
        /// <summary>
        /// 此方法不支持
        /// </summary>
        public override void FlushAll()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 获取指定key的value。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public override T Get<T>(string key)
        {
            T retVal = default(T);
            // A missing key, or a stored value that is empty or only whitespace, yields
            // default(T).
            var res = _Database.StringGet(key);
            if (res.HasValue)
            {
                string item = res;
                if (!string.IsNullOrWhiteSpace(item))
                    retVal = JsonUtilities.FastFromJson<T>(item);
            }
            return retVal;
        }
        /// <summary>
        /// 获取多个key及其对应的value。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keys"></param>
        /// <returns></returns>
        public override IDictionary<string, T> GetAll<T>(IEnumerable<string> keys)
        {
            IDictionary<string, T> map = new Dictionary<string, T>();
            string[] keyArray = keys.ToArray();
            // MGET in key order, with each reply deserialized by FastFromJson, so valueArray[i]
            // belongs to keyArray[i].
            var valueArray = _Database.StringGet(keys.ConvertAllX<string, RedisKey>(p => p).ToArray()).ConvertAllX(p => JsonUtilities.FastFromJson<T>(p)).ToArray();
            for (var i = 0; i < keyArray.Length; i++)
            {
                var key = keyArray[i];
                T val = default(T);
                if (i < keyArray.Length)
                    val = valueArray[i];
                // Dictionary.Add throws ArgumentException when keys contains the same key twice.
                map.Add(key, val);
            }
            return map;
        }
        /// <summary>
        /// 将key对应的数字加amount。如果key不存在，则在操作之前，key对应的值会被置为0
        /// </summary>
        /// <param name="key"></param>
        /// <param name="amount"></param>
        public override long Increment(string key, uint amount)
        {
            // INCRBY with amount widened to long.
            return _Database.StringIncrement(key, amount);
        }
        /// <summary>
        /// 删除key和其对应的value。
        /// </summary>
        /// <param name="key"></param>
        public override bool Remove(string key)
        {
            // DEL; false when the key did not exist.
            return _Database.KeyDelete(key);
        }
        /// <summary>
        /// 删除多个key和其对应的value。
        /// </summary>
        /// <param name="keys"></param>
        public override void RemoveAll(IEnumerable<string> keys)
        {
            // One DEL for all keys; the count deleted is discarded.
            _Database.KeyDelete(keys.ConvertAllX<string, RedisKey>(p => p).ToArray());
        }
        /// <summary>
        /// 替换某个已经存在的key的值。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool Replace<T>(string key, T value)
        {
            bool retVal = false;
            // EXISTS and SET are separate commands. The value is written only if the key existed
            // at the check, and the SET removes the key's expiry.
            var isExists = _Database.KeyExists(key);
            if (isExists)
                retVal = _Database.StringSet(key, JsonUtilities.FastToJson(value));
            return retVal;
        }
        /// <summary>
        /// 替换某个已经存在的key的值并重置过期时长。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiresIn"></param>
        /// <returns></returns>
        public override bool Replace<T>(string key, T value, TimeSpan expiresIn)
        {
            bool retVal = false;
            // Same existence check as above; the new expiry replaces the old one.
            var isExists = _Database.KeyExists(key);
            if (isExists)
                retVal = _Database.StringSet(key, JsonUtilities.FastToJson(value), expiresIn);
            return retVal;
        }
        /// <summary>
        /// 替换某个已经存在的key的值并重置失效期时长。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiresAt"></param>
        /// <returns></returns>
        public override bool Replace<T>(string key, T value, DateTime expiresAt)
        {
            bool retVal = false;
            var isExists = _Database.KeyExists(key);
            // The expiry is measured from DateTime.Now to expiresAt, as in Add.
            if (isExists)
                retVal = _Database.StringSet(key, JsonUtilities.FastToJson(value), expiresAt.Subtract(DateTime.Now));
            return retVal;
        }

        /// <summary>
        /// 添加或者更新一个key的值。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public override bool Set<T>(string key, T value)
        {
            // SET with When.Always and no expiry, so any existing expiry is removed.
            var retVal = _Database.StringSet(key, JsonUtilities.FastToJson(value), null, When.Always);
            return retVal;
        }
        /// <summary>
        /// 添加或者更新一个key的值和过期时长。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public override bool Set<T>(string key, T value, TimeSpan expiresIn)
        {
            var retVal = _Database.StringSet(key, JsonUtilities.FastToJson(value), expiresIn, When.Always);
            return retVal;
        }
        /// <summary>
        /// 添加或者更新一个key的值和失效期时长。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiresAt"></param>
        public override bool Set<T>(string key, T value, DateTime expiresAt)
        {
            // The expiry is computed from DateTime.Now, as in Add with a DateTime.
            var retVal = _Database.StringSet(key, JsonUtilities.FastToJson(value), expiresAt.Subtract(DateTime.Now), When.Always);
            return retVal;
        }
        /// <summary>
        /// 批量添加或者更新多个key和其对应的value。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="values"></param>
        public override void SetAll<T>(IDictionary<string, T> values)
        {
            // Each value is serialized with FastToJson, and all pairs go out in one MSET.
            _Database.StringSet(values.ConvertAllX<KeyValuePair<string, T>, KeyValuePair<RedisKey, RedisValue>>(p => new KeyValuePair<RedisKey, RedisValue>((RedisKey)p.Key, JsonUtilities.FastToJson(p.Value))).ToArray());
        }

        public override ICommonTypedRedisClient<T> GetTypedClient<T>()
        {
            // The typed client is given this instance to work through.
            return new StackExchangeTypedRedisClient<T>(this);
        }

        /// <summary>
        /// 此方法为将string转化为有相似功能的数字。https://github.com/antirez/redis/blob/3.0/src/t_zset.c#L1549
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double GetLexicalScore(string value)
        {
            // Null and empty strings score 0.
            if (string.IsNullOrEmpty(value))
                return 0;
            double score = 0;
            // The first four characters are weighted by 256 to the third, second, first and zeroth
            // power, and later characters never count. Example: ab gives 97 * 16777216 + 98 *
            // 65536 = 1633812480, and abcd and abcde get the same score.
            if (!(value.Length < 1))
                score += ((int)value[0]) * Math.Pow(256.0, 3.0);
            if (!(value.Length < 2))
                score += ((int)value[1]) * Math.Pow(256.0, 2.0);
            if (!(value.Length < 3))
                score += ((int)value[2]) * Math.Pow(256.0, 1.0);
            if (!(value.Length < 4))
                score += (int)value[3];
            return score;
        }


        #region 扩展方法


        public RedisType KeyType(RedisKey key, CommandFlags flags = CommandFlags.None)
        {
            // TYPE of the key with the flags passed through; a missing key gives RedisType.None.
            return _Database.KeyType(key, flags);
        }


        public long ListInsertBefore(RedisKey key, RedisValue pivot, RedisValue value, CommandFlags flags = CommandFlags.None)
        {
            // LINSERT BEFORE pivot; returns the new length, or -1 when pivot is not found.
            return _Database.ListInsertBefore(key, pivot, value, flags);
        }

        public long ListInsertAfter(RedisKey key, RedisValue pivot, RedisValue value, CommandFlags flags = CommandFlags.None)
        {
            // LINSERT AFTER pivot, with the same return rules.
            return _Database.ListInsertAfter(key, pivot, value, flags);
        }

        public ITransaction CreateTransaction(object asyncState)
        {
            // A transaction on the current database; commands queued on it run only when its
            // Execute is called.
            return _Database.CreateTransaction(asyncState);
        }

        internal static bool IsSHA1(string script)
        {
            // True only for exactly 40 hexadecimal digits, in either case; null gives false.
            return script != null && sha1.IsMatch(script);
        }

        /// <summary>
        /// 重新建立连接。
        /// </summary>
        public void ReConnect()
        {
            // Unlike ReConectToServer, this leaves _InternalRedisClient alone, raises no events
            // and does not touch the reconnect flags. It only swaps the lazy connection under the
            // lock.
            bool lockTaken = false;
            _InstanceLock.Enter(ref lockTaken);
            if (lockTaken)
            {
                try
                {
                    // A Lazy that was never created is dropped without connecting; a created one
                    // is disposed before it is replaced.
                    if (lazyConnection.IsValueCreated)
                    {
                        lazyConnection.Value.Dispose();
                    }
                    // The next command connects through Connect, which attaches the event handlers
                    // to the new connection.
                    lazyConnection = new Lazy<ConnectionMultiplexer>(() =>
                    {
                        return Connect(_ConfigOptions);
                    });
                }
                finally
                {
                    _InstanceLock.Exit();
                }
            }
        }

        /// <summary>
        /// 释放此对象占用的非托管资源,由调用者来管理释放托管资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is true for an explicit Dispose call, and only then are the multiplexers
            // disposed.
            if (disposing)
            {
                // Disposes _InternalRedisClient and, once it has been created, the lazily created
                // connection used for commands.
                if (_InternalRedisClient != null)
                {
                    _InternalRedisClient.Dispose();
                    _InternalRedisClient = null;
                }
                // IsValueCreated is checked so that disposing never opens a connection just to
                // close it.
                if (lazyConnection.IsValueCreated)
                {
                    lazyConnection.Value.Dispose();
                }
            }
            //调用者不调用dispose时，系统资源进行垃圾回收前会调用Dispose(false)
            base.Dispose(disposing);
        }


        protected override void CreatPipelineMode(long threadIdentify)
        {
            // The batch is taken from the current database before the checks, so changing Db later
            // does not affect commands queued on it.
            var batchPipelineClient = _Database.CreateBatch();
            List<Task> pipelineTask = new List<Task>();
            // Calling this a second time for the same identity, with no DisposePipelineMode in
            // between, throws and keeps the first batch.
            if (_PipelineChanels.ContainsKey(threadIdentify))
                throw new InvalidOperationException("上一个管道（批量）操作模式还没结束，不能开启新的管道（批量）操作模式。");
            // A task list left over from an earlier pipeline is dropped, so results start fresh.
            if (_PipelineTasks.ContainsKey(threadIdentify))
            {
                _PipelineTasks.TryRemove(threadIdentify, out _);
            }
            // Both entries are added together, because the pipeline-aware methods index both
            // dictionaries directly.
            _PipelineChanels.TryAdd(threadIdentify, batchPipelineClient);
            _PipelineTasks.TryAdd(threadIdentify, pipelineTask);

        }


        protected override object[] ExcePipeline(long threadIdentify)
        {
            // Throws when no batch exists for this identity.
            if (!_PipelineChanels.ContainsKey(threadIdentify))
                throw new InvalidOperationException("当前不是管道（批量）操作模式，不能执行此方法。");
            var batchPipelineClient = _PipelineChanels[threadIdentify];
            // Execute sends all queued commands together. The tasks complete as replies arrive,
            // and reading Result below waits for each one.
            batchPipelineClient.Execute();

            List<object> retVal = new List<object>();
            List<Task> pipelineTask = new List<Task>();
            if (_PipelineTasks.ContainsKey(threadIdentify))
                pipelineTask = _PipelineTasks[threadIdentify];
            // Results are returned in the order the commands were queued, one entry per command. A
            // RedisValue without a value, or a null array, gives a null entry.
            foreach (var tsk in pipelineTask)
            {
                // Each task is matched by its result type. Example: GetValue, SetEntryInHash and
                // GetHashValues queued in that order give a string (or null), a bool and a string
                // array.
                if (tsk is Task<RedisValue>)
                {
                    var task = tsk as Task<RedisValue>;
                    retVal.Add((string)task.Result);
                }
                else if (tsk is Task<string>)
                {
                    var task = tsk as Task<string>;
                    retVal.Add(task.Result);
                }
                else if (tsk is Task<bool>)
                {
                    var task = tsk as Task<bool>;
                    retVal.Add(task.Result);
                }
                else if (tsk is Task<int>)
                {
                    var task = tsk as Task<int>;
                    retVal.Add(task.Result);
                }
                else if (tsk is Task<long>)
                {
                    var task = tsk as Task<long>;
                    retVal.Add(task.Result);
                }
                else if (tsk is Task<RedisValue[]>)
                {
                    var task = tsk as Task<RedisValue[]>;
                    retVal.Add(task.Result == null ? null : task.Result.ToStringArray());
                }
                else
                {
                    // A task without one of the listed result types, such as the plain Task from
                    // SetRangeInHash, adds null, so positions still line up with the queued
                    // commands.
                    retVal.Add(null);
                }
            }
            // The batch and the tasks stay registered; DisposePipelineMode must remove them before
            // this identity can start another pipeline.
            return retVal.ToArray();
        }



        protected override void DisposePipelineMode(long threadIdentify)
        {
            // Removing a missing entry does nothing, so calling this twice, or without a pipeline,
            // has no effect.
            if (_PipelineChanels.ContainsKey(threadIdentify))
                _PipelineChanels.TryRemove(threadIdentify, out _);
            if (_PipelineTasks.ContainsKey(threadIdentify))
                _PipelineTasks.TryRemove(threadIdentify, out _);
        }


        /// <summary>
        /// 用于向指定删key的地理坐标集合中加入一个地理名称和对应的地理坐标。如果key不存在，那么会执行“按需创建”操作。
        /// </summary>
        /// <param name="key">key名称</param>
        /// <param name="longitude">地理坐标（经度）</param>
        /// <param name="latitude">地理坐标（纬度）</param>
        /// <param name="member">地理维度名称</param>
        /// <returns></returns>
        public override bool GeoAdd(string key, double longitude, double latitude, string member)
        {
            RedisKey redisKey = key;
            RedisValue name = member;
            // GEOADD; true when the member was new, false when only its position was updated.
            return _Database.GeoAdd(redisKey, longitude, latitude, name);
        }

        /// <summary>
        /// 用于删除key和删除key对应的集合里面的一个地理名称和这个地名对应的地图坐标。
        /// </summary>
        /// <param name="key">需要被删除的key</param>
        /// <param name="member">需要删除的地理坐标集合成员。即需要被删除的地理信息</param>
        /// <returns></returns>
        public override bool GeoRemove(string key, string member)
        {
            // GEOREM, which is ZREM on the geo set. It removes only the member, and the key
            // disappears only when the set becomes empty.
            return _Database.GeoRemove(key, member);
        }

        /// <summary>
        /// 命令用于返回key集合中的某个name对应的地理坐标，结果有经度和纬度组成。
        /// </summary>
        /// <param name="key">key名称</param>
        /// <param name="member">地理坐标集合中的一个名词</param>
        /// <returns></returns>
        public override GeoPositionEntity GeoPosition(string key, string member)
        {
            RedisKey redisKey = key;
            RedisValue name = member;
            // GEOPOS has no position for a missing member or key, and that case gives null here.
            var geoPosition = _Database.GeoPosition(redisKey, name);
            if (geoPosition != null)
            {
                GeoPositionEntity entity = new GeoPositionEntity(geoPosition.Value.Longitude, geoPosition.Value.Latitude);
                return entity;
            }
            return null;
        }

        /// <summary>
        /// 用于计算指定的两个地点之间的距离。
        /// </summary>
        /// <param name="key1">当key1和key2相同的时候执行的是计算两个地点之间的距离，当key1和key2不同的时候执行的是，计算一个地点到另外一个地点的地点距离。</param>
        /// <param name="member1">地理坐标集合中的某一个地点</param> 
        /// <param name="key2">当key1和key2相同的时候执行的是计算两个地点之间的距离，当key1和key2不同的时候执行的是，计算一个地点到另外一个地点的地点距离</param>
        /// <param name="member2">地理坐标集合中的某一个地点</param>
        /// <param name="userMeters">是否使用单位米，是米就设置为true 否则设置为false 以千米为单位</param>
        /// <returns></returns>
        public override double? GeoDistance(string key1, string member1, string key2, string member2, bool userMeters = true)
        {
            // When both keys are the same, the server computes the distance with GEODIST.
            if (key1 == key2)
            {
                return GeoDistance(key1, member1, member2, userMeters);
            }
            // GEODIST reads one key only, so the two positions are read from their own keys and
            // measured with the haversine formula and earth radius that Redis itself uses.
            GeoPositionEntity from = GeoPosition(key1, member1);
            GeoPositionEntity to = GeoPosition(key2, member2);
            // If either member is missing, no distance is returned.
            if (from == null || to == null)
            {
                return null;
            }
            // Both latitudes converted to radians.
            double lat1 = from.Latitude * Math.PI / 180, lat2 = to.Latitude * Math.PI / 180;
            // u is the sine of half the latitude difference. v multiplies the longitude difference
            // by pi/360, which converts it to radians and halves it in one step.
            double u = Math.Sin((lat2 - lat1) / 2), v = Math.Sin((to.Longitude - from.Longitude) * Math.PI / 360);
            // Haversine: 2r·asin(sqrt(u² + cos lat1 · cos lat2 · v²)), with r = 6372797.560856
            // metres. Example: two points on the equator one degree of longitude apart give u = 0
            // and v = sin(pi/360), about 111226 metres.
            double meters = 2 * 6372797.560856 * Math.Asin(Math.Sqrt(u * u + Math.Cos(lat1) * Math.Cos(lat2) * v * v));
            // Kilometres are the metres divided by 1000, about 111.226 in that example.
            return userMeters ? meters : meters / 1000;
        }

        /// <summary>
        /// 用于计算指定的两个地点之间的距离
        /// </summary>
        /// <param name="key">当key1和key2相同的时候执行的是计算两个地点之间的距离</param>
        /// <param name="member1">地理坐标集合中的某一个地点</param> 
        /// <param name="member2">地理坐标集合中的某一个地点</param>
        /// <param name="userMeters">是否使用单位米，是米就设置为true 否则设置为false 以千米为单位</param>
        /// <returns></returns>
        public override double? GeoDistance(string key, string member1, string member2, bool userMeters = true)
        {
            if (userMeters)
            {
                // GeoDistance defaults to metres; it gives null when either member is missing.
                return _Database.GeoDistance(key, member1, member2);
            }
            else
            {
                return _Database.GeoDistance(key, member1, member2, GeoUnit.Kilometers);
            }
        }

        /// <summary>
        /// 获取以当前点为地图中心的，半径radius为单位的，包含在结果范围内的元素名称的列表。
        /// </summary>
        /// <param name="key">需要查询的key名称</param>
        /// <param name="member">key中需要检索的地图元素的名称</param>
        /// <param name="radius">范围半径默认单位为米</param>
        /// <param name="userMeters">是否将结果按照米变化，如果为false则是以千米为单位</param>
        /// <param name="count">显示的最多地理坐标记录数量 -1表示显示所有数量</param>
        /// <param name="order">检索结果的排列方式，asc表示升序 desc表示降序</param>
        /// <returns></returns>
        public override  List<GeoPositionResultEntity> GeoRadius(string key, string member, double radius, bool userMeters = true, int count = -1, string order = "ASC")
        {
            List<GeoPositionResultEntity> resultList = new List<GeoPositionResultEntity>();
            // The unit applies both to radius and to the returned distances.
            GeoUnit unit = userMeters ? GeoUnit.Meters : GeoUnit.Kilometers;
            Order sortOrder = Order.Ascending;
            // The comparison is exact and case-sensitive, so any text other than ASC, including
            // asc, sorts descending.
            if (order != "ASC")
            {
                sortOrder = Order.Descending;
            }
            // GEORADIUS around the member's own position; count -1 returns every match.
            var radiusResultArray = _Database.GeoRadius(key,member, radius, unit,count,sortOrder);
            if(radiusResultArray!=null && radiusResultArray.Any())
            {
                foreach(var radiusResult in radiusResultArray)
                {
                    GeoPositionResultEntity geo = new GeoPositionResultEntity();
                    // Distance.Value throws if the reply carries no distance; the library's
                    // default options request distances and coordinates.
                    geo.Distance = radiusResult.Distance.Value;
                    geo.Member = radiusResult.Member.ToString();
                    geo.Hash = radiusResult.Hash;
                    geo.Position = new GeoPositionEntity();
                    // Without coordinates in the reply, Position stays a new GeoPositionEntity
                    // with default values.
                    if (radiusResult.Position.HasValue)
                    {
                        geo.Position.Latitude = radiusResult.Position.Value.Latitude;
                        geo.Position.Longitude = radiusResult.Position.Value.Longitude;
                    }
                    resultList.Add(geo);
                }
            }
            return resultList;
        }

        /// <summary>
        /// 获取以指定坐标为地图中心的，半径radius为单位的，包含在结果范围内的元素名称的列表。
        /// </summary>
        /// <param name="key">需要查询的key名称</param>
        /// <param name="longitude">地理坐标（经度）</param>
        /// <param name="latitude">地理坐标（纬度）</param>
        /// <param name="radius">范围半径默认单位为米</param>
        /// <param name="userMeters">是否将结果按照米变化，如果为false则是以千米为单位</param>
        /// <param name="count">显示的最多地理坐标记录数量 -1表示显示所有数量</param>
        /// <param name="order">检索结果的排列方式，asc表示升序 desc表示降序</param>
        /// <returns></returns>
        public override List<GeoPositionResultEntity> GeoRadius(string key, double longitude, double latitude, double radius, bool userMeters = true, int count = -1, string order = "ASC")
        {
            List<GeoPositionResultEntity> resultList = new List<GeoPositionResultEntity>();
            GeoUnit unit = userMeters ? GeoUnit.Meters : GeoUnit.Kilometers;
            Order sortOrder = Order.Ascending;
            if (order != "ASC")
            {
                sortOrder = Order.Descending;
            }
            // Works like the member overload, but is centred on the given longitude and latitude.
            var radiusResultArray = _Database.GeoRadius(key, longitude, latitude, radius, unit, count, sortOrder);
            if (radiusResultArray != null && radiusResultArray.Any())
            {
                foreach (var radiusResult in radiusResultArray)
                {
                    GeoPositionResultEntity geo = new GeoPositionResultEntity();
                    geo.Distance = radiusResult.Distance.Value;
                    geo.Member = radiusResult.Member.ToString();
                    geo.Hash = radiusResult.Hash;
                    geo.Position = new GeoPositionEntity();
                    if (radiusResult.Position.HasValue)
                    {
                        geo.Position.Latitude = radiusResult.Position.Value.Latitude;
                        geo.Position.Longitude = radiusResult.Position.Value.Longitude;
                    }
                    resultList.Add(geo);
                }
            }
            return resultList;
        }



        /// <summary>
        ///  用于返回一个或者是多个Redis集合对应元素的GeoHash值
        /// </summary>
        /// <param name="key">key名称</param>
        /// <param name="member">查询的地理坐标集合中的某一个名词</param>
        /// <returns></returns>
        public override string GeoHash(string key,string member)
        {
            // GEOHASH of one member as a string; null for a missing member.
            return _Database.GeoHash(key, member);
        }



        #endregion

        /// <summary>
        /// Compiled once and shared by all instances. It is anchored at both ends, so longer or
        /// shorter strings fail to match.
        /// </summary>
        private static readonly Regex sha1 = new Regex("^[0-9a-f]{40}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
