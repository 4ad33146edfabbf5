using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// OutputFileResultクラスは、OutputFileResultコマンドの出力結果です。
    /// </summary>
    public class OutputFileResult
    {
        /// <summary>
        /// キー：もとファイルパスの設定キー（モードのみ指定）、値：出力ファイル名を含むフルパス
        /// </summary>
        [JsonProperty("mainfile")]
        public Dictionary<string, string> KeyToMainFilePath { get; set; }

        /// <summary>
        /// キー：もとファイルパスの設定キー（モードのみ指定）、値リスト：出力ファイル名を含むフルパスのリスト
        /// </summary>
        [JsonProperty("otherfiles")]
        public Dictionary<string, List<string>> KeyToOtherFilePath { get; set; }

        /// <summary>
        /// キー：もとファイルパスの設定キー（モードのみ指定）、値リスト：出力ファイル名を含むフルパスのリスト
        /// </summary>
        [JsonProperty("logfiles")]
        public Dictionary<string, List<string>> KeyToLogFilePath { get; set; }
    }
}
