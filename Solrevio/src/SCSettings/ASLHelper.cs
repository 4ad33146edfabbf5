/*
 * Returns the shared preference.json path and the ThirdPartyNotices.txt path. Each is returned
 * only when that file exists on disk, and is otherwise null; the check runs again on every access.
 */
using System.IO;

namespace SCSettings
{
    /// <summary>
    /// インストール先と共通設定ファイルの場所を返す
    /// </summary>
    internal class ASLHelper
    {
        /// <summary>
        /// preference.jsonのパス。無ければnull
        /// </summary>
        public string PreferenceFile => File.Exists(CommonUtilHelper.PreferenceFilePath) ? CommonUtilHelper.PreferenceFilePath : null;

        /// <summary>
        /// インストールフォルダのThirdPartyNoticesファイルのパス。無ければnull
        /// </summary>
        public string GetThirdPartyNoticesPath()
        {
            // Looks in the install folder, the parent of bin, whereas CommonUtilHelper's method of
            // the same name looks in bin itself.
            var path = Path.Combine(ASLSettings.GetInstallDirectory(), "ThirdPartyNotices.txt");
            return File.Exists(path) ? path : null;
        }
    }
}
