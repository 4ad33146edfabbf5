/*
 * Maps the controller settings XML (CAD list, error codes, and components with their typed
 * parameters) onto objects for XmlSerializer. The language-specific file is chosen through
 * SolrevioHelper, with English as the fallback. Deserialize reads and parses the whole file and
 * returns null on any failure, while Serialize writes back to the same resolved path. After
 * loading, OnDeserialized has to run before GetErrorMessageFromElybatchRc can return any message,
 * because only that call splits comma-joined parameter values into lists and builds the map from
 * return code to text. GetParamList then looks up parameters by component key and CAD type key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SCSettings;

namespace Solrevio.Model.AdcSetting
{
    [XmlRoot("ControllerSetting")]
    public class ControllerSetting
    {
        /// <summary>
        /// Map from return code to message text, filled only by OnDeserialized and not part of the
        /// XML.
        /// </summary>
        [XmlIgnore]
        private Dictionary<int, string> _errorMessageMap;

        /// <summary>
        /// Resolves ngx_option_&lt;lang&gt;.xml under the definition directory, then
        /// ngx_option_en.xml, and yields an empty string when neither exists, so the read in
        /// Deserialize then fails and returns null.
        /// </summary>
        private static string AdcSettingPath(string lang)
        {
            return SolrevioHelper.GetAvailableXmlFile(UserSettings.GetDefinitionDirectory(), "ngx_option", lang, "en");
        }

        /// <summary>
        /// XmlSerializer needs and calls this parameterless constructor, so the map also exists on
        /// loaded objects.
        /// </summary>
        public ControllerSetting()
        {
            _errorMessageMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Converts every parameter of an ngx option service into a Param and appends it to
        /// paramListToAdd. Texts come from the lang entry when present, otherwise from "en"; the
        /// "en" lookups use the indexer, so a missing "en" key throws KeyNotFoundException.
        /// </summary>
        private static void MergeParametersFromNgxOption(NgxOption.Service service, ParamList paramListToAdd, string lang)
        {
            foreach (var parameter in service.Parameters)
            {
                var parameterDescription = parameter.Description["en"];
                if (parameter.Description.ContainsKey(lang))
                {
                    parameterDescription = parameter.Description[lang];
                }

                var displayName = parameter.DisplayName["en"];
                if (parameter.DisplayName.ContainsKey(lang))
                {
                    displayName = parameter.DisplayName[lang];
                }

                var item = new Param
                {
                    Desc = parameterDescription,
                    Default = parameter.Default,
                    DisplayName = displayName,
                    InputType = parameter.InputType,
                    ShowByDefault = parameter.ShowByDefault.ToString(),
                    Key = parameter.Key,
                    Type = parameter.Type
                };

                // Only single_select parameters get choices; e.g. a value "1" whose display names
                // hold only "en": "On" gives, for lang "de", ParamValue Value "1", Desc "On".
                // Every other input type gets an empty collection rather than null.
                if (item.InputType == "single_select")
                {
                    item.ParamValueList = new ParamValueList
                    {
                        ParamValues = new System.Collections.ObjectModel.ObservableCollection<ParamValue>(parameter.ParameterValues.ConvertAll(parameterValue =>
                        {
                            ParamValue paramValue = new ParamValue { Value = parameterValue.Value, Desc = parameterValue.DisplayName["en"] };
                            if (parameterValue.DisplayName.ContainsKey(lang))
                            {
                                paramValue.Desc = parameterValue.DisplayName[lang];
                            }

                            return paramValue;
                        }))
                    };
                }
                else
                {
                    item.ParamValueList = new ParamValueList
                    {
                        ParamValues = new System.Collections.ObjectModel.ObservableCollection<ParamValue>()
                    };
                }

                paramListToAdd.Params.Add(item);
            }
        }

        /// <summary>
        /// Returns an empty string both for an unknown code and before OnDeserialized has filled
        /// the map.
        /// </summary>
        public string GetErrorMessageFromElybatchRc(int rc)
        {
            string msg = null;
            if(_errorMessageMap.TryGetValue(rc, out msg))
            {
                return msg;
            }

            return "";
        }

        /// <summary>
        /// Any exception (no file, empty path, malformed XML) is written to the console and null is
        /// returned, so callers must check the result.
        /// </summary>
        public static ControllerSetting Deserialize(string lang)
        {
            ControllerSetting setting = null;
            try
            {
                string xml = File.ReadAllText(AdcSettingPath(lang));
                XmlSerializer serializer = new XmlSerializer(typeof(ControllerSetting));
                setting = (ControllerSetting)serializer.Deserialize(new StringReader(xml));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return setting;
        }

        /// <summary>
        /// Unlike Deserialize, which swallows errors, this logs every failure and rethrows it.
        /// </summary>
        public void Serialize(string lang)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ControllerSetting));
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "  ";
                settings.Encoding = Encoding.UTF8;
                // Writes to the same language file that Deserialize reads. An empty resolved path
                // makes XmlWriter.Create throw; the catch logs it and throws it on to the caller.
                using (XmlWriter writer = XmlWriter.Create(AdcSettingPath(lang), settings))
                {
                    serializer.Serialize(writer, this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        [XmlElement("Property")]
        public Property Property { get; set; }

        [XmlElement("CadList")]
        public CadList CadList { get; set; }

        [XmlElement("ErrorCode")]
        public ErrorCode ErrorCode { get; set; }

        [XmlElement("ComponentList")]
        public ComponentList ComponentList { get; set; }

        /// <summary>
        /// Splits each non-empty comma-joined Param.Value into ValueList, e.g. "a,b" gives "a" and
        /// "b", then rebuilds the error map from the ErrorCode items. ComponentList, each TypeList
        /// and ParamList, and ErrorCode must be non-null here.
        /// </summary>
        public void OnDeserialized()
        {
            foreach (Component component in ComponentList.Components)
            {
                foreach (ComponentType componentType in component.TypeList.Types)
                {
                    foreach (Param param in componentType.ParamList.Params)
                    {
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            foreach (var value in param.Value.Split(','))
                            {
                                // ValueList is created lazily and never cleared, so each further
                                // call appends the same pieces again.
                                if (param.ValueList == null)
                                {
                                    param.ValueList = new ObservableCollection<string>();
                                }

                                param.ValueList.Add(value);
                            }
                        }
                    }
                }
            }

            // Clearing lets a rerun start fresh; an rc that does not parse as int is skipped, and
            // a repeated rc makes Dictionary.Add throw.
            _errorMessageMap.Clear();
            foreach (var item in ErrorCode.Items)
            {
                var rc = 0;
                if (int.TryParse(item.Rc, out rc))
                {
                    _errorMessageMap.Add(rc, item.Desc);
                }
            }
        }

        /// <summary>
        /// Collects the params of the type whose Key equals cadId inside the first component whose
        /// Key equals componentType, keyed by Param.Key. E.g. for component "x" with types "104"
        /// and "109", ("x", "109") returns only the params of 109. If no type matches, the outer
        /// break still ends the search and the result is empty; duplicate param keys make Add
        /// throw.
        /// </summary>
        public Dictionary<string, Param> GetParamList(string componentType, string cadId)
        {
            Dictionary<string, Param> result = new Dictionary<string, Param>();

            foreach (var component in ComponentList.Components)
            {
                if (component.Key == componentType)
                {
                    foreach (var type in component.TypeList.Types)
                    {
                        if (type.Key == cadId)
                        {
                            foreach (var param in type.ParamList.Params)
                            {
                                result.Add(param.Key, param);
                            }

                            break;
                        }
                    }

                    break;
                }
            }

            return result;
        }
    }

    public class Property
    {
        [XmlElement("FormatVersion")]
        public string FormatVersion { get; set; }

        [XmlElement("JournalId")]
        public string JournalId { get; set; }

        [XmlElement("CreatedAt")]
        public string CreatedAt { get; set; }
    }


    /// <summary>
    /// Each item gives a CAD ID and its extensions as a comma-separated string without dots, the
    /// form the extension checks in SolrevioConfiguration prepend "." to.
    /// </summary>
    public class CadList
    {
        [XmlElement("Item")]
        public ObservableCollection<CadListItem> Items { get; set; }
    }

    public class CadListItem
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("internal_name")]
        public string InternalName { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("ext")]
        public string Ext { get; set; }

        /// <summary>
        /// Without an XML attribute, XmlSerializer maps this to a child element of the same name.
        /// </summary>
        public string OutputPartExtension { get; set; }
    }

    public class ErrorCode
    {
        [XmlElement("Item")]
        public ObservableCollection<ErrorCodeItem> Items { get; set; }

    }

    /// <summary>
    /// Rc stays text here; OnDeserialized parses it and skips non-numeric values.
    /// </summary>
    public class ErrorCodeItem
    {
        [XmlAttribute("rc")]
        public string Rc { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }
    }

    public class ComponentList
    {
        [XmlElement("Component")]
        public ObservableCollection<Component> Components { get; set; }
    }

    /// <summary>
    /// Key is what GetParamList compares with its componentType argument.
    /// </summary>
    public class Component
    {
        [XmlElement("TypeList")]
        public TypeList TypeList { get; set; }

        [XmlAttribute("input")]
        public string Input { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("key")]
        public string Key { get; set; }
    }

    /// <summary>
    /// Types are matched by Key in GetParamList and by ComponentName in
    /// SolrevioConfiguration.GuessCadIdByServiceId.
    /// </summary>
    public class TypeList
    {
        [XmlElement("Type")]
        public ObservableCollection<ComponentType> Types { get; set; }
    }
}
