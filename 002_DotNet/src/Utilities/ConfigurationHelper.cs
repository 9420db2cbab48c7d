/*
 * Thin wrapper over ConfigurationManager.AppSettings that never returns null.
 */
using System.Configuration;

namespace DotNet.Utilities
{
    /// <summary>
    /// 读取程序配置文件的 appSettings，缺少的键返回空字符串
    /// </summary>
    public static class ConfigurationHelper
    {
        public static string AppSettings(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? string.Empty;
        }

        /// <summary>
        /// Ignores the encrypt argument and returns exactly what AppSettings(key) returns.
        /// </summary>
        public static string AppSettings(string key, bool encrypt)
        {
            return AppSettings(key);
        }
    }
}
