/*
 * Object model for the ngx option JSON, read with Json.NET: a list of CADs with their extensions
 * and a list of services, each tied to a CAD ID and carrying parameters. Labels, names,
 * descriptions and display names are dictionaries keyed by language code, and the merge in
 * ControllerSetting reads the requested language with the "en" entry as the fallback. Parameters
 * whose input type is single_select carry their allowed values in ParameterValues, each with its
 * own display names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Solrevio.Model
{
    public class NgxOption
    {
        [JsonProperty("cad_list")]
        public List<NgxOption.Cad> CadList { get; set; }

        [JsonProperty("service_list")]
        public List<NgxOption.Service> ServiceList { get; set; }

        public class Cad
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// Extensions come as a JSON array here, whereas CadListItem.Ext in the XML holds them
            /// comma-separated.
            /// </summary>
            [JsonProperty("extension")]
            public List<string> Extension { get; set; }

            [JsonProperty("name")]
            public Dictionary<string, string> Name { get; set; }

            [JsonProperty("output_part_extension")]
            public string OutputPartExtension { get; set; }
        }

        public class Service
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("cad_id")]
            public string CadId { get; set; }

            [JsonProperty("label")]
            public Dictionary<string, string> Label { get; set; }

            [JsonProperty("parameters")]
            public List<NgxOption.Service.Parameter> Parameters { get; set; }

            public class Parameter
            {
                [JsonProperty("key")]
                public string Key { get; set; }

                [JsonProperty("default")]
                public string Default { get; set; }

                [JsonProperty("description")]
                public Dictionary<string, string> Description { get; set; }

                [JsonProperty("display_name")]
                public Dictionary<string, string> DisplayName { get; set; }

                [JsonProperty("input_type")]
                public string InputType { get; set; }

                /// <summary>
                /// Read as an integer; the merge stores it in Param.ShowByDefault as decimal text,
                /// e.g. 1 becomes "1".
                /// </summary>
                [JsonProperty("show_by_default")]
                public int ShowByDefault { get; set; }

                [JsonProperty("type")]
                public string Type { get; set; }

                /// <summary>
                /// Read by the merge only for single_select, and then it must be non-null because
                /// ConvertAll is called on it.
                /// </summary>
                [JsonProperty("parameter_values")]
                public List<NgxOption.Service.ParameterValue> ParameterValues { get; set; }
            }

            public class ParameterValue
            {
                [JsonProperty("value")]
                public string Value { get; set; }

                [JsonProperty("display_name")]
                public Dictionary<string, string> DisplayName { get; set; }
            }
        }
    }
}
