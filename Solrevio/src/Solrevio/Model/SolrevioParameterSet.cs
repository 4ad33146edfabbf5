/*
 * Holds one parameter section as a header name, ordered key=value entries and optional trailing
 * text, and renders them as text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solrevio.Model
{
    /// <summary>
    ///     SOLREVIO の .asfpar ファイルが持つ設定リスト
    /// </summary>
    public class SolrevioParameterSet
    {
        /// <summary>
        ///     [PARAMETER_xxxxx]
        /// </summary>
        public string ParameterSection { get; set; }

        public SolrevioParameterSet(string parameterSection)
        {
            ParameterSection = parameterSection;
            ParameterList = new List<SolrevioParameter>();
        }

        /// <summary>
        /// Emits the header in brackets, one key=value line per entry in list order, then
        /// AdditionalText, each line ending with a newline; e.g. section P holding a=1 gives [P]
        /// and a=1, and a null section gives [].
        /// </summary>
        public string GenerateParameterText()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("[{0}]", ParameterSection));
            foreach (var item in ParameterList)
            {
                sb.AppendLine(string.Format("{0}={1}", item.Key, item.Value));
            }

            if (!string.IsNullOrEmpty(AdditionalText))
            {
                sb.AppendLine(AdditionalText);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keys compare exactly; the first matching entry is updated, and a new key is appended at
        /// the end, so existing order is kept.
        /// </summary>
        public void OverwriteParameter(string key, string value)
        {
            var param = ParameterList.FirstOrDefault((param1) => { return param1.Key == key; });
            if (param != null)
            {
                param.Value = value;
            }
            else
            {
                ParameterList.Add(new SolrevioParameter(key, value));
            }
        }

        /// <summary>
        ///     追加の文字列
        /// </summary>
        public string AdditionalText { get; set; }

        /// <summary>
        ///     SOLREVIO の .asfpar ファイルが持つ設定リスト
        /// </summary>
        public List<SolrevioParameter> ParameterList { get; set; }
    }
}
