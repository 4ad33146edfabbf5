/*
 * Resolves the folders and files an application uses, and reads and writes the shared
 * preference.json. Per-application settings folders follow AppType, which is Controller until
 * SetAppType changes it; program folders hang off bin and are the same for every type. Preference
 * getters load the file afresh on each call. Each setter loads it, or starts from defaults,
 * applies one change and rewrites the whole file indented. Read and write failures come back as
 * null or false rather than exceptions.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace SCSettings
{
    /// <summary>
    /// 全アプリケーション共通の設定処理。
    /// Settings live under &lt;ApplicationData&gt;/Solrevio: one folder per application, and the values
    /// shared by all applications in Common/preference.json. The program files live in the folder of
    /// the assemblies (bin).
    /// </summary>
    internal class CommonUtilHelper
    {
        /// <summary>
        /// アプリケーションタイプ
        /// </summary>
        public enum AppTypes
        {
            /// <summary>
            /// SetAppType casts its int straight to these values. The names also serve as settings
            /// folder names, and ClearSettingsFromSU walks them.
            /// </summary>
            Controller = 0,
            Worker = 1,
        }

        public AppTypes AppType { get; private set; } = AppTypes.Controller;

        /// <summary>
        /// アプリケーション名（設定フォルダ名）
        /// </summary>
        public string AppName => AppType.ToString();

        /// <summary>
        /// The ApplicationData special folder plus Solrevio. Each application gets a subfolder
        /// named after its AppType, and Common holds the preferences shared by all of them.
        /// </summary>
        internal static string RootDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Solrevio");

        /// <summary>
        /// The folder the assemblies were loaded from, normally with a trailing separator;
        /// ASLSettings trims it before taking the parent.
        /// </summary>
        internal static string BinDirectory => AppContext.BaseDirectory;

        internal static string PreferenceFilePath => Path.Combine(RootDirectory, "Common", "preference.json");

        public void SetAppType(int appType)
        {
            // There is no range check, so an int outside 0 and 1 is stored as an unnamed enum
            // value. AppName then yields its digits: for example, 5 gives a settings folder named
            // "5".
            AppType = (AppTypes)appType;
        }

        /// <summary>
        /// コントローラーの場合true（ワーカーノードとタイムアウトはコントローラーのみが持つ）
        /// </summary>
        public bool IsSCP()
        {
            return AppType == AppTypes.Controller;
        }

        #region ディレクトリ・ファイル
        public string GetSettingDirectory()
        {
            var dir = Path.Combine(RootDirectory, AppName);
            // Creates the folder on every call, so callers can write into it straight away. The
            // log, custom component and previous-state paths build on it, but their own subfolders
            // are not created here.
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string GetLogDirectory()
        {
            return Path.Combine(GetSettingDirectory(), "log");
        }

        public string GetCustomComponentDirectory()
        {
            return Path.Combine(GetSettingDirectory(), "custom_component");
        }

        public string GetPreviousStateFilePath()
        {
            return Path.Combine(GetSettingDirectory(), "previous_state.json");
        }

        public string GetDefinitionDirectory()
        {
            // The definition, scenario editor and setting utility folders live under bin, not
            // under a settings folder, so every app type sees the same ones.
            return Path.Combine(BinDirectory, "definition");
        }

        public string GetScenarioEditorPath()
        {
            return Path.Combine(BinDirectory, "ScenarioEditor");
        }

        public string Get3dxsuiteSettingUtilityDirectory()
        {
            return Path.Combine(BinDirectory, "SettingUtility");
        }

        /// <summary>
        /// ThirdPartyNoticesファイルのパス。無ければnull
        /// </summary>
        public string GetThirdPartyNoticesPath()
        {
            var path = Path.Combine(BinDirectory, "ThirdPartyNotices.txt");
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// サービスリストファイルの内容。読めなければnull
        /// </summary>
        public string GetSolrevioServiceList(string serviceListPath)
        {
            try
            {
                // Any exception, including a missing file, no access or a null path, yields null.
                return File.ReadAllText(serviceListPath);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region preference.json（全アプリケーション共通の設定）
        internal static PreferenceFile LoadPreference()
        {
            try
            {
                // There is no caching, so a file changed on disk is seen at once. A missing file,
                // malformed JSON or any IO error gives null, and so does a file holding just the
                // JSON literal null.
                return JsonConvert.DeserializeObject<PreferenceFile>(File.ReadAllText(PreferenceFilePath));
            }
            catch
            {
                return null;
            }
        }

        private static bool SavePreference(Action<PreferenceFile> change)
        {
            try
            {
                // This is a read-modify-write, so fields other than the changed one are kept. An
                // unreadable or malformed file counts as absent, so the new file starts from
                // defaults and replaces it.
                var preference = LoadPreference() ?? new PreferenceFile();
                change(preference);
                // Creates the Common folder, since a first write would otherwise fail for want of
                // it.
                Directory.CreateDirectory(Path.GetDirectoryName(PreferenceFilePath));
                // An exception from the change, the folder creation or the write makes the method
                // return false.
                File.WriteAllText(PreferenceFilePath, JsonConvert.SerializeObject(preference, Formatting.Indented));
            }
            catch
            {
                return false;
            }
            return true;
        }

        public string GetWorkingDirectory()
        {
            // These getters give null both when the file cannot be read and when the field is
            // absent from it.
            return LoadPreference()?.WorkingDirectory;
        }

        public int? GetComponentTimeout()
        {
            return LoadPreference()?.ComponentTimeout;
        }

        public string GetLicenseFile()
        {
            return LoadPreference()?.LicenseFile;
        }

        public bool SetLicenseFile(string licenseFile)
        {
            return SavePreference(preference => preference.LicenseFile = licenseFile);
        }

        public UserSettings.ScenarioFolder[] GetScenarioFolderList()
        {
            return LoadPreference()?.ScenarioFolderList;
        }

        public bool SetScenarioFolderList(UserSettings.ScenarioFolder[] scenarioFolders)
        {
            return SavePreference(preference => preference.ScenarioFolderList = scenarioFolders);
        }
        #endregion

        /// <summary>
        /// UIの言語が日本語なら"1"、それ以外は"0"
        /// </summary>
        public string GetLanguage()
        {
            // Only the two-letter language counts: "ja-JP" gives "1", while "en-US" and every
            // other culture give "0".
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "1" : "0";
        }

        /// <summary>
        /// 設定ユーティリティをそのフォルダで起動する
        /// </summary>
        public void LaunchSettingWindow(string argument, bool waitForExit)
        {
            var dir = Get3dxsuiteSettingUtilityDirectory();
            // Starts the SettingUtility program in its own folder, with UseShellExecute false so
            // it runs as a plain process. Process.Start throws when the program is missing, and
            // nothing here catches that.
            var info = new ProcessStartInfo(Path.Combine(dir, "SettingUtility"), argument)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
            };
            // Disposing releases only this Process object. When waitForExit is false, the utility
            // keeps running after the method returns.
            using (var process = Process.Start(info))
            {
                if (waitForExit)
                    process.WaitForExit();
            }
        }

        /// <summary>
        /// 全アプリケーションのuser_settings.jsonを削除する
        /// </summary>
        public void ClearSettingsFromSU()
        {
            // Walks the enum names, so the Controller and Worker folders are both cleared whatever
            // this instance's AppType is. Only user_settings.json is removed; a missing file is
            // skipped.
            foreach (var appName in Enum.GetNames(typeof(AppTypes)))
            {
                var file = Path.Combine(RootDirectory, appName, "user_settings.json");
                if (File.Exists(file))
                    File.Delete(file);
            }
        }
    }
}
