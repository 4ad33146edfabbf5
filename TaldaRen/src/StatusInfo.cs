using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// StatusInfoクラスは、Statusコマンドの出力情報を格納した通信データ列転写クラスです。
    /// </summary>
    public class StatusInfo
    {
        /// <summary>
        /// ステータス
        /// 
        /// * re-queued -- 受理済みのステップ実行コマンドだが、エグゼキュタへ採用されるか否か待機中
        /// * running -- 実行中
        /// * finished -- 正常終了
        /// * failed -- 異常終了
        /// * terminated -- 強制終了
        /// * timeout -- タイムアウトを理由に終了
        /// * killed -- 削除を理由に終了（ゼロコンポーネント化としても使われる）
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// 戻り値(正常終了時のみ）
        /// </summary>
        [JsonProperty("result_code")]
        public int? ResultCode { get; set; }
        /// <summary>
        /// 進捗割合
        /// </summary>
        [JsonProperty("progress")]
        public int? Progress { get; set; }

        /// <summary>
        /// エラー内容(異常終了時のみ）
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
        /// <summary>
        /// メッセージ(正常終了時のみ）
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
