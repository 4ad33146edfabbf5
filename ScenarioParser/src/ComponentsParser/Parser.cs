/*
 * Loads a JSON file of component definitions once, in the constructor, into a dictionary keyed by
 * component name, and then answers lookups against it. The lookups cover section name, input and
 * output media type, output key, whether a parameter exists, and whether a parameter or
 * sub-process parameter is mandatory. No query changes the stored data. If loading fails, the
 * dictionary stays empty and IsLoaded stays false.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ComponentsParser
{
    /// <summary>
    /// コンポーネント定義ファイル（component.json）を読み込み、コンポーネントの定義を返す。
    /// Every query returns false for a component, parameter or sub-process the file does not hold.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// This is one entry under "components". A property missing from the JSON stays null, and
        /// the Get methods then treat it as not defined.
        /// </summary>
        private class ComponentDefinition
        {
            [JsonProperty("section")]
            public string Section { get; set; }

            [JsonProperty("input_media_type")]
            public string InputMediaType { get; set; }

            [JsonProperty("output_media_type")]
            public string OutputMediaType { get; set; }

            [JsonProperty("output_key")]
            public string OutputKey { get; set; }

            /// <summary>
            /// キー：パラメータ名、値：必須かどうか
            /// </summary>
            [JsonProperty("parameters")]
            public Dictionary<string, bool> Parameters { get; set; } = new Dictionary<string, bool>();

            /// <summary>
            /// キー：サブプロセス名、値：そのパラメータ（キー：パラメータ名、値：必須かどうか）
            /// </summary>
            [JsonProperty("sub_processes")]
            public Dictionary<string, Dictionary<string, bool>> SubProcesses { get; set; } = new Dictionary<string, Dictionary<string, bool>>();
        }

        private class DefinitionFile
        {
            [JsonProperty("components")]
            public Dictionary<string, ComponentDefinition> Components { get; set; }
        }

        /// <summary>
        /// Starts empty, so lookups after a failed load find nothing instead of hitting a null
        /// dictionary. On success it is replaced by the deserialized dictionary, whose keys match
        /// with ordinal, case-sensitive comparison.
        /// </summary>
        private readonly Dictionary<string, ComponentDefinition> _components = new Dictionary<string, ComponentDefinition>();

        /// <summary>
        /// 定義ファイルを読み込めた場合true
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// コンストラクタ。読み込めなければIsLoadedはfalseのまま。
        /// </summary>
        /// <param name="componentFilePath">コンポーネント定義ファイルのパス</param>
        public Parser(string componentFilePath)
        {
            try
            {
                // A missing file, an unreadable file or invalid JSON all throw here and end in the
                // catch below.
                var file = JsonConvert.DeserializeObject<DefinitionFile>(File.ReadAllText(componentFilePath));
                // JSON that parses but has no "components" object, for example "{}" or "null",
                // leaves IsLoaded false without any exception.
                if (file?.Components != null)
                {
                    _components = file.Components;
                    IsLoaded = true;
                }
            }
            catch
            {
                IsLoaded = false;
            }
        }

        /// <summary>
        /// sectionName is ref, not out, so on failure it keeps whatever value the caller passed in.
        /// ParseInternalComponents reuses one variable across calls.
        /// </summary>
        public bool GetSectionName(string component, ref string sectionName)
        {
            if (!_components.TryGetValue(component, out var definition) || definition.Section == null)
                return false;
            sectionName = definition.Section;
            return true;
        }

        public bool GetOutputKey(string component, out string outputKey)
        {
            outputKey = null;
            if (!_components.TryGetValue(component, out var definition) || definition.OutputKey == null)
                return false;
            outputKey = definition.OutputKey;
            return true;
        }

        public bool IsParameterExists(string component, string key)
        {
            return _components.TryGetValue(component, out var definition) && definition.Parameters.ContainsKey(key);
        }

        /// <summary>
        /// As with GetSectionName, mediaType keeps the caller's value when false is returned.
        /// </summary>
        public bool GetInputMediaType(string component, ref string mediaType)
        {
            if (!_components.TryGetValue(component, out var definition) || definition.InputMediaType == null)
                return false;
            mediaType = definition.InputMediaType;
            return true;
        }

        public bool GetOutputMediaType(string component, out string mediaType)
        {
            mediaType = null;
            if (!_components.TryGetValue(component, out var definition) || definition.OutputMediaType == null)
                return false;
            mediaType = definition.OutputMediaType;
            return true;
        }

        /// <summary>
        /// The return value tells whether the parameter is defined, and isMandatory tells whether
        /// it is required. A defined optional parameter gives true with isMandatory false.
        /// </summary>
        public bool GetMandatory(string component, string key, out bool isMandatory)
        {
            isMandatory = false;
            return _components.TryGetValue(component, out var definition) && definition.Parameters.TryGetValue(key, out isMandatory);
        }

        /// <summary>
        /// The lookup goes component, then sub-process, then parameter. A miss at any level returns
        /// false with isMandatory left false.
        /// </summary>
        public bool GetSubProcessMandatory(string component, string subProcess, string key, out bool isMandatory)
        {
            isMandatory = false;
            return _components.TryGetValue(component, out var definition)
                && definition.SubProcesses.TryGetValue(subProcess, out var parameters)
                && parameters.TryGetValue(key, out isMandatory);
        }
    }
}
