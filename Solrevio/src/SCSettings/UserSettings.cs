/*
 * Holds the controller's user settings in one static ControllerSettings read from
 * user_settings.json, and exposes static getters and setters that fall back to a shared
 * CommonUtilHelper when a stored value is empty. Initialize has to run first: it sets the app
 * type, loads the file or starts from defaults, and rebuilds config/ServiceList.json, and most
 * getters dereference the static settings object. Setters skip unchanged values, set
 * _updatedSettings and by default call SaveToFile. SaveToFile writes the version-3 layout and
 * refreshes the service list by querying the stored worker nodes. Files in older layouts are
 * upgraded in memory while loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solrevio.Model;
using TaldaRen;
using TaldaRenWrapper;
using Newtonsoft.Json;

namespace SCSettings
{
    /// <summary>
    /// user_settings.json を管理するクラス
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// テスト用設定ディレクトリ
        /// </summary>
        private static String _settingDirForTestUseOnly = null;

        /// <summary>
        /// アプリケーション名を取得する
        /// </summary>
        /// <returns>アプリケーション名</returns>
        public static string GetApplicationName()
        {
            return cu.AppName;
        }

        private static CommonUtilHelper _cu;

        /// <summary>
        /// 共通処理クラスインスタンスの取得
        /// </summary>
        private static CommonUtilHelper cu
        {
            // Created on first access and then reused by every static member that goes through cu.
            get
            {
                if (_cu == null)
                {
                    _cu = new CommonUtilHelper();
                }
                return _cu;
            }
        }

        /// <summary>
        /// ASL処理クラスインスタンスの取得
        /// </summary>
        private static ASLHelper asl
        {
            get
            {
                // ASLHelperは毎回インスタンスを生成する
                return new ASLHelper();
            }
        }

        /// <summary>
        /// 全アプリケーションの設定初期化処理
        /// </summary>
        public static void ClearUserSettingsFromSU()
        {
            // Only delegates to cu; the static settings object held here is not reset.
            cu.ClearSettingsFromSU();
        }

        #region アプリケーション作成用のインターフェース
        /// <summary>
        /// アプリケーションタイプ取得
        /// </summary>
        public static int GetAppType()
        {
            // Reads the _cu field directly instead of the cu property, so it relies on cu having
            // been created earlier, for example by Initialize.
            return (int)_cu.AppType;
        }

        /// <summary>
        /// ユーザー設定ファイルの格納フォルダを取得する
        /// </summary>
        /// <returns>ユーザー設定ファイルの格納ディレクトリのパス</returns>
        public static string GetSettingDirectory()
        {
            // The lookup order is the test-only override, then the directory cu reports, then a
            // folder derived from the preference file; an empty string means none of them
            // resolved.
            if (_settingDirForTestUseOnly != null)
            {
                return _settingDirForTestUseOnly;
            }
            var dir = cu.GetSettingDirectory();
            if (dir != null)
                return dir;

            // Each access to asl builds a new ASLHelper, so this check and the path below use
            // separate instances.
            if (asl.PreferenceFile == null)
                return "";

            // The result is a sibling of the preference file's folder, named after the
            // application: for a preference file in X\prefs it is X\prefs\..\<app name>, with the
            // ".." segment left unnormalized. The folder is created if missing.
            string settingDir = Path.Combine(Path.GetDirectoryName(asl.PreferenceFile), "..\\" + GetApplicationName());
            if (!Directory.Exists(settingDir))
                Directory.CreateDirectory(settingDir);

            return settingDir;
        }

        /// <summary>
        /// カスタムコンポーネントディレクトリ取得
        /// </summary>
        /// <returns>カスタムコンポーネントディレクトリのパス</returns>
        public static string GetCustomComponentDirectory()
        {
            return cu.GetCustomComponentDirectory();
        }

        /// <summary>
        /// ジョブリストファイル（job_list.json）を取得する
        /// </summary>
        /// <returns>ジョブリストファイル（job_list.json）のパス</returns>
        public static string GetJobListFile()
        {
            // An empty string, never null, signals that no setting directory resolved;
            // GetSettingDirectory is evaluated twice here.
            if (string.IsNullOrEmpty(GetSettingDirectory()))
                return "";
            return Path.Combine(GetSettingDirectory(), "job_list.json");
        }

        /// <summary>
        /// シナリオエディタのパス取得
        /// </summary>
        /// <returns>シナリオエディタのパス</returns>
        public static string GetScenarioEditorPath()
        {
            return cu.GetScenarioEditorPath();
        }

        public static string Get3dxsuiteSettingUtilityDirectory()
        {
            return cu.Get3dxsuiteSettingUtilityDirectory();
        }

        public static string GetPreviousStateFilePath()
        {
            return cu.GetPreviousStateFilePath();
        }
        /// <summary>
        /// ユーザー設定ファイル（user_settings.json）を取得する
        /// </summary>
        /// <returns>ユーザー設定ファイル（user_settings.json）のパス</returns>
        private static string GetSettingsFile()
        {
            // An empty result makes Initialize return before anything is loaded, which leaves the
            // static settings unassigned.
            if (string.IsNullOrEmpty(GetSettingDirectory()))
                return "";
            return Path.Combine(GetSettingDirectory(), "user_settings.json");
        }
        /// <summary>
        /// ユーザー設定ファイル（user_settings.json）を取得する(sb9.cwインストール圏対応)
        /// ver7へのバージョンアップ影響吸収対応用
        /// </summary>
        private static string GetSettingFile()
        {
            if (string.IsNullOrEmpty(GetSettingDirectory()))
                return "";
            return Path.Combine(GetSettingDirectory(), "user_settings.json");

        }
        #endregion

        #region メンバ
        /// <summary>
        /// In-memory form of user_settings.json. Every constructor sets Version to "3", and
        /// Serialize always writes through ConvertToV3Data, so the next save uses version 3
        /// whatever layout was read.
        /// </summary>
        private class ControllerSettings
        {

            private readonly string latestVersion = "3";

            private string _workFolder;

            public ControllerSettings()
            {
                Version = latestVersion;
            }

            public string Version { get; set; }
            /// <summary>
            /// No constructor fills LicenseFile and ConvertToV3Data does not write it, so after
            /// loading it stays null and GetLicenseFile falls back to cu.
            /// </summary>
            public string LicenseFile { get; set; }
            public WorkerNode[] WorkerNodeList { get; set; }
            public Int32? Timeout { get; set; }
            /// <summary>
            /// Filled only when a version 1 or 2 file is loaded. ConvertToV3Data omits it, so a
            /// saved file carries no scenario folders, and GetScenarioFolderList then falls back to
            /// cu.
            /// </summary>
            public ScenarioFolder[] ScenarioFolderList { get; set; }
            /// <summary>
            /// The raw value is stored and trailing separators are trimmed on every read, so
            /// ConvertToV3Data and all callers see the trimmed form; for example "C:\Work\" reads
            /// back as "C:\Work".
            /// </summary>
            public string WorkFolder { get => PathHelper.TrimEndingDirectorySeparator(_workFolder); set => _workFolder = value; }
            public bool IsAutoDeleteWorkFolder { get; set; }
            public Int32 AutoDeleteWorkFolderDays { get; set; }

            /// <summary>
            /// Returns false with json null when conversion or serialization throws; the exception
            /// is not passed on.
            /// </summary>
            public static bool Serialize(ControllerSettings settings, out string json)
            {
                json = null;

                try
                {
                    var data = settings.ConvertToV3Data();
                    json = JsonConvert.SerializeObject(data, Formatting.Indented);
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// A file without a readable, non-empty Version is treated as version 1. Any
            /// unrecognised version string, such as "4", also ends in the version 1 branch of
            /// DeserializeDataWithVersion.
            /// </summary>
            public static bool Deserialize(string jsonData, out ControllerSettings settings)
            {
                if (!DeserializeVersion(jsonData, out var version))
                {
                    version = "1";
                }

                return DeserializeDataWithVersion(jsonData, version, out settings);
            }

            private static bool DeserializeVersion(string jsonData, out string version)
            {
                version = null;

                try
                {
                    // DataVersion binds only Version, so this pass reads just that property and
                    // ignores the rest of the document; the literal JSON null gives a null result.
                    var versionData = JsonConvert.DeserializeObject<DataVersion>(jsonData);
                    if (versionData != null)
                    {
                        version = versionData.Version;
                    }
                }
                catch
                {
                    return false;
                }
                return string.IsNullOrEmpty(version) == false;
            }

            private static bool DeserializeDataWithVersion(string jsonData, string version, out ControllerSettings settings)
            {
                settings = null;

                try
                {
                    // The switch picks the data class that matches the file layout, and each
                    // private constructor then maps it onto the current shape.
                    switch (version)
                    {
                        case "2":
                            var jsonDataV2 = JsonConvert.DeserializeObject<ControllerSettingsData_V2>(jsonData);
                            settings = new ControllerSettings(jsonDataV2);
                            break;
                        case "3":
                            var jsonDataV3 = JsonConvert.DeserializeObject<ControllerSettingsData_V3>(jsonData);
                            settings = new ControllerSettings(jsonDataV3);
                            break;
                        default:
                            var jsonDataV1 = JsonConvert.DeserializeObject<ControllerSettingsData_V1>(jsonData);
                            settings = new ControllerSettings(jsonDataV1);
                            break;
                    }
                }
                catch
                {
                    return false;
                }

                // A null deserialization result makes the constructor throw, which lands in the
                // catch and returns false.
                return settings != null;
            }

            /// <summary>
            /// Upgrades a version 1 file: its single scenario folder string becomes a one-element
            /// list with trailing separators trimmed, and both auto-delete options start off.
            /// </summary>
            private ControllerSettings(ControllerSettingsData_V1 v1)
            {
                Version = latestVersion;
                WorkerNodeList = v1.WorkerNodeList;
                Timeout = v1.Timeout;
                ScenarioFolderList = new[] { new ScenarioFolder(v1.ScenarioFolder) };
                WorkFolder = v1.WorkFolder;
                IsAutoDeleteWorkFolder = false;
                AutoDeleteWorkFolderDays = 0;

                // Sets the outer class's _updatedSettings, so after an older layout is loaded the
                // next SaveToFile writes the file even without force and rewrites it as version 3.
                _updatedSettings = true;
            }

            private ControllerSettings(ControllerSettingsData_V2 v2)
            {
                Version = latestVersion;
                WorkerNodeList = v2.WorkerNodeList;
                Timeout = v2.Timeout;
                ScenarioFolderList = v2.ScenarioFolderList;
                WorkFolder = v2.WorkFolder;
                IsAutoDeleteWorkFolder = v2.IsAutoDeleteWorkFolder;
                AutoDeleteWorkFolderDays = v2.AutoDeleteWorkFolderDays;

                _updatedSettings = true;
            }

            /// <summary>
            /// A version 3 file needs no upgrade, so unlike the older constructors this one leaves
            /// _updatedSettings untouched.
            /// </summary>
            private ControllerSettings(ControllerSettingsData_V3 v3)
            {
                Version = latestVersion;
                WorkerNodeList = v3.WorkerNodeList;
                Timeout = v3.Timeout;
                WorkFolder = v3.WorkFolder;
                IsAutoDeleteWorkFolder = v3.IsAutoDeleteWorkFolder;
                AutoDeleteWorkFolderDays = v3.AutoDeleteWorkFolderDays;
            }

            private ControllerSettingsData_V3 ConvertToV3Data()
            {
                return new ControllerSettingsData_V3
                {
                    Version = "3",
                    WorkerNodeList = WorkerNodeList,
                    Timeout = Timeout,
                    WorkFolder = WorkFolder,
                    IsAutoDeleteWorkFolder = IsAutoDeleteWorkFolder,
                    AutoDeleteWorkFolderDays = AutoDeleteWorkFolderDays
                };
            }
        }

        public class WorkerNode
        {
            public string HostName { get; set; }
            public string Port { get; set; }

            /// <summary>
            /// Copy constructor; a null source yields a node with null HostName and Port instead of
            /// throwing.
            /// </summary>
            public WorkerNode(WorkerNode workerNode)
            {
                this.HostName = workerNode?.HostName;
                this.Port = workerNode?.Port;
            }

            public WorkerNode() { }
        }

        /// <summary>
        /// Used only to peek at the Version field before the full layout is chosen. V2 and V3
        /// inherit it, and V1 has no Version field at all.
        /// </summary>
        internal class DataVersion
        {
            public string Version { get; set;}
        }

        internal class ControllerSettingsData_V3 : DataVersion
        {
            public WorkerNode[] WorkerNodeList { get; set; }
            public Int32? Timeout { get; set; }
            public string WorkFolder { get; set; }
            public bool IsAutoDeleteWorkFolder { get; set; }
            public Int32 AutoDeleteWorkFolderDays { get; set; }
        }

        internal class ControllerSettingsData_V2 : DataVersion
        {
            public string LicenseServer { get; set; }
            public string LicensePort { get; set; }
            public string LicenseFile { get; set; }
            public WorkerNode[] WorkerNodeList { get; set; }
            public Int32? Timeout { get; set; }
            public ScenarioFolder[] ScenarioFolderList { get; set; }
            public string WorkFolder { get; set; }
            public bool IsAutoDeleteWorkFolder { get; set; }
            public Int32 AutoDeleteWorkFolderDays { get; set; }
        }

        internal class ControllerSettingsData_V1
        {
            public string LicenseServer { get; set; }
            public string LicensePort { get; set; }
            public WorkerNode[] WorkerNodeList { get; set; }
            public Int32? Timeout { get; set; }
            public string ScenarioFolder { get; set; }
            public string WorkFolder { get; set; }
        }

        /// <summary>
        /// ユーザー設定情報
        /// </summary>
        private static ControllerSettings settings { get; set; }

        /// <summary>
        /// 初期化処理済みフラグ(デフォルトで設定ファイルのアップデートをする)
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// 設定更新有無フラグ(Controllerのみ使用)
        /// </summary>
        private static bool _updatedSettings = false;

        #endregion

        #region 初期化・終了処理
        /// <summary>
        /// ユーザー設定値の初期化を行います。
        /// </summary>
        /// <param name="appType">アプリケーションタイプ(Controller or Worker only)</param>
        public static void Initialize(int appType)
        {
            // _updatedSettings is cleared before loading, so that only an upgrade of an older
            // layout during LoadSettingsFile can set it again.
            _initialized = true;
            _updatedSettings = false;

            // The app type is handed to cu before any of the path lookups below ask cu for
            // directories.
            cu.SetAppType(appType);
            
            var settingsFile = GetSettingsFile();
            // Without a setting directory the method stops here. settings keeps its previous
            // value, which is null on a first call, and no service list is written.
            if (string.IsNullOrEmpty(settingsFile))
                return;

            if (LoadSettingsFile(settingsFile, out var loadSettings))
            {
                settings = loadSettings;
            }
            else
            {
                // A missing or unreadable file falls back to defaults (version 3, everything else
                // empty); nothing is written to disk until a save happens.
                settings = new ControllerSettings();
            }

            UpdateServiceList();
        }

        /// <summary>
        /// ユーザー設定値を取得する
        /// </summary>
        /// <returns>成功true、失敗false</returns>
        private static bool LoadSettingsFile(string filePath, out ControllerSettings loadSettings)
        {
            loadSettings = null;

            if (!File.Exists(filePath))
                return false;
            
            try
            {
                // FileShare.ReadWrite lets the read proceed even while another handle has the file
                // open for writing.
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    // Parse failures come back as false from Deserialize rather than as
                    // exceptions; loadSettings then stays null and the method reports failure.
                    if (ControllerSettings.Deserialize(reader.ReadToEnd(), out var jsonData))
                    {
                        loadSettings = jsonData;
                    }
                }
            }
            catch
            {
                return false;
            }

            return loadSettings != null;
        }

        /// <summary>
        /// ユーザー設定値を設定する
        /// </summary>
        /// <returns>成功true、失敗false</returns>
        private static bool SaveSettingsFile(string filePath, ControllerSettings saveSettings)
        {
            try
            {
                // The file is opened only after serialization succeeds, then overwritten (append
                // false) or created if absent.
                if(ControllerSettings.Serialize(saveSettings, out var jsonData))
                {
                    using StreamWriter file = new StreamWriter(filePath, false);
                    file.Write(jsonData);
                    file.Close();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// ユーザー設定ファイル（user_settings.json）への保存
        /// </summary>
        public static bool SaveToFile(bool force = false)
        {
            // Nothing is written before Initialize, or when no setter has recorded a change and
            // force is false. For example, after SetWorkingDirectory(dir, false) stores a new
            // folder, a plain SaveToFile() writes because the flag is set.
            if (!_initialized || (!_updatedSettings && !force))
                return false;

            // 設定ファイルパス取得
            var filePath = GetSettingsFile();

            // 更新処理
            if (!SaveSettingsFile(filePath, settings))
            {
                // On failure the change flag stays set, so a later call tries the write again.
                return false;
            }

            // 各種サービスリストを更新
            UpdateServiceList();

            // 保存したので変更フラグをクリア
            _updatedSettings = false;

            return true;
        }
        #endregion

        #region 設定取得／設定変更

        #region LicenseFile の 設定取得／設定更新
        public static string GetLicenseFile()
        {
            // The precedence is a non-empty stored value, then cu's license file, then an empty
            // string, so callers never receive null.
            return string.IsNullOrEmpty(settings.LicenseFile) == false ? settings.LicenseFile : cu.GetLicenseFile() ?? "";
        }

        public static bool SetLicenseFile(string licFile)
        {
            // An empty stored value is treated as following cu. In that case the new file counts
            // as unchanged if it is empty or equals cu's value; for example, cu "a.lic" and new
            // "a.lic" return true without calling cu.
            var setting = new EqualStringSettings();
            if (setting.IsEqualSettings(settings.LicenseFile, licFile, cu.GetLicenseFile()))
            {
                return true;
            }
            // A change is handed to cu; the stored settings and the change flag here are left
            // alone.
            return cu.SetLicenseFile(licFile);
        }
        #endregion

        #region Scenario Folder List の 設定取得／設定更新

        public class ScenarioFolder
        {
            public string Path { get; set; }

            public string Label { get; set; }

            public ScenarioFolder(string path, string label = null)
            {
                // Trailing separators are trimmed on construction, so "D:\Scn\" is stored as
                // "D:\Scn".
                Path = PathHelper.TrimEndingDirectorySeparator(path);
                Label = label;
            }

            public ScenarioFolder(ScenarioFolder scenario)
            {
                // The copy keeps Path as it is without trimming again, and it needs a non-null
                // source.
                Path = scenario.Path;
                Label = scenario.Label;
            }

            public ScenarioFolder() { }
        }

        public static ScenarioFolder[] GetScenarioFolderList()
        {
            // The stored list wins only when at least one entry has a non-empty path; otherwise
            // cu's list is returned.
            if (settings.ScenarioFolderList?.Any(x => !string.IsNullOrEmpty(x?.Path)) ?? false)
            {
                // Entries are copied, so callers cannot change the stored list through the result.
                return new List<ScenarioFolder>(settings.ScenarioFolderList.Select(s => new ScenarioFolder(s))).ToArray();
            }
            return cu.GetScenarioFolderList();
        }

        private class CompareScenarioFolder : IEqualityComparer<ScenarioFolder>
        {
            public bool Equals(ScenarioFolder scenario1, ScenarioFolder scenario2)
            {
                // Labels must match exactly, case included, while paths go through ComparePath's
                // normalization.
                return scenario1.Label == scenario2.Label && ComparePath.Equals(scenario1.Path, scenario2.Path);
            }

            public int GetHashCode(ScenarioFolder scenario)
            {
                return (scenario.Path.GetHashCode() ^ scenario.Label.GetHashCode()).GetHashCode();
            }
        }

        private static class ComparePath
        {
            public static bool Equals(string path1, string path2)
            {
                // Each side is made absolute (relative paths resolve against the process's current
                // directory), stripped of trailing separators and lower-cased, so "C:\Work\" and
                // "c:\work" are equal; two nulls are equal too.
                var full1 = path1 == null ? null : PathHelper.TrimEndingDirectorySeparator(Path.GetFullPath(path1)).ToLower();
                var full2 = path2 == null ? null : PathHelper.TrimEndingDirectorySeparator(Path.GetFullPath(path2)).ToLower();

                return full1 == full2;
            }
        }

        /// <summary>
        /// アプリケーションのシナリオディレクトリを設定する
        /// </summary>
        /// <param name="scenarioDir">シナリオディレクトリのパス</param>
        /// <returns>成功true、失敗false</returns>
        public static bool SetScenarioFolderList(ScenarioFolder[] scenarioDir)
        {
            // cu's current list serves as both the old value and the fallback value, so the check
            // is against cu, not the stored list; the stored ScenarioFolderList and the change
            // flag are not touched.
            var setting = new EqualScenarioFolderSettings();
            if (setting.IsEqualSettings(cu.GetScenarioFolderList(), scenarioDir, cu.GetScenarioFolderList()))
            {
                return true;
            }
            return cu.SetScenarioFolderList(scenarioDir);
        }
        #endregion

        #region Working Folder の 設定取得／設定更新

        /// <summary>
        /// デフォルトワーキングフォルダのパスを返す
        /// C:\Users\USERNAME\AppData\Local\Temp\アプリケーション名
        /// </summary>
        private static string GetDefaultWorkingDirectory()
        {
            // Takes cu's working directory, or the system temp path when cu has none, and appends
            // the application name; for example, a temp path of C:\Temp and the name App give
            // C:\Temp\App.
            var defaultFolder = cu.GetWorkingDirectory();
            if (string.IsNullOrEmpty(defaultFolder))
            {
                defaultFolder = Path.GetTempPath();
            }
            return Path.Combine(defaultFolder, GetApplicationName());
        }

        /// <summary>
        /// ワーキングフォルダのパスを取得する
        /// </summary>
        /// <returns>ワーキングフォルダのパス</returns>
        public static string GetWorkingDirectory()
        {
            // The stored value comes back already trimmed; the default is only computed here, not
            // created on disk.
            var workFolder = settings.WorkFolder;
            if (string.IsNullOrEmpty(workFolder))
            {
                workFolder = GetDefaultWorkingDirectory();
            }

            return workFolder;
        }

        public static bool RemoveJobWorkDirectory(string jobWorkDir)
        {
            // An empty path or a directory that no longer exists counts as success. The delete is
            // recursive, and any exception turns into false.
            if (string.IsNullOrEmpty(jobWorkDir) || !Directory.Exists(jobWorkDir))
            {
                return true;
            }
            try
            {
                Directory.Delete(jobWorkDir, true);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ワーキングフォルダのパスを設定する
        /// </summary>
        /// <param name="workDir">ワーキングフォルダのパス</param>
        /// <returns>成功true、失敗false</returns>
        public static bool SetWorkingDirectory(string workDir, bool saveFile = true)
        {
            var setting = new EqualPathSettings();
            // When nothing is stored, setting the default working directory again counts as
            // unchanged, so the setting stays empty and keeps following cu. For example, stored
            // null, default C:\Temp\App and new c:\temp\app\ return true without storing anything.
            if (setting.IsEqualSettings(settings.WorkFolder, workDir, GetDefaultWorkingDirectory()))
            {
                return true;
            }
            // The raw value is stored; the getter trims it on read.
            settings.WorkFolder = workDir;
            _updatedSettings = true;
            // Passing saveFile false lets a caller batch several setters and then call SaveToFile
            // once.
            return saveFile ? SaveToFile() : true;
        }
        #endregion

        #region Timeout(Worker Process) の 設定取得／設定更新
        /// <summary>
        /// コンポーネントタイムアウトを取得する
        /// </summary>
        /// <returns>Timeout値[sec]</returns>
        public static Int32 GetComponentTimeout()
        {
            // When cu.IsSCP() is false the stored timeout is ignored, and cu's value, or 0, is
            // used.
            if (cu.IsSCP() == false)
            {
                return cu.GetComponentTimeout() ?? 0;
            }

            // Otherwise the chain is the stored value, then cu's value, then 0.
            return settings.Timeout ?? cu.GetComponentTimeout() ?? 0;
        }

        /// <summary>
        /// コンポーネントタイムアウト値を設定する
        /// </summary>
        /// <param name="timeout">タイムアウト値[sec]</param>
        /// <returns>成功true、失敗false</returns>
        public static bool SetComponentTimeout(Int32 timeout, bool saveFile = true)
        {
            // When cu.IsSCP() is false the call reports success without storing anything.
            if (cu.IsSCP() == false)
            {
                return true;
            }

            // Comparing the nullable stored value with the int is false while nothing is stored,
            // so the first call always records the timeout.
            if (settings.Timeout == timeout)
            {
                return true;
            }

            settings.Timeout = timeout;
            _updatedSettings = true;

            return saveFile ? SaveToFile() : true;
        }
        #endregion

        #region Worker Node List の 設定取得／設定更新

        /// <summary>
        /// 既に設定済みのワーカーノードリスト取得
        /// </summary>
        /// <returns>ワーカーノードリスト</returns>
        public static WorkerNode[] GetWorkerNodeList()
        {
            // Returns null when cu.IsSCP() is false or no list is stored; otherwise it returns a
            // copy whose nodes are new objects.
            if (!cu.IsSCP())
            {
                return null;
            }

            if (settings.WorkerNodeList != null)
            {
                return new List<WorkerNode>(settings.WorkerNodeList.Select(w => new WorkerNode(w))).ToArray();
            }

            return null;
        }

        /// <summary>
        /// ワーカーノードリストを設定
        /// </summary>
        /// <param name="workerNodes">ワーカーノードリストを設定</param>
        /// <returns>設定成功:true 設定失敗:false</returns>
        public static bool SetWorkerNodeList(WorkerNode[] workerNodes, bool saveFile = true)
        {
            if (cu.IsSCP() == false)
            {
                return true;
            }

            // 同じデータインスタンスか、データ内容が同一なら、新規保存をしない（サービスリストも更新しない）
            if (settings.WorkerNodeList != null && workerNodes != null && settings.WorkerNodeList.Length == workerNodes.Length)
            {
                var match = true;

                // Nodes are compared position by position, so the same nodes in another order
                // count as a change. Two null lists skip this shortcut and still mark the settings
                // changed.
                for (var i = 0; i < settings.WorkerNodeList.Length; i++)
                {
                    if (settings.WorkerNodeList[i].HostName != workerNodes[i].HostName ||
                        settings.WorkerNodeList[i].Port != workerNodes[i].Port)
                    {
                        match = false;
                        break;
                    }
                }
                if (match) { return true; }
            }

            // Copies are stored, so later edits to the caller's array do not alter the settings; a
            // null argument clears the list.
            settings.WorkerNodeList = workerNodes == null ? null : new List<WorkerNode>(workerNodes.Select(w => new WorkerNode(w))).ToArray();
            _updatedSettings = true;

            return saveFile ? SaveToFile() : true;
        }
        #endregion

        /// <summary>
        /// 各種サービスリストを更新
        /// </summary>
        /// <returns>成功true、失敗false</returns>
        private static bool UpdateServiceList()
        {
            // When cu.IsSCP() is false or no worker nodes are stored, the existing
            // ServiceList.json is left as it is and success is reported.
            if (!cu.IsSCP())
            {
                return true;
            }

            if (settings.WorkerNodeList == null)
            {
                return true;
            }

            // ASFサービスリストを取得
            var asfList = new List<SolrevioService>();
            try
            {
                foreach (WorkerNode wn in settings.WorkerNodeList)
                {
                    Transaction transaction;
                    // A non-numeric Port makes int.Parse throw. Like any failure in this loop, it
                    // aborts the whole refresh, so nothing is written and false is returned.
                    var provider = new ExtendedProvider(wn.HostName, int.Parse(wn.Port));
                    var static_info = provider.StaticInfo(out transaction);
                    // A node that returns no static information is skipped and contributes no
                    // services.
                    if(static_info != null)
                    {
                        // Each service becomes one entry stamped with the node's host, port and
                        // label.
                        asfList.AddRange(static_info.ServiceList.Select(
                            s => new SolrevioService(s.ServiceId, s.CadVersion, wn.HostName, int.Parse(wn.Port), static_info.Label, s.Type)));
                    }
                }

                var json = JsonConvert.SerializeObject(asfList);

                var filename = GetServiceListPath();

                // ASFサービスリストファイルを保存
                lock (_lockServiceList)
                {
                    // Under the lock, the config folder is created if needed and the whole file is
                    // replaced with the UTF-8 JSON. The same lock guards the timestamp read in
                    // GetServiceListLastWriteTime within this process.
                    var folder = Path.GetDirectoryName(filename);
                    if (string.IsNullOrEmpty(folder) == false && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    File.WriteAllText(filename, json, System.Text.Encoding.UTF8);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        // 同時実行防止ロック用オブジェクト
        private static readonly object _lockServiceList = new object();

        public static string GetServiceListLastWriteTime()
        {
            lock (_lockServiceList)
            {
                // The timestamp is formatted year first down to milliseconds; the "/" and ":" in
                // the pattern become the current culture's separators.
                DateTime lastWrite = File.GetLastWriteTime(GetServiceListPath());
                return lastWrite.ToString("yyyy/MM/dd HH:mm:ss.fff");
            }
        }
        internal static string GetServiceListPath()
        {
            // Null when cu.IsSCP() is false; otherwise config\ServiceList.json under the setting
            // directory.
            if (!cu.IsSCP())
            {
                return null;
            }
            return Path.Combine(GetSettingDirectory(), "config", "ServiceList.json");
        }
		 
        #endregion

        #region カスタムコンポーネント機能用設定の取得

        /// <summary>
        /// ASFサービスリストファイルを取得
        /// </summary>
        /// <returns>ASFサービスリストファイルの文字列</returns>
        public static string SolrevioServiceList()
        {
            // The path handed to cu is null when cu.IsSCP() is false.
            return cu.GetSolrevioServiceList(GetServiceListPath());
        }

        /// <summary>
        /// コンポーネント定義ファイルのパスの取得
        /// </summary>
        private static string _componentFileName;
        /// <summary>
        /// コンポーネント定義ファイルを定義します
        /// </summary>
        /// <param name="componentFileName">ファイルパス</param>
        public static void SetComponentFileName(string componentFileName)
        {
            // The override lasts for the life of the process; passing null brings back the
            // default.
            _componentFileName = componentFileName;
        }
        /// <summary>
        /// コンポーネント定義ファイルのパスの取得
        /// </summary>
        public static string GetComponentFileName()
        {
            return _componentFileName ?? Path.Combine(GetDefinitionDirectory(), "component.json");
        }
        #endregion       

        #region ユーザー設定ネットワーク関連設定取得
        /// <summary>
        /// ThirdPartyNoticesファイルパスを取得する
        /// </summary>
        /// <returns>ThirdPartyNoticesファイルのパス</returns>
        public static string GetThirdPartyNoticesPath()
        {
            // Falls back from cu to a new ASLHelper and finally to an empty string.
            return cu.GetThirdPartyNoticesPath() ?? asl.GetThirdPartyNoticesPath() ?? "";
        }
        #endregion

        #region コントローラーのみの設定アプリの起動

        /// <summary>
        /// ユーザー設定プログラムを起動する
        /// </summary>
        /// <param name="additionalArgument">追加オプション</param>
        /// <param name="waitForExit">終了を待つ</param>
        public static void LaunchSettingUtil(string additionalArgument, bool waitForExit)
        {
            cu.LaunchSettingWindow(additionalArgument, waitForExit);
        }

        #endregion

        #region WorkFolder自動削除機能取得／更新処理

        public static Int32 GetAutoDeleteWorkFolderDays()
        {
            // Unlike most getters there is no fallback to cu; the stored value, 0 by default, is
            // returned as is.
            return settings.AutoDeleteWorkFolderDays;                
        }

        public static bool IsAutoDeleteWorkFolder()
        {
            return settings.IsAutoDeleteWorkFolder;
        }

        // WorkFolder削除日数設定
        public static bool SetAutoDeleteWorkFolderDays(Int32 days, bool saveFile = true)
        {  
            if (days == GetAutoDeleteWorkFolderDays())
            {
                return true;
            }

            settings.AutoDeleteWorkFolderDays = days;
            _updatedSettings = true;

            return saveFile ? SaveToFile() : true;
        }
        // WorkFolder削除機能設定
        public static bool SetIsAutoDeleteWorkFolder(bool autoDelete, bool saveFile = true)
        {
            if (autoDelete == IsAutoDeleteWorkFolder())
            {
                return true;
            }

            settings.IsAutoDeleteWorkFolder = autoDelete;
            _updatedSettings = true;

            return saveFile ? SaveToFile() : true;

        }
        #endregion

        #region Definition/log フォルダ取得
        /// <summary>
        /// Component.jsonが格納されているフォルダのパスを取得
        /// </summary>
        /// <returns>Component.jsonが格納されているフォルダのパスを取得</returns>
        public static string GetDefinitionDirectory()
        {
            return cu.GetDefinitionDirectory();
        }
        /// <summary>
        /// ログファイルが格納されているフォルダのパスを取得
        /// </summary>
        /// <returns>ログファイルが格納されているフォルダのパスを取得</returns>
        public static string GetLogDirectory()
        {
            return cu.GetLogDirectory();
        }
        #endregion

        #region 言語設定の取得
        /// <summary>
        /// 言語設定取得
        /// en-USで実行したら「0」日本語で実行したら「1」
        /// 日本語以外はすべて「0」
        /// </summary>
        public static string GetLanguage()
        {
            return cu.GetLanguage();
        }
        #endregion

        #region settings比較処理用クラス
        /// <summary>
        /// Decides whether a setter's new value differs from the value in effect. An empty
        /// (default) stored value means the effective value comes from cu or a computed default,
        /// which is passed in as suValue.
        /// </summary>
        private abstract class EqualSettings<T>
        {
            protected abstract bool IsDefaultValue(T value);

            protected abstract bool IsEqualValue(T value1, T value2);

            /// <summary>
            /// If the old value is default, a default new value counts as unchanged and any other
            /// new value is compared with suValue; otherwise old and new are compared directly. For
            /// example, with EqualStringSettings, old "a" and new "" are unequal and trigger a
            /// change.
            /// </summary>
            public bool IsEqualSettings(T oldValue, T newValue, T suValue)
            {
                if (IsDefaultValue(oldValue))
                {
                    return IsDefaultValue(newValue) ? true : IsEqualValue(suValue, newValue);
                }
                return IsEqualValue(oldValue, newValue);
            }
        }

        private class EqualStringSettings : EqualSettings<string>
        {
            protected override bool IsDefaultValue(string value)
            {
                return string.IsNullOrEmpty(value);
            }

            protected override bool IsEqualValue(string value1, string value2)
            {
                return value1 == value2;
            }
        }

        private class EqualPathSettings : EqualSettings<string>
        {
            protected override bool IsDefaultValue(string value)
            {
                return string.IsNullOrEmpty(value);
            }

            protected override bool IsEqualValue(string value1, string value2)
            {
                return ComparePath.Equals(value1, value2);
            }
        }

        private class EqualScenarioFolderSettings : EqualSettings<ScenarioFolder[]>
        {
            protected override bool IsDefaultValue(ScenarioFolder[] value)
            {
                return value == null;
            }

            protected override bool IsEqualValue(ScenarioFolder[] value1, ScenarioFolder[] value2)
            {
                // Two non-null arrays must match element by element, in order, via
                // CompareScenarioFolder; otherwise they are equal only when both are null, so an
                // empty array differs from null.
                return value1 != null && value2 != null ? value1.SequenceEqual(value2, new CompareScenarioFolder()) : value1 == value2;
            }
        }
        #endregion
    }
}
