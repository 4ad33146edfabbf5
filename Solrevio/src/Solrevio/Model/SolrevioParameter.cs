namespace Solrevio.Model
{
    /// <summary>
    ///     SOLREVIO の .asfpar ファイルが持つ 1 つのパラメータ設定
    /// </summary>
    public class SolrevioParameter
    {
        /// <summary>
        /// Both arguments are optional, so the serializer can create an empty instance.
        /// </summary>
        public SolrevioParameter(string key = null, string value = null)
        {
            this.Key = key;
            this.Value = value;
        }

        /// <summary>
        ///     Key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        ///     Value
        /// </summary>
        public string Value { get; set; }
    }
}
