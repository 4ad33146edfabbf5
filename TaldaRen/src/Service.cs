/*
 * Describes one launchable service by license type, service ID and optional CAD version;
 * StaticInfo holds an array of these, filled when HttpProxy.StaticInfo deserializes the
 * "service_list" of the static_info response.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// Serviceクラスは、StaticInfoクラスを構成するクラスです。
    /// 起動可能なサービスの一覧が格納されています。
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Serviceクラスのコンストラクタです。
        /// </summary>
        /// <param name="type">サービスの使用ライセンス種別（実行を依頼したサービスが受理された際その地点でシミングが行われるクラウドサーバがこのライセンス数をカウントして負荷分散に反映する。また最終的な実行制御はサーバ上で動作するシミングマネージャがこの使用ライセンス数で行なう）</param>
        /// <param name="serviceId">サービスID</param>
        /// <param name="cadVersion">CADのバージョン。正規表現の検索に使われる。ソルバの場合はNULLを指定する。</param>
        public Service(string type, string serviceId, string cadVersion = null)
        {
            Type = type;
            ServiceId = serviceId;
            // Defaults to null, the value the summary asks for solvers, and is then written as
            // "cad_version": null when serialized.
            CadVersion = cadVersion;
        }
        /// <summary>
        /// サービスの使用ライセンス種別
        /// （実行を依頼したサービスが受理された際、その地点的なシミングが行われるクラウドサーバがこのライセンス数をカウントして負荷分散に反映する。
        /// また、最終的な実行制御はサーバ上で動作するシミングマネージャがこの使用ライセンス数で行なう）
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// サービスID
        /// </summary>
        [JsonProperty("service_id")]
        public string ServiceId { get; set; }
        /// <summary>
        /// CADのバージョン。正規表現の検索に使われる。ソルバの場合はNULLを指定する。
        /// </summary>
        [JsonProperty("cad_version")]
        public string CadVersion { get; set; }
    }
}
