/*
 * Wraps one component UUID into the JSON body {"component_uuid": ...} that
 * HttpProxy.DeleteComponent serializes and posts to the delete_component command; a null UUID is
 * written as a JSON null.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    internal class DeleteComponentRequest : Request
    {
        /// <summary>
        /// DeleteComponentRequestのコンストラクタです。
        /// </summary>
        /// <param name="componentUuid">削除するコンポーネントのUUID</param>
        public DeleteComponentRequest(string componentUuid)
        {
            ComponentUuid = componentUuid;
        }

        /// <summary>
        /// 削除するコンポーネントのUUID
        /// </summary>
        [JsonProperty("component_uuid")]
        public string ComponentUuid { get; set; }
    }
}
