/*
 * Sends errors to NLog through a single logger named "DotNet.Utilities", so NLog's rules for that
 * name decide where they are written.
 */
using System;
using NLog;

namespace DotNet.Utilities
{
    /// <summary>
    /// 经 NLog 写日志
    /// </summary>
    public static class NLogHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger("DotNet.Utilities");

        public static void Error(Exception exception, string message)
        {
            Logger.Error(exception, message);
        }
    }
}
