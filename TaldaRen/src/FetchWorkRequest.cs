/*
 * Holds the component UUID that HttpProxy.FetchWork serializes as {"component_uuid": ...} and
 * posts to the fetch_work command; success is judged only by the HTTP status.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    internal class FetchWorkRequest : Request
    {
        /// <summary>
        /// FetchWorkRequestのコンストラクタです。
        /// </summary>
        /// <param name="componentUuid">確認するコンポーネントのUUID</param>
        public FetchWorkRequest(string componentUuid)
        {
            ComponentUuid = componentUuid;
        }

        /// <summary>
        /// 確認するコンポーネントのUUID
        /// </summary>
        [JsonProperty("component_uuid")]
        public string ComponentUuid { get; set; }
    }
}
