/*
 * Holds the list of component UUIDs that HttpProxy.Terminate serializes as the JSON array field
 * "component_uuid_list" and posts to the terminate command in one request.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    internal class TerminateRequest : Request
    {
        /// <summary>
        /// TerminateRequestのコンストラクタです。
        /// </summary>
        /// <param name="componentUuids">強制終了するコンポーネントのUUID</param>
        public TerminateRequest(string[] componentUuids)
        {
            ComponentUuids = componentUuids;
        }

        /// <summary>
        /// 強制終了するコンポーネントのUUID
        /// </summary>
        [JsonProperty("component_uuid_list")]
        public string[] ComponentUuids { get; set; }
    }
}
