using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// SubProcessは、Merc用パラメータを属するサブプロセスを格納したクラス。
    /// </summary>
    public class SubProcess
    {
        /// <summary>
        /// プロセスの名前。例 ^[0-9]+$
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// プロセスに与えるパラメータ。キー：パラメータ名、値：パラメータ値
        /// </summary>
        [JsonProperty("parameter_set")]
        public Dictionary<string, string> ParameterSet { get; set; } = new Dictionary<string, string>();
    }
}
