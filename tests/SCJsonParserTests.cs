/*
 * Checks the SCJsonParser readers and writers. They cover round trips of job, scenario-run,
 * service-start and handle files, and the job input file assembled from settings or from a base
 * file. They also cover progress and result files, the job CSV, event messages and the worker
 * service list. The class joins the UserSettings collection, so xUnit never runs it in parallel
 * with other tests in that collection that rewrite or read the settings root.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SCJsonParser;
using SCSettings;
using Xunit;

namespace Tests
{
    [Collection("UserSettings")]
    public class SCJsonParserTests
    {
        [Fact]
        public void JobFilesRoundTrip()
        {
            // Each parser round-trips its fields. The JSON literal null and malformed JSON both
            // give false rather than throwing.
            Assert.True(JobInfoParser.Stringify("task1", "/jobs/in.json", out var json));
            Assert.True(JobInfoParser.Parse(json, out var task, out var input));
            Assert.Equal(("task1", "/jobs/in.json"), (task, input));
            Assert.False(JobInfoParser.Parse("null", out _, out _));
            Assert.False(JobInfoParser.Parse("{bad", out _, out _));

            // Input paths survive as an array. A failed parse leaves the id null instead of
            // keeping a stale value.
            Assert.True(RunScenarioInfoParser.Stringify("t", "/s.rb", new[] { "/a", "/b" }, "/out", "/work", "set1", out json));
            Assert.True(RunScenarioInfoParser.Parse(json, out var id, out var script, out var inputs, out var outDir, out var workDir, out var setId));
            Assert.Equal(("t", "/s.rb", "/a,/b", "/out", "/work", "set1"), (id, script, string.Join(",", inputs), outDir, workDir, setId));
            Assert.False(RunScenarioInfoParser.Parse("null", out id, out _, out _, out _, out _, out _));
            Assert.Null(id);

            Assert.True(StartServiceParser.Stringify("/log", "/custom", "/def", out json));
            // The key is pinned exactly as spelled, DefinitiontDirectory, so renaming it changes
            // the file format other programs read.
            Assert.Contains("\"DefinitiontDirectory\":\"/def\"", json);
            Assert.True(StartServiceParser.Parse(json, out var log, out var custom, out var def));
            Assert.Equal(("/log", "/custom", "/def"), (log, custom, def));
            // A JSON array where an object is expected gives false.
            Assert.False(StartServiceParser.Parse("[1]", out _, out _, out _));

            // A native handle survives the trip as its numeric value.
            Assert.True(JobExecuteResultParser.Stringify(new IntPtr(4242), out json));
            Assert.True(JobExecuteResultParser.Parse(json, out var handle));
            Assert.Equal(new IntPtr(4242), handle);
            Assert.False(JobExecuteResultParser.Parse("null", out _));
        }

        [Fact]
        public void JobInputFileIsFilledFromTheSettingsOrFromABaseFile()
        {
            var root = SettingsRoot.Fresh();
            SettingsRoot.Write(root, "Common/preference.json", "{\"LicenseFile\":\"/lic/a.lic\",\"EnvironmentVariables\":\"A=1\"}");
            // Initialize(0) selects the controller, whose settings folder holds the log and the
            // component list used below.
            UserSettings.Initialize(0);
            UserSettings.SetComponentTimeout(30);

            // Without a component list the failure is logged and the job is still written.
            Assert.True(JobInputFileParser.Stringify("id1", "/s/scen.rb", new[] { "a", "b", "c" }, "/out", "/work", null, out var json));
            var job = JObject.Parse(json);
            // The install folder is the parent of the test's bin folder, as in
            // ASLSettings.GetInstallDirectory; ModuleDirectory is its modules subfolder.
            var install = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
            Assert.Equal(Path.Combine(install, "modules"), (string)job["ModuleDirectory"]);
            // The license and environment text come from preference.json. The timeout is written
            // as the string "30".
            Assert.Equal(("/lic/a.lic", "A=1", "30"), ((string)job["LicenseFile"], (string)job["EnvironmentVariables"], (string)job["SolrevioComponentTimeout"]));
            Assert.StartsWith(install, (string)job["SolrevioConfigSettingXmlPath"]);
            // The first input becomes InputFilePath; the rest, b and c, go to
            // AdditionalInputFilePathList in order.
            Assert.Equal(("a", "b,c"), ((string)job["InputFilePath"], string.Join(",", job["AdditionalInputFilePathList"])));
            // OutputResultPath is always the working folder plus run_scenario_result.json: /work
            // gives /work/run_scenario_result.json.
            Assert.Equal(("/s/scen.rb", "/out", "/work", "/work/run_scenario_result.json"),
                ((string)job["ScriptPath"], (string)job["OutputDirectoryPath"], (string)job["WorkingDirectory"], (string)job["OutputResultPath"]));
            // With no component list, the field is JSON null, and an ArgumentNullException line
            // lands in Controller/log/Controller.log.
            Assert.Equal(JTokenType.Null, job["SolrevioComponentList"].Type);
            Assert.Contains("ERROR ArgumentNullException", File.ReadAllText(Path.Combine(root, "Controller", "log", "Controller.log")));

            // The list goes into the controller settings folder's config folder, where
            // ASLSettings.SolrevioComponentList reads it.
            SettingsRoot.Write(root, "Controller/config/SolrevioComponentList.json",
                "[{\"ServiceId\":\"mesher\",\"IsDefaultCadVersion\":true,\"CadConfiguration\":{\"CadVersion\":\"2024\"},\"InternalComponentList\":[{\"ServiceId\":\"healer\"}]}]");
            // An empty input array is not a failure: InputFilePath becomes empty and there are no
            // additional inputs.
            Assert.True(JobInputFileParser.Stringify("id2", "/s/scen.rb", new string[0], "/out", "/work", null, out json));
            job = JObject.Parse(json);
            Assert.Equal(("", 0), ((string)job["InputFilePath"], job["AdditionalInputFilePathList"].Count()));
            // The list text is embedded as parsed JSON, nested CadConfiguration and
            // InternalComponentList included.
            var component = job["SolrevioComponentList"].Single();
            Assert.Equal(("mesher", "2024", "healer"), ((string)component["ServiceId"], (string)component["CadConfiguration"]["CadVersion"], (string)component["InternalComponentList"][0]["ServiceId"]));

            // A base file gives the values; only inputs, paths and the result path are replaced.
            var baseFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "base.json");
            File.WriteAllText(baseFile, "{\"LicenseFile\":\"/base.lic\",\"OutputResultPath\":\"/elsewhere.json\",\"InputFilePath\":\"old\"}");
            Assert.True(JobInputFileParser.Stringify("id3", "/s.rb", new[] { "x" }, "/o", "/w", baseFile, out json));
            job = JObject.Parse(json);
            Assert.Equal(("/base.lic", "x", "/w/run_scenario_result.json"), ((string)job["LicenseFile"], (string)job["InputFilePath"], (string)job["OutputResultPath"]));
            // Fields the base file lacks stay null, such as ModuleDirectory; they are not filled
            // from settings.
            Assert.Equal(JTokenType.Null, job["ModuleDirectory"].Type);

            // A null input array fails and sets json to null.
            Assert.False(JobInputFileParser.Stringify("id4", "/s.rb", null, "/o", "/w", null, out json));
            Assert.Null(json);
        }

        [Fact]
        public void ProgressAndRunScenarioResultFiles()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // Index 1 marks b as current. The percent is the average over all services, rounded
            // down: (100+50+0+0)/4 = 37.5, giving 37.
            Assert.True(ProgressParser.Stringify("job", 1, new[] { "a", "b", "c", "d" }, new[] { 100, 50, 0, 0 }, out var json));
            Assert.True(ProgressParser.ParseString(json, out var id, out var service, out var percent));
            Assert.Equal(("job", "b", 37), (id, service, percent));
            var file = Path.Combine(dir, "progress.json");
            File.WriteAllText(file, json);
            // Reading from a file yields the service and percent, but not the id.
            Assert.True(ProgressParser.Parse(file, out service, out percent));
            Assert.Equal(("b", 37), (service, percent));

            // Name and percent arrays of different lengths are refused.
            Assert.False(ProgressParser.Stringify("job", 0, new[] { "a" }, new[] { 1, 2 }, out _));
            // Index 2 in a two-service list is written, yet ParseString returns false for it, as
            // it does for an empty List.
            Assert.True(ProgressParser.Stringify("job", 2, new[] { "a", "b" }, new[] { 100, 100 }, out json));
            Assert.False(ProgressParser.ParseString(json, out _, out _, out _));
            Assert.False(ProgressParser.ParseString("{\"List\":[]}", out _, out _, out _));
            // A null current service parses from the string as null. The file reader, however,
            // returns false for the same JSON.
            Assert.True(ProgressParser.Stringify("job", 0, new string[] { null }, new[] { 10 }, out json));
            File.WriteAllText(file, json);
            Assert.True(ProgressParser.ParseString(json, out _, out service, out _));
            Assert.Null(service);
            Assert.False(ProgressParser.Parse(file, out _, out _));
            Assert.False(ProgressParser.Parse(Path.Combine(dir, "missing.json"), out _, out _));

            var errors = new[] { new ErrorCode { Service = "mesher", rc = 3 } };
            // A failed run with one error code and one message round-trips field by field.
            Assert.True(RunScenarioResultParser.Stringify("job", false, errors, new[] { "mesh failed" }, out json));
            Assert.True(RunScenarioResultParser.ParseString(json, out id, out var succeeded, out var codes, out var messages));
            Assert.Equal(("job", false, "mesher", 3, "mesh failed"), (id, succeeded, codes.Single().Service, codes.Single().rc, messages.Single()));
            file = Path.Combine(dir, "result.json");
            // A minimal file with only id and succeeded is accepted, and the absent error codes
            // come back null.
            File.WriteAllText(file, "{\"id\":\"job\",\"succeeded\":true}");
            Assert.True(RunScenarioResultParser.Parse(file, out succeeded, out codes, out _));
            Assert.True(succeeded);
            Assert.Null(codes);
            Assert.False(RunScenarioResultParser.Parse(Path.Combine(dir, "missing.json"), out _, out _, out _));
            Assert.False(RunScenarioResultParser.ParseString("null", out _, out _, out _, out _));
        }

        [Fact]
        public void EnqueueJobsCsvGivesOneJobPerRow()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "jobs.csv");
            // Columns are scenario id, output folder, auto-creation flag, then input files. The
            // quoted path keeps its comma. The three-field row is skipped. "true" and "1" give
            // true, while "0" and "maybe" give false. Empty trailing fields are dropped, and each
            // row yields one input set.
            File.WriteAllText(file,
                "scen1,/out/one,true,\"/in/a,1.step\",/in/b.step,,\n" +
                "scen2,/out/two,0,/in/c.step\n" +
                "short,row,1\n" +
                "scen3,/out/three,1,/in/d.step,,\n" +
                "scen4,/out/four,maybe,,\n");

            Assert.True(EnqueueJobsFileParser.Parse(file, out var jobs));
            Assert.Equal(new[] { "scen1", "scen2", "scen3", "scen4" }, jobs.Select(j => j.ScenarioId));
            Assert.Equal(new[] { "/out/one", "/out/two", "/out/three", "/out/four" }, jobs.Select(j => j.OutputFolder));
            Assert.Equal(new[] { true, false, true, false }, jobs.Select(j => j.OutputSubFolderAutoCreation));
            Assert.Equal(new[] { "/in/a,1.step|/in/b.step", "/in/c.step", "/in/d.step", "" }, jobs.Select(j => string.Join("|", j.InputFiles.Single())));

            // A missing file gives false and null jobs.
            Assert.False(EnqueueJobsFileParser.Parse(file + ".missing", out jobs));
            Assert.Null(jobs);
        }

        [Fact]
        public void EventMessagesParseAndStringify()
        {
            var enqueue = new EnqueueJobsParser();
            // The payload maps camelCase keys, and inputFiles is a list of input sets.
            Assert.True(enqueue.Parse("{\"eventType\":\"enqueueJobs\",\"payload\":{\"inputFiles\":[[\"a\",\"b\"]],\"scenarioId\":\"s\",\"outputFolder\":\"/o\",\"outputSubFolderAutoCreation\":true,\"id\":\"e1\"}}"));
            Assert.Equal(("enqueueJobs", "s", "b", true), (enqueue.EventInfo.Type, enqueue.EventInfo.Payload.ScenarioId, enqueue.EventInfo.Payload.InputFiles[0][1], enqueue.EventInfo.Payload.OutputSubFolderAutoCreation));
            // A failed parse returns false but leaves EventInfo from the previous parse in place,
            // so the id is still e1.
            Assert.False(enqueue.Parse("null"));
            Assert.Equal("e1", enqueue.EventInfo.Payload.ID);
            Assert.True(enqueue.Stringify(out var json));
            Assert.Equal("/o", (string)JObject.Parse(json)["payload"]["outputFolder"]);
            // A JobIDsParser with nothing parsed has no event to write and returns false.
            Assert.False(new JobIDsParser().Stringify(out json));

            var ids = new JobIDsParser();
            Assert.True(ids.Parse("{\"eventType\":\"cancelJobs\",\"payload\":[\"j1\",\"j2\"]}"));
            Assert.Equal(new[] { "j1", "j2" }, ids.EventInfo.Payload);
            var text = new StringResourcesParser();
            Assert.True(text.Parse("{\"eventType\":\"strings\",\"payload\":\"hello\"}"));
            Assert.Equal("hello", text.EventInfo.Payload);

            // The payload text is inserted as JSON under eventType. A payload of null or malformed
            // JSON is refused.
            Assert.True(ObjectsParser.Stringify("jobList", "{\"jobs\":[{\"id\":\"j1\"}]}", out json));
            Assert.Equal("{\"eventType\":\"jobList\",\"payload\":{\"jobs\":[{\"id\":\"j1\"}]}}", json);
            Assert.False(ObjectsParser.Stringify("jobList", "null", out _));
            Assert.False(ObjectsParser.Stringify("jobList", "{bad", out _));

            // JSON integers come back as long, and strings as string.
            Assert.True(DictionaryParser.Parse("{\"a\":1,\"b\":\"x\"}", out var dictionary));
            Assert.Equal((1L, "x"), ((long)dictionary["a"], (string)dictionary["b"]));
            Assert.False(DictionaryParser.Parse("null", out _));
        }

        [Fact]
        public void ServiceListAndJsonFiles()
        {
            SettingsRoot.Fresh();
            UserSettings.Initialize(0);
            // Fresh settings have no worker nodes, so there is no service list to parse.
            Assert.False(ServiceListParser.Parse(out var services));

            // A node is registered while its stub runs. The service list then reports that node's
            // mesher service of type solver, labelled node-a, on the node's host.
            using (var stub = new WorkerNodeStub("node-a", "mesher:solver"))
                UserSettings.SetWorkerNodeList(new[] { new UserSettings.WorkerNode { HostName = "127.0.0.1", Port = stub.Port.ToString() } });
            Assert.True(ServiceListParser.Parse(out services));
            Assert.Equal(("mesher", "127.0.0.1", "node-a", "solver"), (services.Single().ServiceId, services.Single().HostName, services.Single().Label, services.Single().Type));

            var dir = Directory.CreateTempSubdirectory().FullName;
            var file = Path.Combine(dir, "new", "folder", "a.json");
            // Missing parent folders are created. A path that names an existing folder gives
            // false.
            Assert.True(CreateJsonFile.Execute("{\"a\":1}", file));
            Assert.Equal("{\"a\":1}", File.ReadAllText(file));
            Assert.False(CreateJsonFile.Execute("{}", dir));
        }
    }
}
