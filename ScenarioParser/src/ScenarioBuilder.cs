/*
 * Turns a list of ScenarioComponentInfo objects into one Scenario_definition that holds a single
 * scenario with its connections, scenario inputs and outputs, component instances, i18n strings
 * and nodes. The constructor creates the empty definition and its only scenario. Build then sets
 * the display name and walks the components in list order, running AddConnections and then
 * AddComponentInstance for each, and only at the end turns every collected name into a node. Three
 * name lists shared across these calls number the scenario inputs and outputs and fix the node
 * order. ComponentParser supplies media types and mandatory flags, and a failed media-type lookup
 * makes Build return null.
 */
using System.Collections.Generic;
using System.Linq;

namespace ScenarioParser
{
    using System;
    using Newtonsoft.Json;

    class ScenarioBuilder
    {
        /* COMPONENT INFO PROPERTIES  */
        private ComponentsParser.Parser ComponentParser { get; set; }

        /* BUILD INFO PROPERTIES */

        // [ScenarioInput-Number] 
        //      ScenarioInput-Number(int)を入力連番としてシナリオ入力ノード名が作られる
        private List<string> ScenarioInputNodeNames { get; set; }
        // [ScenarioOutput-Number]
        //      ScenarioOutput-Number(int)を出力連番としてシナリオ出力ノード名が作られる
        private List<string> ScenarioOutputNodeNames { get; set; } 
        /// <summary>
        /// Component names in the order Build sees them; they become nodes after all scenario
        /// inputs and outputs.
        /// </summary>
        private List<string> ComponentNodeNames { get; set; }
        /// <summary>
        /// The object Build returns; it holds Scenario by reference, so everything written into
        /// Scenario shows up here.
        /// </summary>
        private Scenario_definition ScenarioDefinition { get; set; }

        private Scenarios Scenario { get; set; } 

        /// <summary>
        /// Every collection starts empty, so one builder serves a single Build call. A second Build
        /// on the same instance adds the scenario_display_name key again and throws.
        /// </summary>
        public ScenarioBuilder(ComponentsParser.Parser componentParser)
        {
            this.ComponentParser = componentParser;
            this.ScenarioInputNodeNames = new List<string>();
            this.ScenarioOutputNodeNames = new List<string>();
            this.ComponentNodeNames = new List<string>();

            // The i18n dictionaries are plain Dictionary objects, so each Add below throws
            // ArgumentException on a key that is already present.
            this.ScenarioDefinition = new Scenario_definition
            {
                Scenarios = new List<Scenarios>(),
                Internal_files = new List<Internal_files>(),
                I18n = new I18n
                {
                    Ja = new Dictionary<string, object>(),
                    En = new Dictionary<string, object>()
                }
            };
            this.Scenario = new Scenarios
            {
                Connections = new List<Connections>(),
                Scenario_inputs = new List<Scenario_inputs>(),
                Scenario_outputs = new List<Scenario_outputs>(),
                Component_instances = new List<Component_instances>(),
                Display_name = new Display_name(),
                Nodes = new List<Nodes>()
            };
            this.ScenarioDefinition.Scenarios.Add(this.Scenario);
        }

        //  シナリオ定義を作成する（戻り値 が null でない場合が成功(位置情報などはダミーを埋め込み、後段で最適化する)
        //      Connection
        public Scenario_definition Build(
            string scenarioName,
            List<ScenarioComponentInfo> scenarioComponentInfos)
        {
            // シナリオ名設定
            this.SetDisplayName(scenarioName);

            // コンポーネント毎の処理
            foreach (ScenarioComponentInfo compInfo in scenarioComponentInfos)
            {
                this.ComponentNodeNames.Add(compInfo.Name);

                // A false result means a media-type lookup failed; the partly filled builder is
                // dropped and the caller gets null.
                if (false == AddConnections(compInfo))
                {
                    return null;
                }

                // Throws ArgumentException from the i18n Add when two components share a Name,
                // because the name is used as the i18n key.
                this.AddComponentInstance(compInfo);
            }

            // 場所などの追加
            this.SetNodePositions();

            return this.ScenarioDefinition;
        }

        // シナリオ名設定
        private void SetDisplayName(string displayName)
        {
            // The display name is stored as an i18n reference: Uid_ref points at the
            // scenario_display_name key, which gets the same text in both languages.
            this.Scenario.Display_name.Uid_ref = "scenario_display_name";
            this.Scenario.Display_name.Uid_type = "i18n";
            this.ScenarioDefinition.I18n.Ja.Add("scenario_display_name", displayName);
            this.ScenarioDefinition.I18n.En.Add("scenario_display_name", displayName);
        }

        // ポジション初期化処理
        private void SetNodePositions()
        {
            // Node order is all scenario inputs, then all scenario outputs, then components. For
            // example, one config input, one output and components A and B give ScenarioInput-1,
            // ScenarioOutput-1, A, B.
            var nodes = this.ScenarioInputNodeNames
                .Concat(this.ScenarioOutputNodeNames)
                .Concat(this.ComponentNodeNames);

            // 入出力、コンポーネントすべてをNodeに昇格させる
            foreach (string nodeName in nodes)
            { 
                // Every node gets the placeholder position 0,0, and Ref_type is left unset.
                Nodes node = new Nodes
                {
                    Ref_id = nodeName, // コンポーネント毎の名前が設定される
                    X = 0,          // ダミー値
                    Y = 0
                };
                this.Scenario.Nodes.Add(node);
            }
        }

        //  Connection まわりの処理
        private bool AddConnections(ScenarioComponentInfo compInfo)
        {   
            // synchronize input
            foreach (var inputInfo in compInfo.InputInfos)
            {
                // Each input of this component becomes exactly one connection into it. Links
                // between components come only from these inputs of the receiving component.
                Connections connection = this.CreateInputConnection(compInfo.Name, compInfo.Component, inputInfo);
                this.Scenario.Connections.Add(connection);

                if (connection.Source.Type == "scenario_input")
                {
                    // Appending here, before the next input is handled, advances the count that
                    // CreateInputConnection numbers from. Config inputs across all components
                    // therefore become ScenarioInput-1, -2, -3 in order.
                    this.ScenarioInputNodeNames.Add(connection.Source.Name);

                    // 対象のシナリオInputを作成
                    Scenario_inputs scenarioInput = new Scenario_inputs
                    {
                        Name = connection.Source.Name,
                    };

                    // 該当のインプット項目のメディアタイプを取得
                    string inputMediaType = null;
                    // The media type is looked up by component name alone; on false,
                    // AddConnections returns false and Build returns null.
                    if (false == this.ComponentParser.GetInputMediaType(compInfo.Component, ref inputMediaType))
                    { 
                        return false;
                    } 
                    scenarioInput.Media_type = inputMediaType;

                    this.Scenario.Scenario_inputs.Add(scenarioInput);
                }
            }

            // シナリオの一番最後のコンポーネントのみ コネクションに追加しておく
            // シナリオアウトプットコンポーネント のみコネクションを作ればよい、＝ 中間リスト処理は不要
            if (compInfo.IsScenarioOutput)
            {
                // Only components flagged IsScenarioOutput get an outgoing connection, from their
                // OutputKey port to a new ScenarioOutput-(count+1).
                Connections connection = new Connections
                {
                    Source = new Source
                    {
                        Type = "component_instance",
                        Name = compInfo.Name,
                        Io = compInfo.OutputKey // Default Output 
                    },
                    Target = new Target
                    {
                        Type = "scenario_output",
                        Name = "ScenarioOutput-" + (this.ScenarioOutputNodeNames.Count + 1) 
                    }
                };
                this.Scenario.Connections.Add(connection);

                // Recorded at once so the next output component gets the next number, for example
                // ScenarioOutput-1 then ScenarioOutput-2.
                this.ScenarioOutputNodeNames.Add(connection.Target.Name);

                // 対象のシナリオOutputを作成
                Scenario_outputs scenarioOutput = new Scenario_outputs()
                {
                    Name = connection.Target.Name,
                };

                // 該当の出力コンポーネントが送り出す出力ファイルのMediaTypeを取得
                string outputMediaType;
                // A false result ends Build with null.
                if (false == this.ComponentParser.GetOutputMediaType(compInfo.Component, out outputMediaType))
                {
                    return false;
                }
                scenarioOutput.Media_type = outputMediaType;
                this.Scenario.Scenario_outputs.Add(scenarioOutput);
            }

            return true;
        }

        /// <summary>
        /// Builds the connection feeding one input port. The source is a scenario input when
        /// SourceName is "config"; otherwise it is the named component's output port.
        /// </summary>
        private Connections CreateInputConnection(
            string name,
            string component,
            ScenarioComponentInfo.InputInfo inputInfo)
        {
            Connections connection = new Connections
            {
                // コンポーネントへの入力元
                Source = new Source(),

                // 入力先コンポーネントと入力ポート
                Target = new Target
                {
                    Type = "component_instance",
                    Name = name,
                    Io = inputInfo.Key
                }
            };
            // シナリオ入力ファイルの場合
            if ("config" == inputInfo.SourceName)
            {
                // Source.Io stays null for scenario inputs, and its NullValueHandling.Ignore
                // leaves it out of the JSON.
                connection.Source.Type = "scenario_input";
                // The number comes from the inputs recorded so far. This method does not record
                // the name itself; AddConnections does, right after the call.
                connection.Source.Name = "ScenarioInput-" + (this.ScenarioInputNodeNames.Count + 1);
            }

            // 内部データ
            else
            {
                connection.Source.Type = "component_instance";
                connection.Source.Name = inputInfo.SourceName;
                //InputInfo.ValueKey == OutputKeyName に相当
                connection.Source.Io = inputInfo.ValueKey;
            }
            return connection;
        }

        // シナリオのコンポーネントインスタンスの定義を作成
        private void AddComponentInstance(ScenarioComponentInfo compInfo)
        {
            // Parameter_sets and Internal_component_instances stay empty. Display_name refers to
            // an i18n key equal to the component name, which is added below.
            Component_instances componentInstance = new Component_instances
            {
                Name = compInfo.Name,
                Display_name = new Display_name()
                {
                    Uid_ref = compInfo.Name,
                    Uid_type = "i18n"
                },
                Component = compInfo.Component,
                Parameters = compInfo.Parameters.Select(param => this.CreateParameter(param.Key, param.Value, compInfo.Component)).ToList(),
                Parameter_sets = new List<Parameter_set>(),
                Sub_component_instances = compInfo.SubInfos.Select(subCompInfo => this.CreateSubComponentInstance(compInfo.Component, subCompInfo)).ToList(),
                Internal_component_instances = new List<Internal_component_instances>(),
            };

            // CheckerSetting が定義されていたら、checker_setting_text パラメータとして追加する
            if (false == string.IsNullOrEmpty(compInfo.CheckerSetting))
            {
                // checker_setting_text carries the whole setting text as one value and comes after
                // the schema parameters. Its mandatory flag comes from the same parser lookup.
                componentInstance.Parameters.Add(
                    this.CreateParameter("checker_setting_text", compInfo.CheckerSetting, compInfo.Component));
            }

            // i18nを生成する
            // i18n は 必ず Component 名分だけ作る (Parameter などの数は関係ない)
            this.ScenarioDefinition.I18n.Ja.Add(compInfo.Name, compInfo.Name);
            // Both languages get the component name itself as the text.
            this.ScenarioDefinition.I18n.En.Add(compInfo.Name, compInfo.Name);

            this.Scenario.Component_instances.Add(componentInstance);
        }

        /// <summary>
        /// Parameters are looked up with both the parent component and the sub-process name, so
        /// their mandatory flags come from the sub-process entry.
        /// </summary>
        private Sub_component_instances CreateSubComponentInstance(string parentComponent, ScenarioComponentInfo subCompInfo)
        {
            return new Sub_component_instances
            {
                Name = subCompInfo.Name,
                Sub_process = subCompInfo.Component,
                Parameters = subCompInfo.Parameters.Select(param => this.CreateParameter(param.Key, param.Value, parentComponent, subCompInfo.Component)).ToList()
            };
        }

        /// <summary>
        /// Every parameter is editable and visible; only Is_mandatory varies. A null or empty
        /// subProcess selects the top-level lookup.
        /// </summary>
        private Parameter CreateParameter(string key, string value, string component, string subProcess = null)
        {
            Parameter parameter = new Parameter
            {
                Key = key,
                Value = value,
                Is_editable = true,
                Is_visible = true
            };
            bool isMandatory;

            if (string.IsNullOrEmpty(subProcess)) {
                this.ComponentParser.GetMandatory(component, key, out isMandatory);
            } else {
                this.ComponentParser.GetSubProcessMandatory(component, subProcess, key, out isMandatory);
            }
            parameter.Is_mandatory = isMandatory;
            return parameter;
        }
    }
}
