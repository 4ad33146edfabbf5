/*
 * Drives ScenarioParser.Parser against the component definitions in definition/component.json, in
 * both directions. .esa zips holding scenario.json and internal files become component infos and
 * Ruby scripts. Generated scripts become component infos and scenario JSON again. A script counts
 * as generated only when the .adc beside it records a time matching the script's last write time;
 * otherwise it becomes one custom component. Refused archives, error codes for bad scripts,
 * localized display names and extraction of named entries are covered too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using ScenarioParser;
using Xunit;

namespace Tests
{
    public class ScenarioParserTests
    {
        private static readonly string ComponentFile = Path.Combine(AppContext.BaseDirectory, "definition", "component.json");

        /// <summary>
        /// A converter feeding a mesher. The converter has a CAD version, custom parameters with an
        /// [EXTRA] section, custom environment variables, an internal healer with its own custom
        /// parameters and a repair sub-process. The mesher has a template parameter pointing at
        /// internal file f1, stored as files/template.txt.
        /// </summary>
        private const string FullScenario = """
        {
          "format_version": 2,
          "scenarios": [{
            "display_name": { "uid_type": "i18n", "uid_ref": "title" },
            "scenario_inputs": [{ "name": "ScenarioInput-1", "media_type": "model/step" }],
            "scenario_outputs": [{ "name": "ScenarioOutput-1", "media_type": "model/mesh" }],
            "connections": [
              { "source": { "type": "scenario_input", "name": "ScenarioInput-1" }, "target": { "type": "component_instance", "name": "Convert1", "io": "cadfile" } },
              { "source": { "type": "component_instance", "name": "Convert1", "io": "outputfile" }, "target": { "type": "component_instance", "name": "Mesh1", "io": "stlfile" } },
              { "source": { "type": "component_instance", "name": "Mesh1", "io": "meshfile" }, "target": { "type": "scenario_output", "name": "ScenarioOutput-1" } }
            ],
            "component_instances": [
              { "name": "Convert1", "component": "converter",
                "parameters": [
                  { "key": "tolerance", "value": "0.01" },
                  { "key": "CADVersion", "value": "2024" },
                  { "key": "custom_parameters", "value": "unit=mm\n[EXTRA]\nlevel=2" },
                  { "key": "custom_environment_variables", "value": "LICENSE_HOST=local'host" } ],
                "internal_component_instances": [{ "name": "Heal", "component": "healer",
                  "parameters": [{ "key": "gap", "value": "0.5" }, { "key": "custom_parameters", "value": "mode=fast" }] }],
                "sub_component_instances": [{ "name": "repair-1", "sub_process": "repair",
                  "parameters": [{ "key": "level", "value": "3" }] }] },
              { "name": "Mesh1", "component": "mesher",
                "parameters": [
                  { "key": "size", "value": "2" },
                  { "key": "template", "value_ex": { "type": "file", "values": [{ "uid_type": "internal_files", "uid_ref": "f1" }] } } ] }
            ]
          }],
          "internal_files": [{ "uid": "f1", "location": "files", "name": "template.txt" }],
          "i18n": { "ja": { "title": "メッシュ作成" }, "en": { "title": "Meshing" } }
        }
        """;

        // Two connected components, the successor listed first; only English texts.
        private const string TwoComponentScenario = """
        {
          "scenarios": [{
            "display_name": { "uid_type": "i18n", "uid_ref": "title" },
            "scenario_inputs": [{ "name": "ScenarioInput-1", "media_type": "model/step" }],
            "connections": [
              { "source": { "type": "scenario_input", "name": "ScenarioInput-1" }, "target": { "type": "component_instance", "name": "Convert1", "io": "cadfile" } },
              { "source": { "type": "component_instance", "name": "Convert1", "io": "outputfile" }, "target": { "type": "component_instance", "name": "Mesh1", "io": "stlfile" } },
              { "source": { "type": "component_instance", "name": "Mesh1", "io": "meshfile" }, "target": { "type": "scenario_output", "name": "ScenarioOutput-1" } }
            ],
            "component_instances": [
              { "name": "Mesh1", "component": "mesher", "parameters": [{ "key": "size", "value": "2" }] },
              { "name": "Convert1", "component": "converter", "parameters": [{ "key": "tolerance", "value": "0.01" }, { "key": "unit", "value": "mm" }],
                "sub_component_instances": [{ "name": "repair-1", "sub_process": "repair",
                  "parameters": [{ "key": "level", "value": "3" }, { "key": "mode", "value": "it's quick" }] }] }
            ]
          }],
          "i18n": { "ja": {}, "en": { "title": "Meshing" } }
        }
        """;

        /// <summary>
        /// The script expected from TwoComponentScenario. Components are numbered in execution
        /// order, so the converter is component0 although Mesh1 is listed first. The quote in "it's
        /// quick" is escaped as \'.
        /// </summary>
        private const string TwoComponentScript =
            "require 'canvas'\n" +
            "CANVAS::Session.open do |session|\n" +
            "config = session.parse_config(ARGV[0])\n" +
            "session.shared_workdir = config['shared_workdir']\n" +
            "component0 = session.create_component('converter')\n" +
            "component1 = session.create_component('mesher')\n" +
            "component0['cadfile'] = config['inputfile']\n" +
            "component0['tolerance'] = '0.01'\n" +
            "component0['unit'] = 'mm'\n" +
            "component0['Process'].add 'repair', {\n" +
            "'level' => '3',\n" +
            "'mode' => 'it\\'s quick'\n" +
            "}\n" +
            "component0.execute\n" +
            "component1['stlfile'] = component0['outputfile']\n" +
            "component1['size'] = '2'\n" +
            "component1.execute\n" +
            "component1.copy_result_to(config['outputdir'])\n" +
            "end";

        /// <summary>
        /// The write time every script gets. The default .adc time in WriteScript records the same
        /// moment, so such scripts count as generated.
        /// </summary>
        private static readonly DateTime ScriptTime = new DateTime(2026, 1, 2, 3, 4, 5);

        private static string NewFolder() => Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// scenario.json is added after the other entries; a null scenarioJson leaves it out,
        /// giving an archive without a scenario.
        /// </summary>
        private static string MakeEsa(string scenarioJson, params (string Name, string Text)[] files)
        {
            var path = Path.Combine(NewFolder(), "scenario.esa");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                if (scenarioJson != null)
                    files = files.Append(("scenario.json", scenarioJson)).ToArray();
                foreach (var file in files)
                {
                    using var writer = new StreamWriter(zip.CreateEntry(file.Name).Open());
                    writer.Write(file.Text);
                }
            }
            return path;
        }

        /// <summary>
        /// Writes a script with the given time and, unless adcTime is null, the .adc beside it that
        /// marks it as generated at adcTime.
        /// </summary>
        private static string WriteScript(string text, string adcTime = "2026/01/02-03:04:05")
        {
            var path = Path.Combine(NewFolder(), "meshing.rb");
            File.WriteAllText(path, text);
            // The write time is set after writing, because the write itself stamps the current
            // time and the .adc would no longer match.
            File.SetLastWriteTime(path, ScriptTime);
            if (adcTime != null)
                File.WriteAllText(Path.ChangeExtension(path, ".adc"), "[Scenario]\nRBLastWriteTime=" + adcTime + "\n");
            return path;
        }

        private static Parser NewParser() => new Parser(new ComponentsParser.Parser(ComponentFile));

        [Fact]
        public void EsaGivesComponentInfosAndUnzipsInternalFiles()
        {
            var esa = MakeEsa(FullScenario, ("files/template.txt", "template text"));
            var baseDir = NewFolder();

            // Extracts the internal files under baseDir (unzip true).
            Assert.True(NewParser().GetScenarioComponentInfo(esa, baseDir, true, out var infos));

            // Infos follow the order of the component instances in the scenario.
            Assert.Equal(new[] { "Convert1", "Mesh1" }, infos.Select(i => i.Name));
            var convert = infos[0];
            Assert.Equal("2024", convert.CadVersion);
            // A scenario_input source becomes SourceName config with the input's number appended:
            // ScenarioInput-1 gives inputfile1.
            Assert.Equal(("cadfile", "config", "inputfile1"), (convert.InputInfos[0].Key, convert.InputInfos[0].SourceName, convert.InputInfos[0].ValueKey));
            Assert.Equal("outputfile", convert.OutputKey);
            Assert.Equal(new[] { "Mesh1" }, convert.NextNames);
            // custom_parameters text is split into pairs. Lines before a section keep their key
            // (unit), lines after [EXTRA] become $EXTRA_level, and the internal healer's
            // parameters get $HEALER_ from its upper-cased component name. CADVersion, the
            // environment text and the repair sub-process don't appear here.
            Assert.Equal(new Dictionary<string, string>
            {
                ["tolerance"] = "0.01", ["unit"] = "mm", ["$EXTRA_level"] = "2", ["$HEALER_gap"] = "0.5", ["$HEALER_mode"] = "fast",
            }, convert.Parameters);

            var mesh = infos[1];
            Assert.Equal(new[] { "Convert1" }, mesh.PrevNames);
            Assert.Equal(("stlfile", "Convert1", "outputfile"), (mesh.InputInfos[0].Key, mesh.InputInfos[0].SourceName, mesh.InputInfos[0].ValueKey));
            var template = Path.Combine(baseDir, "Mesh1template", "template.txt");
            Assert.Equal(template, mesh.Parameters["template"]);
            Assert.Equal(new[] { Path.Combine("files", "template.txt") }, mesh.InternalFiles["Mesh1template"]);
            Assert.Equal("template text", File.ReadAllText(template));
            // A second run into the same folder still succeeds with the files already there.
            Assert.True(NewParser().GetScenarioComponentInfo(esa, baseDir, true, out _));

            // One component's own script: its inputs by config number, parameters, environment,
            // sub-process and the output path file.
            Assert.Equal(
                "require 'canvas'\n" +
                "CANVAS::Session.open do |session|\n" +
                "config = session.parse_config(ARGV[0])\n" +
                "session.shared_workdir = config['shared_workdir']\n" +
                "component = session.create_component('converter', :cad_version => '2024')\n" +
                "component['cadfile'] = config['inputfile1']\n" +
                "component['tolerance'] = '0.01'\n" +
                "component['unit'] = 'mm'\n" +
                "component['$EXTRA_level'] = '2'\n" +
                "component['$HEALER_gap'] = '0.5'\n" +
                "component['$HEALER_mode'] = 'fast'\n" +
                "component.set_environment_variable('LICENSE_HOST', 'local\\'host')\n" +
                "component['Process'].add 'repair', {\n" +
                "'level' => '3'\n" +
                "}\n" +
                "component.execute\n" +
                "if component.result == :Success\n" +
                "  task_name = File.basename(__FILE__, '.rb')\n" +
                "  output_file_path_file_path = File.join(config['shared_workdir'], \"#{task_name}_output_file_path.txt\")\n" +
                "  File.open(output_file_path_file_path, 'w:utf-8'){|f|\n" +
                "    if component.output_file_result.is_valid?\n" +
                "      f << component.output_file_result.main_output_file.file_resource.to_str\n" +
                "    else\n" +
                "      f << component['outputfile'].to_str\n" +
                "    end\n" +
                "  }\n" +
                "end\n" +
                "end", convert.RubyScriptString);

            // Without unzipping the files are listed but not extracted.
            var otherDir = NewFolder();
            Assert.True(NewParser().GetScenarioComponentInfo(esa, otherDir, false, out infos));
            // The file is still listed but not written.
            Assert.Single(infos[1].InternalFiles);
            Assert.False(File.Exists(Path.Combine(otherDir, "Mesh1template", "template.txt")));
        }

        [Fact]
        public void EsaThatCannotBeReadGivesFalse()
        {
            var baseDir = NewFolder();
            // An archive without scenario.json and a nonexistent archive both give false.
            Assert.False(NewParser().GetScenarioComponentInfo(MakeEsa(null, ("other.json", "{}")), baseDir, true, out _));
            Assert.False(NewParser().GetScenarioComponentInfo(Path.Combine(baseDir, "missing.esa"), baseDir, true, out _));

            // A component name that would put its files outside the base folder.
            var escaping = FullScenario.Replace("\"Mesh1\"", "\"../Mesh1\"");
            var esa = MakeEsa(escaping, ("files/template.txt", "template text"));
            var inner = Path.Combine(baseDir, "inner");
            // "../Mesh1" plus "template" resolves to baseDir/Mesh1template, outside inner. The
            // call fails before writing anything there.
            Assert.False(NewParser().GetScenarioComponentInfo(esa, inner, true, out _));
            Assert.False(File.Exists(Path.Combine(baseDir, "Mesh1template", "template.txt")));

            // An internal component with no definition, and a sub-process file that is not listed.
            Assert.False(NewParser().GetScenarioComponentInfo(MakeEsa(FullScenario.Replace("\"healer\"", "\"painter\"")), baseDir, false, out _));
            // The repair parameter becomes a reference to f9, which internal_files does not list.
            var unlisted = FullScenario.Replace("{ \"key\": \"level\", \"value\": \"3\" }", "{ \"key\": \"level\", \"value_ex\": { \"values\": [{ \"uid_type\": \"internal_files\", \"uid_ref\": \"f9\" }] } }");
            Assert.False(NewParser().GetScenarioComponentInfo(MakeEsa(unlisted), baseDir, false, out _));

            // Without loaded component definitions an archive with components is refused.
            var unloaded = new Parser(new ComponentsParser.Parser(Path.Combine(baseDir, "none.json")));
            Assert.False(unloaded.GetScenarioComponentInfo(MakeEsa(TwoComponentScenario), baseDir, true, out _));
        }

        [Fact]
        public void EsaConvertsToRubyAndTheScriptBackToScenarioJson()
        {
            var parser = NewParser();
            // A whole .esa becomes one script, as opposed to the per-component scripts in
            // RubyScriptString.
            Assert.True(parser.ConvertToRuby(MakeEsa(TwoComponentScenario), NewFolder(), out var ruby));
            Assert.Equal(TwoComponentScript, ruby);

            // With a matching .adc, the script is parsed rather than kept whole, and converting it
            // again reproduces the same text.
            var script = WriteScript(ruby);
            Assert.True(parser.ConvertToRuby(script, NewFolder(), out var text));
            Assert.Equal(TwoComponentScript, text);

            // For scripts, a null base folder is accepted without unzipping, and names come from
            // the script's variables.
            Assert.True(parser.GetScenarioComponentInfo(script, null, false, out var infos));
            Assert.Equal(new[] { "component0", "component1" }, infos.Select(i => i.Name));
            // Only component0's own assignments count; the repair hash stays out of Parameters.
            Assert.Equal(new Dictionary<string, string> { ["tolerance"] = "0.01", ["unit"] = "mm" }, infos[0].Parameters);
            Assert.Equal(new[] { "component0" }, infos[1].PrevNames);

            // 0 means the conversion succeeded. The display name comes from the script's file name
            // without extension.
            Assert.Equal(0, parser.ConvertToEsa(script, out var json));
            var scenario = JsonConvert.DeserializeObject<Scenario_definition>(json).Scenarios.Single();
            Assert.Equal("meshing", JsonConvert.DeserializeObject<Scenario_definition>(json).I18n.En["scenario_display_name"]);
            Assert.Equal(("ScenarioInput-1", "model/step"), (scenario.Scenario_inputs.Single().Name, scenario.Scenario_inputs.Single().Media_type));
            Assert.Equal(("ScenarioOutput-1", "model/mesh"), (scenario.Scenario_outputs.Single().Name, scenario.Scenario_outputs.Single().Media_type));
            // Each connection is shown as source type, source name.io, then target name.io; io is
            // omitted when null.
            Assert.Equal(new[] { "scenario_input ScenarioInput-1 > component0.cadfile", "component_instance component0.outputfile > component1.stlfile", "component_instance component1.meshfile > ScenarioOutput-1" },
                scenario.Connections.Select(c => $"{c.Source.Type} {c.Source.Name}{(c.Source.Io == null ? "" : "." + c.Source.Io)} > {c.Target.Name}{(c.Target.Io == null ? "" : "." + c.Target.Io)}"));
            var parameters = scenario.Component_instances.SelectMany(c => c.Parameters).ToDictionary(p => p.Key);
            // The script carries no mandatory flags, yet tolerance and size come back mandatory
            // and unit does not, so the parser fills them in.
            Assert.True(parameters["tolerance"].Is_mandatory);
            Assert.False(parameters["unit"].Is_mandatory);
            Assert.True(parameters["size"].Is_mandatory);
            var repair = scenario.Component_instances.Single(c => c.Name == "component0").Sub_component_instances.Single();
            Assert.Equal(("repair-1", "repair"), (repair.Name, repair.Sub_process));
            Assert.Equal(new[] { ("level", "3", true), ("mode", "it's quick", false) }, repair.Parameters.Select(p => (p.Key, p.Value, p.Is_mandatory)));
            // Nodes list scenario inputs and outputs before the component instances.
            Assert.Equal(new[] { "ScenarioInput-1", "ScenarioOutput-1", "component0", "component1" }, scenario.Nodes.Select(n => n.Ref_id));

            // The process hash written on the add line reads the same.
            var oneLine = WriteScript(TwoComponentScript.Replace("{\n'level' => '3',\n'mode' => 'it\\'s quick'\n}", "{'level' => '3','mode' => 'it\\'s quick'}"));
            Assert.Equal(0, parser.ConvertToEsa(oneLine, out var oneLineJson));
            // The one-line and multi-line forms of the hash give identical JSON.
            Assert.Equal(json, oneLineJson);
        }

        [Fact]
        public void ScriptWithCheckerLinesBuildsScenarioJson()
        {
            var script = WriteScript(
                "require 'canvas'\n" +
                "CANVAS::Session.open do |session|\n" +
                "  config = session.parse_config(ARGV[0])\n" +
                "  # a comment\n" +
                "  check = session.create_component('enfchecker')\n" +
                "  conv = session.create_component(\"converter\")\n" +
                "  conv['cadfile'] = config['inputfile2']\n" +
                "  conv.execute\n" +
                "  check['meshfile'] = conv['anything']\n" +
                "  check['strict'] = 'yes'\n" +
                "  check['max_angle'] = '30'\n" +
                "  check.execute\n" +
                "end\n");
            var parser = NewParser();

            // infos[0] is check, created first in the script; its input comes from conv.
            Assert.True(parser.GetScenarioComponentInfo(script, null, false, out var infos));
            // The definition's output key replaces the one the script reads.
            Assert.Equal("conv", infos[0].InputInfos.Single().SourceName);
            Assert.Equal("outputfile", infos[0].InputInfos.Single().ValueKey);
            // max_angle is absent here; ConvertToEsa moves it into checker_setting_text instead.
            Assert.Equal(new Dictionary<string, string> { ["strict"] = "yes" }, infos[0].Parameters);

            Assert.Equal(0, parser.ConvertToEsa(script, out var json));
            var scenario = JsonConvert.DeserializeObject<Scenario_definition>(json).Scenarios.Single();
            var checker = scenario.Component_instances.Single(c => c.Name == "check");
            // checker_setting_text follows the plain parameters and holds "key=value" lines, here
            // "max_angle=30\n".
            Assert.Equal(new[] { "strict", "checker_setting_text" }, checker.Parameters.Select(p => p.Key));
            Assert.Equal("max_angle=30\n", checker.Parameters.Last().Value);
            Assert.Equal("text/plain", scenario.Scenario_outputs.Single().Media_type);
        }

        [Fact]
        public void HandEditedOrUnknownScriptsAreNotParsed()
        {
            var parser = NewParser();
            // No .adc, and an .adc recording a different time: both count as hand edited.
            foreach (var script in new[] { WriteScript(TwoComponentScript, null), WriteScript(TwoComponentScript, "2025/12/31-23:59:59") })
            {
                Assert.True(parser.GetScenarioComponentInfo(script, null, false, out var infos));
                // The script is kept whole as one CustomComponent. ConvertToEsa returns 1 and no
                // JSON for it.
                Assert.Equal("CustomComponent", infos.Single().Name);
                Assert.Equal(TwoComponentScript, infos.Single().RubyScriptString);
                Assert.Equal(1, parser.ConvertToEsa(script, out var json));
                Assert.Null(json);
            }

            var syntaxError = WriteScript(TwoComponentScript.Replace("component0.execute", "puts 'hello'"));
            // Replacing execute with puts is refused: component infos fail and ConvertToEsa
            // returns 201.
            Assert.False(parser.GetScenarioComponentInfo(syntaxError, null, false, out _));
            Assert.Equal(201, parser.ConvertToEsa(syntaxError, out _));

            // A compound assignment to a parameter gives 400.
            var unsupported = WriteScript(TwoComponentScript.Replace("component0.execute", "component0['count'] += 1"));
            Assert.Equal(400, parser.ConvertToEsa(unsupported, out _));

            // A component the definitions don't know gives 102.
            var unknownComponent = WriteScript(TwoComponentScript.Replace("'mesher'", "'painter'"));
            Assert.Equal(102, parser.ConvertToEsa(unknownComponent, out _));
        }

        [Fact]
        public void DisplayInfoAndUnzip()
        {
            var esa = MakeEsa(FullScenario, ("files/template.txt", "template text"));
            // The culture's language picks the text table: ja-JP gives the Japanese title and
            // en-US the English one. Media types list the scenario inputs.
            Assert.True(Parser.GetDisplayInfo(esa, "ja-JP", out var name, out var mediaTypes));
            Assert.Equal("メッシュ作成", name);
            Assert.Equal(new[] { "model/step" }, mediaTypes);
            Assert.True(Parser.GetDisplayInfo(esa, "en-US", out name, out _));
            Assert.Equal("Meshing", name);
            // A Japanese request with an empty ja table falls back to the English title.
            Assert.True(Parser.GetDisplayInfo(MakeEsa(TwoComponentScenario), "ja", out name, out _));
            Assert.Equal("Meshing", name);
            // No scenario.json gives false.
            Assert.False(Parser.GetDisplayInfo(MakeEsa(null), "en", out _, out _));

            var dir = Path.Combine(NewFolder(), "out");
            // Entry names with a leading ".\" and backslashes still match files/template.txt, and
            // the file is written directly into dir under its own name. A name not in the archive
            // gives false.
            Assert.True(Parser.Unzip(esa, new[] { ".\\files\\template.txt" }, dir));
            Assert.Equal("template text", File.ReadAllText(Path.Combine(dir, "template.txt")));
            Assert.False(Parser.Unzip(esa, new[] { "files/missing.txt" }, dir));
        }
    }
}
