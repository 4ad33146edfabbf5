/*
 * Reads scenario packages, which are zip archives holding a scenario.json definition plus embedded
 * files, and Ruby canvas scripts, and turns either one into a list of ScenarioComponentInfo, a
 * Ruby script string or a serialized definition. ParseEsa walks the first scenario's component
 * instances and derives each one's inputs, outputs, neighbours and parameters from the connection
 * list. Parameters that carry no plain value go through ParseValueEx, GetValueEx and
 * ResolveUidRef; when unzipping is requested, ParseValueEx also extracts the referenced archive
 * entries into a per-parameter folder. ConvertToRuby then replays those infos through a builder in
 * dependency order, in two passes over the same visited set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ComponentsParser;
using Newtonsoft.Json;
using System.Threading;

namespace ScenarioParser
{
    /// <summary>
    /// Public entry point. The static members work on a path alone, while the instance members need
    /// the component definition parser passed to the constructor.
    /// </summary>
    public class Parser
    {
        //==============================================================================
        // プロパティ
        //==============================================================================
        #region プロパティ

        private ComponentsParser.Parser ComponentParser { get; set; }

        #endregion

        //==============================================================================
        // メソッド
        //==============================================================================
        #region 初期化

        /// <summary>
        /// Registers the code-page encodings, which .NET offers only after this call, so that Ruby
        /// scripts can be read in the ANSI code page.
        /// </summary>
        static Parser()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="componentParser"></param>
        public Parser(ComponentsParser.Parser componentParser)
        {
            // The value may be null. ParseEsa rejects a null or unloaded parser only when the
            // scenario has component instances, and the Ruby paths hand it on to
            // CanvasScriptParser and ScenarioBuilder as is.
            ComponentParser = componentParser;
        }
        #endregion

        /// <summary>
        /// Esaからファイルを抜き出す
        /// </summary>
        /// <param name="esaPath"></param>
        /// <param name="contentFiles"></param>
        /// <param name="fileLocationDir"></param>
        /// <returns></returns>
        public static bool Unzip(string esaPath, string[] contentFiles, string fileLocationDir)
        {
            // An empty request counts as success and never opens the archive, so a missing package
            // is not detected on this path.
            if (contentFiles == null || !contentFiles.Any())
                return true;

            // A target folder is required here, unlike IsInsideDirectory, which treats an empty
            // base as the current directory.
            if (string.IsNullOrEmpty(fileLocationDir))
                return false;

            try
            {
                if (!Directory.Exists(fileLocationDir))
                    Directory.CreateDirectory(fileLocationDir);

                using (ZipArchive archive = ZipFile.OpenRead(esaPath))
                {
                    foreach (var target in contentFiles)
                    {
                        // Zip entry names use forward slashes with no leading "./", so
                        // "./data\a.csv" becomes "data/a.csv" before the lookup.
                        string entryName = target.Replace("\\", "/");
                        if (entryName.StartsWith("./"))
                            entryName = entryName.Substring(2);

                        ZipArchiveEntry entry = archive.GetEntry(entryName);
                        // Stops at the first missing entry. Files already extracted for earlier
                        // targets in this call stay on disk.
                        if (entry == null)
                            return false;

                        // Only the file name is kept, so every target lands directly in
                        // fileLocationDir. Two targets with the same file name map to the same
                        // path, and the later one replaces the earlier. A file left by an earlier
                        // extraction into the same folder is overwritten.
                        string filePath = Path.Combine(fileLocationDir, Path.GetFileName(entryName));

                        // The true argument allows an existing file at filePath to be replaced
                        // instead of raising an exception.
                        entry.ExtractToFile(filePath, true);
                    }
                }
            }
            catch
            {
                // 例外を握りつぶす
                return false;
            }

            return true;
        }


        /// <summary>
        /// Reads only the first scenario of the package. The display name is resolved for the given
        /// culture, and the media types come back in the order of the scenario inputs.
        /// </summary>
        public static bool GetDisplayInfo(string esaPath,
                                          string culture,
                                          out string scenarioDisplayName,
                                          out List<string> inputMediaTypes)
        {
            scenarioDisplayName = null;
            inputMediaTypes = new List<string>();
            
            Scenario_definition scenarioDefinition;
            if (LoadFromEsa(esaPath, out scenarioDefinition) != Error.ErrorType.Success)
                return false;

            var scenario = scenarioDefinition.Scenarios.FirstOrDefault();
            if (scenario == null)
                return false;

            // The result of the resolution is ignored, so the method can still return true with
            // scenarioDisplayName left null.
            ResolveUidRef(scenarioDefinition, scenario.Display_name.Uid_type, scenario.Display_name.Uid_ref, culture, out scenarioDisplayName);

            inputMediaTypes = scenario.Scenario_inputs.Select(input => input.Media_type).ToList();
            
            return true;
        }

        /// <summary>
        /// シナリオファイルからコンポーネント情報を取得する
        /// </summary>
        /// <param name="scenarioFilePath"></param>
        /// <param name="fileLocationBaseDir"></param>
        /// <param name="withUnzip"></param>
        /// <param name="scenarioComponentInfos"></param>
        /// <returns></returns>
        public bool GetScenarioComponentInfo(string scenarioFilePath,
                                             string fileLocationBaseDir,
                                             bool withUnzip,
                                             out List<ScenarioComponentInfo> scenarioComponentInfos)
        {
            scenarioComponentInfos = null;
            if (string.IsNullOrEmpty(scenarioFilePath))
                return false;

            // The extension alone selects the format: ".rb" (any case) goes to the Ruby parser,
            // and anything else is treated as a zip package.
            if (scenarioFilePath.EndsWith(".rb", StringComparison.OrdinalIgnoreCase))
            {
                var parser = new CanvasScriptParser(ComponentParser);
                Error.ErrorType errorType = parser.ParseRuby(scenarioFilePath, out scenarioComponentInfos);
                // A script flagged as Customized still counts as success here, although
                // LoadFromRuby returns Customized before it parses anything.
                return (errorType == Error.ErrorType.Success || errorType == Error.ErrorType.Customized);
            }

            // Any ParseEsa result other than Success, including Empty for a scenario without
            // components, gives false. The list may then be partly filled.
            return ParseEsa(scenarioFilePath, fileLocationBaseDir, withUnzip, out scenarioComponentInfos) == Error.ErrorType.Success;
        }

        public bool ConvertToRuby(string scenarioFilePath, string fileLocationBaseDir, out string rubyString)
        {
            rubyString = null;
            // Unlike the other entry points, this one checks for the file first and gives false if
            // it is missing.
            if (!File.Exists(scenarioFilePath))
                return false;

            try
            {
                if (scenarioFilePath.EndsWith(".rb", StringComparison.OrdinalIgnoreCase))
                {
                    // Ruby scripts are returned as text, decoded with the ANSI code page of the
                    // current thread culture. This relies on the provider registered in the static
                    // constructor.
                    rubyString = File.ReadAllText(scenarioFilePath, Encoding.GetEncoding(Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage));
                }
                else
                {
                    List<ScenarioComponentInfo> allCompInfos;
                    // withUnzip is true, so converting a package also extracts its internal files
                    // below fileLocationBaseDir as a side effect.
                    if (!GetScenarioComponentInfo(scenarioFilePath, fileLocationBaseDir, true, out allCompInfos))
                        return false;

                    var script = new CanvasScriptBuilder();

                    var alreadyAddedNames = new HashSet<string>();
                    // First pass: declares every component, with predecessors always emitted
                    // before the components that consume them.
                    foreach (var compInfo in allCompInfos)
                        AddRuby(compInfo, allCompInfos, ref alreadyAddedNames, ref script, AddComponent);

                    // The visited set is cleared so the second pass walks the same dependency
                    // order again and emits each component's inputs, parameters and execution.
                    alreadyAddedNames.Clear();
                    foreach (var compInfo in allCompInfos)
                        AddRuby(compInfo, allCompInfos, ref alreadyAddedNames, ref script, SetToScript);

                    rubyString = script.ToString();
                }
            }
            catch
            {
                // Any exception from parsing or building, including a PrevNames entry with no
                // matching component, turns into false with rubyString left null.
                return false;
            }

            return true;
        }

        /// <summary>
        /// シナリオファイルを内部データ(JSON)に変換する
        /// </summary>
        /// <param name="scenarioFilePath"></param>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public int ConvertToEsa(string scenarioFilePath, out string jsonString)
        {
            // Returns the numeric error type, so callers compare against the Error.ErrorType
            // values. jsonString is set only on Success.
            jsonString = null;

            Scenario_definition scenarioDefinition;
            Error.ErrorType errorType = LoadScenario(scenarioFilePath, out scenarioDefinition);
            if (errorType == Error.ErrorType.Success)
                jsonString = JsonConvert.SerializeObject(scenarioDefinition);

            return (int)errorType;
        }

        /// <summary>
        /// シナリオファイルからScenario_definitionをロードする
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="scenarioDefinition"></param>
        /// <returns></returns>
        private Error.ErrorType LoadScenario(string filePath, out Scenario_definition scenarioDefinition)
        {
            scenarioDefinition = null;
            // Shares the extension rule of GetScenarioComponentInfo: ".rb" selects the Ruby loader
            // and anything else the package loader.
            if (string.IsNullOrEmpty(filePath))
                return Error.ErrorType.FileDoesNotExists;

            if (filePath.EndsWith(".rb", StringComparison.OrdinalIgnoreCase))
                return LoadFromRuby(filePath, out scenarioDefinition);

            return LoadFromEsa(filePath, out scenarioDefinition);
        }

        /// <summary>
        /// Rubyファイルからコンポーネント情報を組み立てる
        /// </summary>
        /// <param name="rubyPath"></param>
        /// <param name="scenarioDefinition"></param>
        /// <returns></returns>
        private Error.ErrorType LoadFromRuby(string rubyPath, out Scenario_definition scenarioDefinition)
        {
            scenarioDefinition = null;
            if (!File.Exists(rubyPath))
                return Error.ErrorType.FileDoesNotExists;

            try
            {
                // Custom scripts are reported before any parsing, and scenarioDefinition stays
                // null for them.
                if (CanvasScriptParser.IsCustom(rubyPath))
                    return Error.ErrorType.Customized;

                List<ScenarioComponentInfo> allCompInfos;
                var parser = new CanvasScriptParser(ComponentParser);
                Error.ErrorType errorType = parser.ParseRuby(rubyPath, out allCompInfos);
                if (errorType == Error.ErrorType.Success)
                {
                    // The parsed infos are completed from the component definitions before
                    // building, and a failure here is reported as a missing definition.
                    if (!parser.CompleteFromComponentJson(ref allCompInfos))
                        return Error.ErrorType.DefinitionDoesNotExists;

                    var scenarioBuilder = new ScenarioBuilder(ComponentParser);
                    // The scenario is named after the script file without its extension, for
                    // example "flow" for "C:\s\flow.rb".
                    scenarioDefinition = scenarioBuilder.Build(Path.GetFileNameWithoutExtension(rubyPath), allCompInfos);
                }
                // Non-Success parse results pass through unchanged, with scenarioDefinition still
                // null.
                return errorType;
            }
            catch
            {
                return Error.ErrorType.LoadError;
            }
        }

        /// <summary>
        /// esaファイルからScenario_definitionをロードする
        /// </summary>
        /// <param name="esaPath"></param>
        /// <param name="scenarioDefinition"></param>
        /// <returns></returns>
        private static Error.ErrorType LoadFromEsa(string esaPath, out Scenario_definition scenarioDefinition)
        {
            scenarioDefinition = null;
            if (!File.Exists(esaPath))
                return Error.ErrorType.FileDoesNotExists;

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(esaPath))
                {
                    // The definition is expected at the archive root under this exact entry name.
                    // Its absence is reported the same way as a missing package file.
                    ZipArchiveEntry entry = archive.GetEntry("scenario.json");
                    if (entry == null)
                        return Error.ErrorType.FileDoesNotExists;

                    using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
                    {
                        string jsonString = reader.ReadToEnd();
                        // A JSON literal null deserializes to a null definition, and callers then
                        // dereference it.
                        scenarioDefinition = JsonConvert.DeserializeObject<Scenario_definition>(jsonString);
                        return Error.ErrorType.Success;
                    }
                }
            }
            catch
            {
                // Zip, I/O and JSON errors all collapse into LoadError.
                return Error.ErrorType.LoadError;
            }
        }

        #region 内部データ保存ロジック

        /// <summary>
        /// esaからコンポーネント情報を組み立てる
        /// </summary>
        /// <param name="esaPath"></param>
        /// <param name="fileLocationBaseDir"></param>
        /// <param name="withUnzip"></param>
        /// <param name="scenarioComponentInfos"></param>
        /// <returns></returns>
        private Error.ErrorType ParseEsa(string esaPath, string fileLocationBaseDir, bool withUnzip,
                                         out List<ScenarioComponentInfo> scenarioComponentInfos)
        {
            // The list is created before any check, so callers get an empty list, not null, on
            // every failure path.
            scenarioComponentInfos = new List<ScenarioComponentInfo>();

            Scenario_definition scenarioDefinition;
            Error.ErrorType errorType = LoadFromEsa(esaPath, out scenarioDefinition);
            if (errorType != Error.ErrorType.Success)
                return errorType;

            // Only the first scenario is processed. Any further scenarios in the definition are
            // ignored.
            var scenario = scenarioDefinition.Scenarios.FirstOrDefault();
            if (scenario == null)
                return Error.ErrorType.Empty;

            if (scenario.Component_instances != null)
            {
                // Definitions are needed only when there are components to read, so a scenario
                // without component_instances skips this check and ends as Empty.
                if (ComponentParser == null || !ComponentParser.IsLoaded)
                    return Error.ErrorType.DefinitionDoesNotExists;

                #region コンポーネント情報設定

                foreach (var info in scenario.Component_instances)
                {
                    string compName = info.Name;
                    var compInfo = new ScenarioComponentInfo(compName, info.Component) { IsScenarioOutput = false };

                    #region 入出力取得
                    // Each connection from this component to a scenario_output marks it as a
                    // scenario output and records the output name. A component wired to two
                    // outputs gets two names.
                    foreach (var conn in scenario.Connections.Where(conn => conn.Source.Name == compName && conn.Target.Type == "scenario_output"))
                    {
                        compInfo.IsScenarioOutput = true;
                        compInfo.ScenarioOutputNames.Add(conn.Target.Name);
                    }
                    foreach (var conn in scenario.Connections.Where(conn => conn.Target.Name == compName))
                    {
                        string sourceName = conn.Source.Name;
                        string valueKey;
                        // Scenario inputs are rewritten as config values: a source named
                        // "ScenarioInput-3" becomes source "config" with key "inputfile3", while
                        // other sources keep their own io name as the key.
                        if (sourceName.StartsWith("ScenarioInput-"))
                        {
                            string inputNumberStr = sourceName.Substring("ScenarioInput-".Length);
                            sourceName = "config";
                            valueKey = "inputfile" + inputNumberStr;
                        }
                        else
                        {
                            valueKey = conn.Source.Io;
                        }

                        compInfo.InputInfos.Add(new ScenarioComponentInfo.InputInfo(conn.Target.Io, sourceName, valueKey));
                    }

                    // Only the first connection leaving this component sets OutputKey. It stays
                    // null for a component with no outgoing connection.
                    compInfo.OutputKey = scenario.Connections.FirstOrDefault(conn => conn.Source.Name == compName)?.Source.Io;
                    // PrevNames and NextNames hold only component-to-component links. AddRuby
                    // later uses PrevNames to order the script.
                    compInfo.PrevNames = scenario.Connections.Where(conn => conn.Target.Name == compName && conn.Source.Type != "scenario_input").Select(conn => conn.Source.Name).ToList();
                    compInfo.NextNames = scenario.Connections.Where(conn => conn.Source.Name == compName && conn.Target.Type != "scenario_output").Select(conn => conn.Target.Name).ToList();

                    #endregion

                    // パラメータ設定
                    if (info.Parameters != null)
                    {
                        #region parameters

                        string customParameters = "";
                        foreach (var param in info.Parameters)
                        {
                            string value = param.Value;
                            if (string.IsNullOrEmpty(value))
                            {
                                // The folder for the files of this parameter is the component name
                                // followed directly by the key, for example "Mesh1" plus
                                // "input_file" gives "Mesh1input_file" below fileLocationBaseDir.
                                string subDirName = compInfo.Name + param.Key;
                                errorType = ParseValueEx(param.Value_ex, scenarioDefinition, esaPath, fileLocationBaseDir, subDirName,
                                                         withUnzip, out value, ref compInfo);
                                if (errorType != Error.ErrorType.Success)
                                    return errorType;
                            }

                            // Four keys are routed to dedicated fields instead of Parameters.
                            // custom_environment_variables is kept only when the INI text parses.
                            if (param.Key == "custom_environment_variables")
                            {
                                Dictionary<string, string> environmentVariables;
                                if (IniFile.ParseIniString(value, out environmentVariables))
                                    compInfo.EnvironmentVariables = environmentVariables;
                            }
                            else if (param.Key == "custom_parameters")
                            {
                                // Held back until every parameter is read, so its INI entries
                                // override same-named plain parameters whatever the order of the
                                // list.
                                customParameters = value;
                            }
                            else if (param.Key == "CADVersion")
                            {
                                compInfo.CadVersion = value;
                            }
                            else if (param.Key == "checker_setting_text")
                            {
                                compInfo.CheckerSetting = value;
                            }
                            else
                            {
                                compInfo.Parameters[param.Key] = value;
                            }
                        }

                        if (!string.IsNullOrEmpty(customParameters))
                        {
                            Dictionary<string, string> parameters;
                            if (IniFile.ParseIniString(customParameters, out parameters))
                            {
                                foreach (var param in parameters)
                                    compInfo.Parameters[param.Key] = param.Value;
                            }
                        }

                        #endregion
                    }

                    errorType = ParseInternalComponents(info.Internal_component_instances, scenarioDefinition, esaPath, fileLocationBaseDir, withUnzip, ref compInfo);
                    if (errorType != Error.ErrorType.Success)
                        return errorType;

                    errorType = ParseSubComponents(info.Sub_component_instances, scenarioDefinition, esaPath, fileLocationBaseDir, withUnzip, ref compInfo);
                    if (errorType != Error.ErrorType.Success)
                        return errorType;

                    scenarioComponentInfos.Add(compInfo);
                }
                #endregion

                // With exactly one output component that has exactly one output name, the name
                // list is emptied, and SetToScript then passes an empty list to AddCopyResult.
                if (scenarioComponentInfos.Count(compInfo => compInfo.IsScenarioOutput) == 1)
                {
                    // シナリオ出力が一つの場合はキーを省略
                    ScenarioComponentInfo scenarioOutputComp = scenarioComponentInfos.First(info => info.IsScenarioOutput);
                    if (scenarioOutputComp.ScenarioOutputNames.Count == 1)
                        scenarioOutputComp.ScenarioOutputNames.Clear();
                }
            }

            // Also reached when component_instances is null, so a scenario without components is
            // Empty rather than Success.
            if (!scenarioComponentInfos.Any())
                return Error.ErrorType.Empty;

            return Error.ErrorType.Success;
        }

        /// <summary>
        /// 内部コンポーネントパラメータを解析する
        /// </summary>
        /// <param name="internalComponents"></param>
        /// <param name="scenarioDefinition"></param>
        /// <param name="esaPath"></param>
        /// <param name="fileLocationBaseDir"></param>
        /// <param name="withUnzip"></param>
        /// <param name="compInfo"></param>
        /// <returns></returns>
        private Error.ErrorType ParseInternalComponents(ICollection<Internal_component_instances> internalComponents, Scenario_definition scenarioDefinition, string esaPath,
                                                        string fileLocationBaseDir, bool withUnzip, ref ScenarioComponentInfo compInfo)
        {
            // Internal component parameters are not stored as plain parameters. They are filed
            // under the INI section that the component definition gives for each internal
            // component.
            if (internalComponents == null)
                return Error.ErrorType.Success;

            // Declared outside the loop and passed by ref, so GetSectionName receives the previous
            // iteration's section name on each call after the first.
            string sectionName = null;
            foreach (var internalComp in internalComponents)
            {
                string customParameters = "";
                string name = internalComp.Component;
                if (!ComponentParser.GetSectionName(name, ref sectionName))
                    return Error.ErrorType.DefinitionDoesNotExists;

                foreach (var param in internalComp.Parameters)
                {
                    string value = param.Value;
                    if (string.IsNullOrEmpty(value))
                    {
                        // The folder name adds the internal instance name between component name
                        // and key, so the same key on different internal instances gets different
                        // folders.
                        string subDirName = compInfo.Name + internalComp.Name + param.Key;
                        Error.ErrorType errorType = ParseValueEx(param.Value_ex, scenarioDefinition, esaPath, fileLocationBaseDir, subDirName,
                                                                 withUnzip, out value, ref compInfo);
                        if (errorType != Error.ErrorType.Success)
                            return errorType;
                    }

                    if (param.Key == "custom_parameters")
                        customParameters = value;
                    else
                        compInfo.SetInternalComponentParameter(sectionName, param.Key, value);
                }

                // Set after all other parameters of the internal component and only when
                // non-empty, so an empty custom_parameters value is never stored.
                if (!string.IsNullOrEmpty(customParameters))
                    compInfo.SetInternalComponentParameter(sectionName, "custom_parameters", customParameters);
            }

            return Error.ErrorType.Success;
        }

        /// <summary>
        /// サブプロセスパラメータを構築する
        /// </summary>
        /// <param name="subComponents"></param>
        /// <param name="scenarioDefinition"></param>
        /// <param name="esaPath"></param>
        /// <param name="fileLocationBaseDir"></param>
        /// <param name="withUnzip"></param>
        /// <param name="compInfo"></param>
        /// <returns></returns>
        private static Error.ErrorType ParseSubComponents(ICollection<Sub_component_instances> subComponents, Scenario_definition scenarioDefinition, string esaPath,
                                                          string fileLocationBaseDir, bool withUnzip, ref ScenarioComponentInfo compInfo)
        {
            if (subComponents == null)
                return Error.ErrorType.Success;

            foreach (var subComp in subComponents)
            {
                // Each sub-process becomes its own ScenarioComponentInfo. Only its Parameters are
                // filled here, and SetToScript reads only those and its Component.
                var subInfo = new ScenarioComponentInfo(subComp.Name, subComp.Sub_process);

                foreach (var param in subComp.Parameters)
                {
                    string value = param.Value;
                    if (string.IsNullOrEmpty(value))
                    {
                        string subDirName = compInfo.Name + subInfo.Name + param.Key;
                        // Files referenced by a sub-process parameter are recorded on the parent
                        // component, under a folder named parent name plus sub-process name plus
                        // key.
                        Error.ErrorType errorType = ParseValueEx(param.Value_ex, scenarioDefinition, esaPath, fileLocationBaseDir, subDirName,
                                                                 withUnzip, out value, ref compInfo);
                        if (errorType != Error.ErrorType.Success)
                            return errorType;
                    }

                    subInfo.Parameters[param.Key] = value;
                }

                compInfo.SubInfos.Add(subInfo);
            }

            return Error.ErrorType.Success;
        }

        /// <summary>
        /// シナリオのパラメータを解析する
        /// </summary>
        /// <param name="valueEx"></param>
        /// <param name="scenarioDefinition"></param>
        /// <param name="esaPath"></param>
        /// <param name="fileLocationBaseDir"></param>
        /// <param name="subDirName"></param>
        /// <param name="withUnzip"></param>
        /// <param name="value"></param>
        /// <param name="compInfo"></param>
        /// <returns></returns>
        private static Error.ErrorType ParseValueEx(Value_ex valueEx, Scenario_definition scenarioDefinition, string esaPath,
                                                    string fileLocationBaseDir, string subDirName, bool withUnzip,
                                                    out string value, ref ScenarioComponentInfo compInfo)
        {
            // subDirName is built from names in the package, so the combined path is checked to
            // stay under the base folder before anything is resolved or extracted.
            string fileLocationDir = Path.Combine(fileLocationBaseDir, subDirName);
            if (!IsInsideDirectory(fileLocationBaseDir, fileLocationDir))
            {
                value = null;
                return Error.ErrorType.InvalidArgument;
            }

            List<string> internalFiles;
            Error.ErrorType errorType = GetValueEx(scenarioDefinition, valueEx, fileLocationDir, out value, out internalFiles);
            if (errorType != Error.ErrorType.Success)
                return errorType;

            // Files are recorded even when withUnzip is false, so callers still learn which
            // entries belong in which folder.
            if (internalFiles.Any())
            {
                compInfo.InternalFiles.Add(subDirName, internalFiles);
                // Extraction uses the resolved entry names as is, and Unzip keeps only each
                // entry's file name inside fileLocationDir.
                if (withUnzip && !Unzip(esaPath, internalFiles.ToArray(), fileLocationDir))
                    return Error.ErrorType.FailedToUnzip;
            }

            return Error.ErrorType.Success;
        }

        /// <summary>
        /// パスが基準フォルダ内にあるかを判定する
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // Both paths are made absolute and given a trailing separator before a
            // case-insensitive prefix test. This way "C:\out2\" is not taken as inside "C:\out\",
            // while the base folder itself counts as inside.
            try
            {
                string separator = Path.DirectorySeparatorChar.ToString();
                string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!fullBase.EndsWith(separator))
                    fullBase += separator;

                // Example: base "C:\out" and path "C:\out\..\x" give "C:\out\" and "C:\x\", so the
                // result is false. The path "C:\out\A1" gives "C:\out\A1\", so the result is true.
                string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
                if (!fullPath.EndsWith(separator))
                    fullPath += separator;

                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath rejects are treated as outside.
                return false;
            }
        }

        /// <summary>
        /// スキーマで定義された値を取得する
        /// </summary>
        /// <param name="scenarioDefinition"></param>
        /// <param name="valueEx"></param>
        /// <param name="fileLocationDir"></param>
        /// <param name="value"></param>
        /// <param name="internalFiles"></param>
        /// <returns></returns>
        private static Error.ErrorType GetValueEx(Scenario_definition scenarioDefinition, Value_ex valueEx, string fileLocationDir,
                                                  out string value, out List<string> internalFiles)
        {
            // With no value_ex or no values, the result is Success with a null value and no files.
            value = null;
            internalFiles = new List<string>();

            if (valueEx == null || valueEx.Values == null)
                return Error.ErrorType.Success;

            // とりあえず、最初に見つけた値を使用
            bool first = true;
            foreach (var item in valueEx.Values)
            {
                if (string.IsNullOrEmpty(item.Uid_ref))
                    continue;

                if (item.Uid_type == "internal_files" && string.IsNullOrEmpty(fileLocationDir))
                    return Error.ErrorType.InvalidArgument;

                string resolvedValue;
                // A reference that cannot be resolved fails the whole parameter, even if it is not
                // the first item.
                if (!ResolveUidRef(scenarioDefinition, item.Uid_type, item.Uid_ref, null, out resolvedValue))
                    return Error.ErrorType.SyntaxError;

                // Every internal_files item is collected for extraction, but only the first
                // counted item supplies the value.
                if (item.Uid_type == "internal_files")
                    internalFiles.Add(resolvedValue);

                if (!first)
                    continue;

                // The first counted item uses up the choice even when it resolves to an empty
                // string, and value then stays null. An internal file becomes its extraction path,
                // for example fileLocationDir plus "a.csv" for "sub/a.csv".
                if (!string.IsNullOrEmpty(resolvedValue))
                {
                    if (item.Uid_type == "internal_files")
                        value = Path.Combine(fileLocationDir, Path.GetFileName(resolvedValue));
                    else
                        value = resolvedValue;
                }

                first = false;
            }

            // A folder-typed value always ends up as the extraction folder itself, replacing
            // whatever an item supplied.
            if (valueEx.Type == "folder")
                value = fileLocationDir;

            return Error.ErrorType.Success;
        }

        /// <summary>
        /// uidの参照をcultureで指定された言語に合わせて解決する
        /// </summary>
        /// <param name="scenarioDefinition"></param>
        /// <param name="uidType"></param>
        /// <param name="uidRef"></param>
        /// <returns></returns>
        private static bool ResolveUidRef(Scenario_definition scenarioDefinition, string uidType, string uidRef, string culture, out string value)
        {
            value = null;
            try
            {
                // culture is null for parameter values and the caller's culture for the display
                // name. Any exception from creating or running the resolver leaves value null.
                value = UidRefResolver.Create(scenarioDefinition, uidType, uidRef, culture).Resolve();
            }
            catch
            {
                // 例外を握りつぶす
            }

            // Success means only a non-null value. An empty string counts as resolved.
            return (value != null);
        }

        /// <summary>
        /// Rubyを作成する
        /// </summary>
        /// <param name="compInfo"></param>
        /// <param name="allCompInfos"></param>
        /// <param name="alreadyAddedNames"></param>
        /// <param name="script"></param>
        /// <param name="addFunc"></param>
        private static void AddRuby(ScenarioComponentInfo compInfo, List<ScenarioComponentInfo> allCompInfos, ref HashSet<string> alreadyAddedNames,
                                    ref CanvasScriptBuilder script, Func<ScenarioComponentInfo, CanvasScriptBuilder, CanvasScriptBuilder> addFunc)
        {
            // Depth-first post-order over PrevNames: every predecessor is emitted before this
            // component, and the visited set stops repeats. For A to B to C, starting at C emits
            // A, B, then C.
            if (alreadyAddedNames.Contains(compInfo.Name))
                return;

            foreach (var prevName in compInfo.PrevNames)
            {
                // First throws when a PrevNames entry names no known component, and ConvertToRuby
                // turns that into false.
                var prevInfo = allCompInfos.First(info => info.Name == prevName);
                if (alreadyAddedNames.Contains(prevName))
                    continue;

                AddRuby(prevInfo, allCompInfos, ref alreadyAddedNames, ref script, addFunc);
            }

            // addFunc may return a different builder, so the ref script is replaced by its result
            // before the component is marked as done.
            script = addFunc(compInfo, script);
            alreadyAddedNames.Add(compInfo.Name);
        }

        /// <summary>
        /// Rubyにコンポーネントを追加する
        /// </summary>
        /// <param name="compInfo"></param>
        /// <param name="script"></param>
        /// <returns></returns>
        private static CanvasScriptBuilder AddComponent(ScenarioComponentInfo compInfo, CanvasScriptBuilder script)
        {
            // Used in the first pass, so every component is declared before any input refers to it
            // in the second pass.
            script.SetComponent(compInfo.Name, compInfo.Component, compInfo.CadVersion);

            return script;
        }

        /// <summary>
        /// Rubyにコンポーネントのパラメータ設定
        /// </summary>
        /// <param name="compInfo"></param>
        /// <param name="script"></param>
        /// <returns></returns>
        private static CanvasScriptBuilder SetToScript(ScenarioComponentInfo compInfo, CanvasScriptBuilder script)
        {
            foreach (var input in compInfo.InputInfos)
            {
                string inputFileName = input.ValueKey;
                // A component whose only input is the first scenario input gets the key
                // "inputfile" rather than "inputfile1".
                if (compInfo.InputInfos.Count == 1 && input.SourceName == "config" && inputFileName == "inputfile1")
                    inputFileName = "inputfile";

                script.SetInput(compInfo.Name, input.Key, input.SourceName, inputFileName);
            }

            // CollectParameter supplies the parameters written for the component. Environment
            // variables, sub-processes, execution and output handling follow in that fixed order.
            foreach (var param in compInfo.CollectParameter())
                script.AddParameter(compInfo.Name, param.Key, param.Value);

            foreach (var env in compInfo.EnvironmentVariables)
                script.AddEnvironmentVariable(compInfo.Name, env.Key, env.Value);

            foreach (var subInfo in compInfo.SubInfos)
                script.AddSubProcess(compInfo.Name, subInfo.Component, subInfo.Parameters);

            script.AddExecute(compInfo.Name);
            // OutputKey may be null for a component with no outgoing connection and is passed
            // through unchanged.
            script.AddOutputFilePathFile(compInfo.Name, compInfo.OutputKey);

            if (compInfo.IsScenarioOutput)
                script.AddCopyResult(compInfo.Name, compInfo.ScenarioOutputNames);

            return script;
        }
        #endregion
    }
}
