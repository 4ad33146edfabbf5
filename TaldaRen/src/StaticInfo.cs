using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// StaticInfoクラスは、staticInfo関数の出力情報を格納した通信データ列転写クラスです。
    /// クラウドサーバ上のシミングマネージャに問い合わせるとPC Clusterのノードラベルや、
    /// 起動可能なサービスの一覧が取得できます。
    /// </summary>
    public class StaticInfo
    {
        /// <summary>
        /// StaticInfoクラスのコンストラクタです。
        /// </summary>
        /// <param name="label">PC clusterのノードラベル</param>
        /// <param name="serviceList">起動可能なサービスの一覧</param>
        public StaticInfo(string label, Service[] serviceList)
        {
            // Both values are stored as given with no copy or null check, so ServiceList may be
            // null when the server omits "service_list".
            Label = label;
            ServiceList = serviceList;
        }
        /// <summary>
        /// PC clusterのノードラベル
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// 起動可能なサービスの一覧
        /// </summary>
        [JsonProperty("service_list")]
        public Service[] ServiceList { get; set; }
    }
}
