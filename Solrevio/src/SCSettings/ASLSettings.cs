/*
 * Derives the values handed to a job. The install folder is the parent of bin and the modules
 * folder sits under it. The environment-variable text comes from the shared preference.json, and
 * the raw component list text from a config folder under the application's settings folder.
 * Nothing is cached: every call reads the disk again.
 */
using System.IO;

namespace SCSettings
{
    /// <summary>
    /// ジョブに渡すインストール先と共通設定
    /// </summary>
    public static class ASLSettings
    {
        /// <summary>
        /// インストールフォルダ（binの親フォルダ）
        /// </summary>
        public static string GetInstallDirectory()
        {
            // Trimming comes first because AppContext.BaseDirectory normally ends with a
            // separator. GetDirectoryName of "/opt/app/bin/" gives "/opt/app/bin", while for
            // "/opt/app/bin" it gives "/opt/app".
            return Path.GetDirectoryName(PathHelper.TrimEndingDirectorySeparator(CommonUtilHelper.BinDirectory));
        }

        public static string GetComponentModuleDirectory()
        {
            return Path.Combine(GetInstallDirectory(), "modules");
        }

        /// <summary>
        /// preference.jsonの環境変数設定テキスト。無ければ空文字
        /// </summary>
        public static string GetEnvironmentVariable()
        {
            // A missing or unreadable preference file and an absent EnvironmentVariables value
            // both give the empty string, never null.
            return CommonUtilHelper.LoadPreference()?.EnvironmentVariables ?? "";
        }

        /// <summary>
        /// サービスリストと同じフォルダのSolrevioComponentList.jsonの内容。読めなければnull
        /// </summary>
        public static string SolrevioComponentList()
        {
            try
            {
                // Any exception while locating or reading the file becomes null, so callers cannot
                // tell an absent list from a read error.
                return File.ReadAllText(Path.Combine(UserSettings.GetSettingDirectory(), "config", "SolrevioComponentList.json"));
            }
            catch
            {
                return null;
            }
        }
    }
}
