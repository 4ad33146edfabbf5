/*
 * Holds everything known about one component of a scenario: its names, input wiring, output key,
 * parameters, environment variables, checker settings and sub-processes. ScenarioBuilder reads
 * these fields to build the scenario definition. RubyScriptString turns the same data into a
 * script through CanvasScriptBuilder unless a script string was set directly. Parameters arrive
 * through SetInternalComponentParameter, keyed by IniFile.InternalKey, and CollectParameter merges
 * them over the checker settings when the script is written.
 */
using System.Collections.Generic;
using ComponentsParser;
using Newtonsoft.Json;

namespace ScenarioParser
{
    using System;
    using Newtonsoft.Json;
    public class ScenarioComponentInfo
    {
        /// <summary>
        /// Set only through RubyScriptString; null or empty means the script is generated instead.
        /// </summary>
        private String _rubyScript = null;
        
        // MEMO: 追加に関する C# クラスは UTF8 であること

        /* CORE PARAMETERS */

        // [Name] : ロボットの定義に合わせてこちらで指定したコンポーネント名
        public string Name { get; set; }

        // [Component] : ClusterCanvas上のコンポーネント名
        public string Component { get; set; }

        // [CADVersion] : CAD依存する場合のCAD名称 
        public string CadVersion { get; set; }
        
        // [IsScenarioOutput] : シナリオの最終出力（シナリオ直下のコンポーネント）かどうか
        internal bool IsScenarioOutput { get; set; }

        // [ScenarioOutputNames] : シナリオの出力コンポーネントのノード名
        internal List<string> ScenarioOutputNames { get; set; }

        // [InputInfos] : このコンポーネントが利用する入力情報
        public List<InputInfo> InputInfos { get; set; }

        // [OutputKey] : このコンポーネントが情報の引数として利用する際の出力キー （ schema 's section 名に値する ）
        public string OutputKey { get; set; }

        // [PrevNames] : このコンポーネントが利用する入力情報の入力元コンポーネント名
        public List<string> PrevNames { get; set; }

        // [NextNames] : このコンポーネントの出力先コンポーネント名
        public List<string> NextNames { get; set; }

        // [EnvironmentVariables] :コンポーネントからの出力情報（key=variable, value=value）
        internal Dictionary<string, string> EnvironmentVariables { get; set; }
        
        // [CheckerSetting] : _InputCheck.ini に記述された 検証条件
        internal string CheckerSetting { get; set; }
        
        // [Parameters] schema の parameters （セクションなし)
        public Dictionary<string, string> Parameters { get; set; }


        // [SubInfos] : サブプロセス情報
        // サブプロセスは、Parameters に含まれないべき
        internal List<ScenarioComponentInfo> SubInfos { get; set; }

        // [InternalFiles] : Utageが生成するファイル
        public Dictionary<string, List<string>> InternalFiles { get; set; }


        public string RubyScriptString
        {
            get {
                // Nothing is cached. Each read with no stored script calls ToRuby again, so the
                // result reflects the fields at that moment.
                return string.IsNullOrEmpty(_rubyScript)?ToRuby():_rubyScript;
            }
            internal set
            {
                _rubyScript = value;
            }
        }

        /// <summary>
        /// Every collection starts empty rather than null, so ScenarioBuilder and ToRuby can loop
        /// over them directly. CadVersion, OutputKey and CheckerSetting stay null until set.
        /// </summary>
        public ScenarioComponentInfo(string name, string component)
        {
            this.Name = name;
            this.Component = component;
            this.IsScenarioOutput = false;
            this.ScenarioOutputNames = new List<string>();

            this.InputInfos = new List<InputInfo>();
            this.PrevNames = new List<string>();
            this.NextNames = new List<string>();

            this.EnvironmentVariables = new Dictionary<string, string>();
            this.Parameters = new Dictionary<string, string>();
            this.SubInfos = new List<ScenarioComponentInfo>();
            this.InternalFiles = new Dictionary<string, List<string>>();
        }

        //スキーマからのパラメータをrubyの形式にする
        internal void SetInternalComponentParameter (string section, string key, string value)
        {
            // custom_parameters holds INI text whose entries are stored one by one under this
            // section. If the text does not parse, nothing is stored and the call returns without
            // a signal.
            if (key == "custom_parameters")
            {
                Dictionary<string,string> customParameters = new Dictionary<string, string>();
                if (!IniFile.ParseIniString(value, out customParameters))
                {
                    return;
                }
                foreach (var dict in customParameters)
                {
                    // Indexer assignment, so a key set twice keeps the last value; the same holds
                    // below.
                    Parameters[IniFile.InternalKey(section, dict.Key)] = dict.Value;
                }
                
            }
            else
            {
                Parameters[IniFile.InternalKey(section, key)] = value;
            }
        }

        private string ToRuby()
        {
            CanvasScriptBuilder rubyBuilder = new CanvasScriptBuilder("component");

            // CreateComponent Section
            rubyBuilder.SetComponent(this.Name, this.Component, CadVersion);

            // InputByConfig（入力ファイルの設定)
            foreach (ScenarioComponentInfo.InputInfo inputInfo in this.InputInfos)
            {
                // Config inputs keep ValueKey as the script key, with plain inputfile renamed to
                // inputfile1. Inputs from another component are keyed by that component's position
                // in PrevNames.
                string inputKey = inputInfo.ValueKey;
                if(inputInfo.SourceName != "config")
                { 
                    int inputIndex = 0;
                    for (; inputIndex < this.PrevNames.Count; inputIndex++)
                    {
                        if (this.PrevNames[inputIndex] == inputInfo.SourceName)
                        {
                            break;
                        }
                    }

                    // The key is 1-based: with PrevNames [A, B] and SourceName B, inputIndex is 1
                    // and the key is prevoutputfile2. A SourceName not in PrevNames leaves
                    // inputIndex at Count, giving prevoutputfile3 here.
                    inputKey = "prevoutputfile" + (inputIndex + 1);
                }
                else if(inputKey == "inputfile")
                {
                    inputKey = "inputfile1";
                }

                rubyBuilder.SetInputByConfig(this.Name, inputInfo.Key, inputKey);
            }

                        
            // AddParameter（設定値を追加していく）

            foreach (var setting in CollectParameter())
            {
                // Uses the merged set, so checker-setting entries appear as separate parameters
                // here. ScenarioBuilder instead adds the whole text as one checker_setting_text
                // parameter.
                rubyBuilder.AddParameter(this.Name, setting.Key, setting.Value);
                
            }

            // AddEnvironmentVariable（設定値を追加していく）
            foreach (var environmentVariable in EnvironmentVariables)
            {
                rubyBuilder.AddEnvironmentVariable(this.Name, environmentVariable.Key, environmentVariable.Value);
            }


            // AddSubProcess （サブプロセスの設定値を追加していく）
            foreach (var sub in SubInfos)
            {
                // Sub-processes receive their own raw Parameters; CollectParameter is not applied
                // to them.
                rubyBuilder.AddSubProcess(this.Name, sub.Component, sub.Parameters);
            }


            // AddExecute
            rubyBuilder.AddExecute(this.Name);


            // AddOutputFilePathFile
            rubyBuilder.AddOutputFilePathFile(this.Name, this.OutputKey);

            
            // AddCopyResult
            if (this.IsScenarioOutput)
            {
                // Only scenario outputs copy their results, to the names in ScenarioOutputNames.
                rubyBuilder.AddCopyResult(this.Name, this.ScenarioOutputNames);
            }

            // 最終的にスクリプトを返す
            return rubyBuilder.ToString();
        }

        /// <summary>
        /// Checker-setting entries go in first and Parameters second, so a key in both takes the
        /// Parameters value. For example, checker a=1 and Parameters a=2 give a=2.
        /// </summary>
        internal Dictionary<string,string> CollectParameter()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(CheckerSetting))
            {
                Dictionary<string, string> checkerSettingParameters = new Dictionary<string, string>();
                IniFile.ParseIniString(this.CheckerSetting, out checkerSettingParameters);
                foreach (var param in checkerSettingParameters)
                {
                    parameters[param.Key] = param.Value;
                }
            }
            foreach (var param in Parameters)
            {
                parameters[param.Key] = param.Value;
            }
            return parameters;
        }

        //  入力元のコンポーネントの情報も必要になる
        //  出力ファイルによっては複数ファイルを参照する必要もある
        // 
        //  そのため、DocumentにはKeyが複数指定できる必要がある
        public class InputInfo
        {
            /// <summary>
            /// Key is the receiving input port. SourceName is either "config" for a scenario input
            /// or the producing component's Name. ValueKey is that producer's output key or, for
            /// config, the input key written to the script.
            /// </summary>
            public string Key { get; set; }
            public string SourceName { get; set; }
            public string ValueKey { get; set; }
            public InputInfo(
            string key, 
            string sourceName, 
            string valueKey)
            {
                this.Key = key;
                this.SourceName = sourceName;
                this.ValueKey = valueKey;
            }
        }
    }
}
