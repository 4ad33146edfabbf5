/*
 * Picks the XML file for a language, falling back to a second language and then to an empty
 * string.
 */
using System.IO;

namespace Solrevio.Model
{
    class SolrevioHelper
    {
        /// <summary>
        /// E.g. basename ngx_option with lang ja returns the full path of ngx_option_ja.xml if it
        /// exists, else of ngx_option_en.xml, else an empty string; when lang equals fallbackLang
        /// the second probe is skipped.
        /// </summary>
        public static string GetAvailableXmlFile(string dir, string basename, string lang, string fallbackLang = "en")
        {
            // ユーザ設定の言語のファイルがあればそれを返す
            var file = string.Format("{0}_{1}.xml", basename, lang);
            var path = Path.GetFullPath(Path.Combine(dir, file));
            if (File.Exists(path))
            {
                return path;
            }

            // 無ければ英語のファイルを返す
            if (lang != fallbackLang)
            {
                file = string.Format("{0}_{1}.xml", basename, fallbackLang);
                path = Path.GetFullPath(Path.Combine(dir, file));
                if (File.Exists(path))
                {
                    return path;
                }
            }

            // でなければ空文字を返す
            return "";
        }
    }
}
