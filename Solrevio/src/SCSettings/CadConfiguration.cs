/*
 * Describes one CAD entry read by Newtonsoft.Json from properties of the same names, and turns its
 * flat ParameterDictionary into a settings map for one direction. GetVelnovelConfig keeps keys
 * that start with "VelnovelConfig_<type>_", strips that prefix and drops empty values. It then
 * lets the adapter type for that direction set "Legacy_Mode".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SCSettings;

namespace SCSettings
{
    /// <summary>
    /// cad_configuration.json
    /// </summary>
    internal class CadConfiguration
    {
        /// <summary>
        /// CAD-ID
        /// </summary>
        [JsonProperty(PropertyName = "CadId")]
        public String CadId { get; set; }
        /// <summary>
        /// ver-r
        /// </summary>
        [JsonProperty(PropertyName = "ElVersion")]
        public String ElVersion { get; set; }
        /// <summary>
        /// 書き出し動作モード
        /// </summary>
        [JsonProperty(PropertyName = "WriterAdapterType")]
        public Int32 WriterAdapterType { get; set; }
        /// <summary>
        /// 読み込み動作モード
        /// </summary>
        [JsonProperty(PropertyName = "ReaderAdapterType")]
        public Int32 ReaderAdapterType { get; set; }
        /// <summary>
        /// Velnovel.jsonのキーバリューを格納するディクショナリ。
        /// Velnovel_reader_〇〇、Velnovel_writer_〇〇という形で、設定の値を格納する。
        /// Velnovel.jsonのファイルフォーマットがかわることになった場合は注意。
        /// </summary>
        [JsonProperty(PropertyName = "ParameterDictionary")]
        public Dictionary<String, String> ParameterDictionary { get; set; }
        /// <summary>
        /// CADの利用設定のtrue/false
        /// </summary>
        [JsonProperty(PropertyName = "IsEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Static and writable, so a change here affects which keys every instance selects.
        /// </summary>
        public static string VelnovelConfigPrefix = "VelnovelConfig_";

        /// <summary>
        /// Builds a new dictionary on each call and leaves ParameterDictionary unchanged;
        /// ParameterDictionary must not be null, or the loop throws.
        /// </summary>
        public Dictionary<string, string> GetVelnovelConfig(string type)
        {
            // For type "writer" the prefix is "VelnovelConfig_writer_", so the key
            // "VelnovelConfig_writer_Foo" becomes "Foo".
            string prefix = String.Format("{0}{1}_", VelnovelConfigPrefix, type);

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> item in ParameterDictionary)
            {
                if (item.Key.StartsWith(prefix))
                {
                    string key = item.Key.Substring(prefix.Length);
                    // Null or empty values are dropped instead of being passed on as blank
                    // settings.
                    if (!String.IsNullOrEmpty(item.Value))
                    {
                        dictionary[key] = item.Value;
                    }
                }
            }

            // Runs after the copy, so adapter type 1 or 2 overrides any copied Legacy_Mode:
            // WriterAdapterType 2 gives "0" even if a parameter said "1". Other adapter values, or
            // a type other than exactly "writer" or "reader", add nothing.
            if(type == "writer")
            {
                switch (this.WriterAdapterType){
                    case 1:
                        dictionary["Legacy_Mode"] = "1";
                        break;
                    case 2:
                        dictionary["Legacy_Mode"] = "0";
                        break;
                    default:
                        break;
                };
            }
            else if(type == "reader")
            {
                switch (this.ReaderAdapterType){
                    case 1:
                        dictionary["Legacy_Mode"] = "1";
                        break;
                    case 2:
                        dictionary["Legacy_Mode"] = "0";
                        break;
                    default:
                        break;
                };
            }

            return dictionary;
        }
    }
}
