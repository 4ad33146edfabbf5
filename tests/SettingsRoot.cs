using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests that share SCSettings.UserSettings' static state and the settings root run one at a time.
    /// </summary>
    [CollectionDefinition("UserSettings", DisableParallelization = true)]
    public class UserSettingsCollection
    {
    }

    public static class SettingsRoot
    {
        /// <summary>
        /// Points the settings root (&lt;ApplicationData&gt;/Solrevio) at a new temp folder and returns it.
        /// </summary>
        public static string Fresh()
        {
            var config = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            return Path.Combine(config, "Solrevio");
        }

        public static void Write(string root, string relativePath, string text)
        {
            var path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
