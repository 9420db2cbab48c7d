/*
 * Disposes an object only if it implements IDisposable. Null and non-disposable objects are
 * skipped, and an exception thrown by Dispose is logged instead of rethrown.
 */
using System;

namespace DotNet.Utilities
{
    /// <summary>
    /// 释放对象：对象实现 IDisposable 时释放，异常写入日志
    /// </summary>
    public static class DisposeHelper
    {
        public static void TryDispose(object instance)
        {
            try
            {
                (instance as IDisposable)?.Dispose();
            }
            catch (Exception ex)
            {
                LogUtilities.WriteException(ex);
            }
        }
    }
}
