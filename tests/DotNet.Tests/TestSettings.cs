/*
 * Rewrites one appSettings entry in the test executable's config file and reloads that section;
 * assembly-wide serial tests keep tests from interleaving these shared-file edits.
 */
using System.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNet.Tests
{
    /// <summary>
    /// Writes the test program's appSettings, which ConfigurationHelper reads.
    /// </summary>
    public static class TestSettings
    {
        public static void Set(string key, string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing first keeps Add from clashing with an existing key, and a null value leaves
            // the key deleted.
            configuration.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                configuration.AppSettings.Settings.Add(key, value);
            }
            configuration.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, later reads would still get the cached old section.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
