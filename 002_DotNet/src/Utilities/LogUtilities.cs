/*
 * Appends log lines to one file per day, under a Log folder in the program directory.
 */
using System;
using System.IO;

namespace DotNet.Utilities
{
    /// <summary>
    /// 日志：每行带时间，写入程序目录下 Log/yyyy-MM-dd.log
    /// </summary>
    public static class LogUtilities
    {
        private static readonly object LogLock = new object();

        public static void WriteLine(string message)
        {
            string directory = Path.Combine(AppContext.BaseDirectory, "Log");
            // The lock serialises writers only inside this process. The folder is created on each
            // write, so deleting it while running is harmless.
            lock (LogLock)
            {
                Directory.CreateDirectory(directory);
                // DateTime.Now is read twice. A write made across midnight can therefore go into
                // one day's file while its line stamp shows the next day.
                File.AppendAllText(Path.Combine(directory, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }

        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }

        public static void WriteException(Exception ex)
        {
            WriteLine(ex.ToString());
        }
    }
}
