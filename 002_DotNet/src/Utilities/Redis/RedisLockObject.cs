/*
 * Defines disposable guard objects meant to wrap a block in a using statement. RedisLockObject
 * releases a Redis lock on dispose. The pipeline and transaction guards end the pipeline or
 * transaction opened on the common client under a thread identifier. RedisPopTransactionLockObject
 * tracks one value popped from a sorted-set queue and parked in a hash. Commit removes the value
 * from the hash, while Rollback puts it back into the queue and removes it from the hash in one
 * Redis transaction. Dispose retries an unfinished commit or rollback, or rolls back when neither
 * was called.
 */
using StackExchange.Redis;
using System;
using System.Threading;

namespace DotNet.Utilities.Redis
{
    /// <summary>
    ///用于资源定位的Redis的分布式锁对象；
    /// 只许使用using语句锁定一段代码，保障线程安全，不许使用Lock方式定位对象。
    /// </summary>
    public class RedisLockObject : IDisposable
    {
        #region 属性

        /// <summary>
        /// Redis客户端
        /// </summary>
        private IDatabase _RedisClient = null;
        /// <summary>
        /// redis  key
        /// </summary>
        private string _RedisKey = null;

        /// <summary>
        /// 上次成功锁定时的过期时间
        /// </summary>
        private TimeSpan _ExpireTime = default(TimeSpan);

        /// <summary>
        /// 锁定Redis时的，指定的值
        /// </summary>
        private string _LockValue = "";


        #endregion

        /// <summary>
        /// Instances are created only inside this assembly. lockValue must be the value the lock
        /// was taken with, because StackExchange.Redis LockRelease deletes the key only while it
        /// still holds that value.
        /// </summary>
        internal RedisLockObject(IDatabase redisClient, string lockKey, string lockValue, TimeSpan expire)
        {
            _RedisClient = redisClient;
            this._RedisKey = lockKey;
            this._LockValue = lockValue;
        }

        #region 接口

        /// <summary>
        /// With a null client this does nothing. A second Dispose calls LockRelease again, and it
        /// finds the value gone and deletes nothing.
        /// </summary>
        public void Dispose()
        {
            if (_RedisClient != null)
            {
                _RedisClient.LockRelease(_RedisKey, _LockValue);
            }
        }

        #endregion
    }

    /// <summary>
    /// 用于Redis的管道使用的锁对象；
    /// 只许使用using语句锁定一段代码，保障线程安全，不许使用Lock方式定位对象。
    /// </summary>
    public class RedisPiplineLockObject : IDisposable
    {
        #region 属性

        /// <summary>
        /// Redis客户端
        /// </summary>
        private CommonRedis.ICommonRedisClient _RedisClient = null;

        /// <summary>
        /// 线程标识
        /// </summary>
        private long _ThreadIdentify = 0;

        /// <summary>
        /// Exposes the identifier that Dispose later passes to EndPipeline, so the pipeline opened
        /// for that identifier is the one closed.
        /// </summary>
        public long ThreadIdentify { get { return _ThreadIdentify; } }

        #endregion

        internal RedisPiplineLockObject(CommonRedis.ICommonRedisClient  redisClient, long threadIdentify)
        {
            _RedisClient = redisClient;
            _ThreadIdentify = threadIdentify;
        }

        /// <summary>
        /// Ends the pipeline when the using block exits, including when it exits through an
        /// exception.
        /// </summary>
        public void Dispose()
        {
            if (_RedisClient != null)
            {
                //取消管道
                _RedisClient.EndPipeline(_ThreadIdentify);
            }
        }
    }


    /// <summary>
    /// 用于Redis的Transaction使用的锁对象；
    /// 只许使用using语句锁定一段代码，保障线程安全，不许使用Lock方式定位对象。
    /// </summary>
    public class RedisTransactionLockObject : IDisposable
    {
        #region 属性

        /// <summary>
        /// Redis客户端
        /// </summary>
        private CommonRedis.ICommonRedisClient _RedisClient = null;

        /// <summary>
        /// 线程标识
        /// </summary>
        private long _ThreadIdentify = 0;

        /// <summary>
        /// Exposes the identifier that Dispose later passes to EndTransaction.
        /// </summary>
        public long ThreadIdentify { get { return _ThreadIdentify; } }

        #endregion

        internal RedisTransactionLockObject(CommonRedis.ICommonRedisClient  redisClient, long threadIdentify)
        {
            _RedisClient = redisClient;
            _ThreadIdentify = threadIdentify;
        }

        /// <summary>
        /// Ends the transaction when the using block exits, including when it exits through an
        /// exception.
        /// </summary>
        public void Dispose()
        {
            if (_RedisClient != null)
            {
                //取消事务
                _RedisClient.EndTransaction(_ThreadIdentify);
            }
        }
    }

    /// <summary>
    /// POP事务缓存队列的锁对象
    /// </summary>
    public class RedisPopTransactionLockObject : IDisposable
    {
        #region 属性

        /// <summary>
        /// Redis客户端
        /// </summary>
        private IDatabase _RedisClient = null;

        /// <summary>
        /// 队列Key
        /// </summary>
        private string _QueueKey = null;

        /// <summary>
        /// 事务缓存HashID
        /// </summary>
        private string _PopTranHashKey = null;

        /// <summary>
        /// Pop出来的值
        /// </summary>
        private string _PopValue = "";

        /// <summary>
        /// 上次Pop出来的值时的Score
        /// </summary>
        private double _PopScore = double.MinValue;

        /// <summary>
        /// 事务是否已经提交？
        /// </summary>
        private bool _IsCommit = false;
        /// <summary>
        /// 事务是否已经回滚？
        /// </summary>
        private bool _IsRollback = false;

        /// <summary>
        /// 事务已经成功提交
        /// </summary>
        private bool _Committed = false;
        /// <summary>
        /// 事务是否已经回滚成功。
        /// </summary>
        private bool _Rollbacked = false;

        #endregion

        /// <summary>
        /// popScore defaults to double.MinValue, which Rollback reads as "no score given". An
        /// object built without a score and rolled back without one re-adds the value with score
        /// double.MinValue.
        /// </summary>
        internal RedisPopTransactionLockObject(IDatabase redisClient, string queueKey, string popTranHashKey, string popValue, double popScore = double.MinValue)
        {
            _RedisClient = redisClient;
            this._QueueKey = queueKey;
            this._PopTranHashKey = popTranHashKey;
            this._PopValue = popValue;
            this._PopScore = popScore;
        }

        #region 接口
        /// <summary>
        /// 提交Pop事务
        /// </summary>
        public void Commit()
        {
            // The flag is set before the try, so Dispose still sees that a commit was asked for
            // when HashDelete throws, and it retries.
            _IsCommit = true;
            try
            {
                // An empty pop value means nothing was taken, so there is nothing to delete and it
                // counts as committed, as Rollback does.
                if (!string.IsNullOrEmpty(this._PopValue))
                {
                    _RedisClient.HashDelete(_PopTranHashKey, _PopValue);
                }
                _Committed = true;
            }
            catch (Exception ex)
            {
                // The failure is only logged. _Committed stays false, and Dispose uses that to
                // retry.
                LogUtilities.WriteLine("事务提交失败，PopTranHashKey={0},PopValue = {1},异常为:{2}。", _PopTranHashKey, _PopValue, ex);
            }
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback(DateTime? ticks)
        {
            // A DateTime is turned into its Ticks count as the sorted-set score, so a later time
            // gives a larger score. Null falls back to the score stored at pop time.
            if (ticks.HasValue)
            {
                Rollback(ticks.Value.Ticks);
            }
            else
            {
                Rollback();
            }
        }


        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback()
        {
            // Uses _PopScore, which an earlier Rollback(double) may have replaced with the score
            // it was given.
            Rollback(this._PopScore);
        }


        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback(double score)
        {
            // Set before the try so Dispose knows a rollback was requested even if it throws.
            _IsRollback = true;
            // double.MinValue is the "use stored score" marker. For example,
            // Rollback(double.MinValue) with _PopScore 5 re-adds the value at 5.
            if (score.Equals(double.MinValue))
                score = this._PopScore;
            // Kept so that a retry from Dispose puts the item back at the score asked for here.
            this._PopScore = score;
            try
            {
                //务必再Pop的时间后少许延迟后回滚，防止超过缓存的过期时间严重延迟时执行回滚操作时，
                //已经被缓存过期任务生成器线程定位到该Key时，获悉已经被Pop操作取走，定位该Key，造成重复Pop操作。                
                if (!string.IsNullOrEmpty(this._PopValue))
                {
                    // The transaction sends the re-add and the hash delete together, so the value
                    // is not left both in the queue and in the hash. The queued async tasks
                    // complete when Execute runs.
                    var transaction = _RedisClient.CreateTransaction();
                    //注意Score
                    transaction.SortedSetAddAsync(this._QueueKey, this._PopValue, score);
                    transaction.HashDeleteAsync(this._PopTranHashKey, this._PopValue);
                    //异常后，不再继续执行
                    transaction.Execute(CommandFlags.None);                    
                }
                // Reached only if Execute did not throw. An empty pop value also counts as rolled
                // back.
                _Rollbacked = true;
            }
            catch (Exception ex)
            {
                LogUtilities.WriteLine("事务回滚失败，PopTranHashKey={0},PopValue = {1},Score = {2},异常为:{3}。", _PopTranHashKey, _PopValue, score, ex);
            }
        }

        public void Dispose()
        {
            // When neither Commit nor Rollback was called, the value is returned to the queue.
            bool doRollback = false;

            int tryCount = 0;
            if (!_IsCommit && !_IsRollback)
            {
                doRollback = true;
            }
            else
            {
                // A commit that was asked for but failed is retried. A commit that is not finished
                // takes precedence over a rollback that is not finished.
                if (_IsCommit && !_Committed)
                {
                    // At most four attempts with one-second sleeps between them, so up to about
                    // three seconds of waiting before giving up.
                    while (tryCount<4)
                    {
                        tryCount++;
                        this.Commit();
                        if (_Committed)
                        {
                            break;
                        }
                        else if (tryCount < 4)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    // This exception leaves Dispose and surfaces at the end of the caller's using
                    // block.
                    if (!_Committed)
                        throw new Exception("提交失败，超过最大重试次数。");
                }
                else if (_IsRollback && !_Rollbacked)
                {
                    doRollback = true;
                }


            }

            if (doRollback)
            {
                // Each attempt calls Rollback(), which reuses _PopScore, so a retry keeps the
                // score from the caller's last Rollback(double).
                while (tryCount <4)
                {
                    tryCount++;
                    this.Rollback();
                    if (_Rollbacked)
                        break;
                    else if (tryCount < 4)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    
                }
                if (!_Rollbacked)
                    throw new Exception("回滚失败，超过最大重试次数。");
            }

        }

        #endregion
    }
}
