using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SCSettings;

namespace SCSettings
{
    /// <summary>
    /// preference.json
    /// </summary>
    internal class PreferenceFile
    {
        /// <summary>
        /// シナリオディレクトリのパス
        /// </summary>
        [JsonProperty(PropertyName = "ScenarioDirectory")]
        public String ScenarioDirectory { get; set; }

        /// <summary>
        /// ワーキングディレクトリのパス
        /// </summary>
        [JsonProperty(PropertyName = "WorkingDirectory")]
        public String WorkingDirectory { get; set; }

        /// <summary>
        /// CAD設定リスト
        /// </summary>
        [JsonProperty(PropertyName = "CadConfigurationList")]
        public CadConfiguration[] CadConfigurationList { get; set; }

        /// <summary>
        /// CADのID別デフォルトバージョン。"CadIdToDefaultCadVersion":{"ID":"Version", ... }
        /// </summary>
        [JsonProperty(PropertyName = "CadIdToDefaultCadVersion")]
        public Dictionary<string, string> CadIdToDefaultVersion { get; set; }

        /// <summary>
        /// コンポートネントタイムアウト
        /// </summary>
        [JsonProperty(PropertyName = "ComponentTimeout")]
        public Int32 ComponentTimeout { get; set; }

        /// <summary>
        /// ライセンスファイルのパス
        /// </summary>
        [JsonProperty(PropertyName = "LicenseFile")]
        public String LicenseFile { get; set; }

        /// <summary>
        /// シナリオフォルダリスト
        /// </summary>
        [JsonProperty(PropertyName = "ScenarioFolderList")]
        public UserSettings.ScenarioFolder[] ScenarioFolderList { get; set; }

        /// <summary>
        /// ジョブに渡す環境変数の設定テキスト
        /// </summary>
        [JsonProperty(PropertyName = "EnvironmentVariables")]
        public String EnvironmentVariables { get; set; }
    }
}
