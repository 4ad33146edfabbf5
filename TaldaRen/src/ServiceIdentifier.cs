/*
 * Pairs a service ID with an optional CAD version; EnqueueInfo builds one from its constructor
 * arguments, and Newtonsoft.Json writes it as the nested "service_identifier" object with
 * "service_id" and "cad_version" fields.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// ServiceIdentifierクラスは、サービスIDやCADタイプの情報を格納した通信データ列転写クラスです。
    /// </summary>
    public class ServiceIdentifier
    {
        /// <summary>
        /// ServiceIdentifierクラスのコンストラクタです。
        /// </summary>
        /// <param name="serviceId">サービスID</param>
        /// <param name="cadVersion">Solverの場合、指定する必要はありません。</param>
        public ServiceIdentifier(string serviceId, string cadVersion = null)
        {
            ServiceId = serviceId;
            // Left null by default, which is serialized as "cad_version": null rather than
            // omitted.
            CadVersion = cadVersion;
        }
        /// <summary>
        /// サービスID
        /// </summary>
        [JsonProperty("service_id")]
        public string ServiceId { get; set; }

        /// <summary>
        /// Solverの場合、指定する必要はありません。
        /// </summary>
        [JsonProperty("cad_version")]
        public string CadVersion { get; set; }
    }
}
