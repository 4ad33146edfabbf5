/*
 * Carries one file path as a request object that Newtonsoft.Json serializes into a JSON body with
 * a single "file_path" field, set once by the constructor.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    internal class CheckAccessibilityRequest : Request
    {
        /// <summary>
        /// CheckAccessibilityRequestのコンストラクタです。
        /// </summary>
        /// <param name="filePath">原本ファイルパス</param>
        public CheckAccessibilityRequest(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// 原本ファイルパス
        /// </summary>
        [JsonProperty("file_path")]
        public string FilePath { get; set; }
    }
}
