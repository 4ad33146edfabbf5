/*
 * Drives the static SCSettings.UserSettings through Initialize, its getters and setters, and
 * SaveToFile against a settings root that SettingsRoot.Fresh points at a new temp folder, then
 * checks the JSON left on disk. Every test calls Initialize again and the state is process-wide,
 * so the class joins the UserSettings collection and its tests never overlap. The last test covers
 * the model readers: bracketed parameter text, the JSON service list, and the XML ConfigInfo read
 * from the service list path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SCSettings;
using Solrevio.Model;
using ConfigInfo = Solrevio.Model.SolrevioConfigInfo.ConfigInfo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The collection turns off parallel runs, since each test rewrites XDG_CONFIG_HOME and the
    /// shared static settings.
    /// </summary>
    [Collection("UserSettings")]
    public class SolrevioTests
    {
        /// <summary>
        /// App types passed to UserSettings.Initialize; each type's settings file sits under the
        /// root in a folder of the same name, as Controller/user_settings.json and
        /// Worker/user_settings.json.
        /// </summary>
        private const int Controller = 0;
        private const int Worker = 1;

        private static string SettingsFile(string root) => Path.Combine(root, "Controller", "user_settings.json");

        /// <summary>
        /// Walks one controller file through the unversioned format, then version 2, version 3, and
        /// finally a broken and a missing file. SaveToFile returns true after an older version is
        /// read and upgraded, and false when there is nothing new to write.
        /// </summary>
        [Fact]
        public void InitializeReadsEveryVersionAndSavesVersion3()
        {
            var root = SettingsRoot.Fresh();
            var port = WorkerNodeStub.FreePort().ToString();
            // The unversioned form has a single ScenarioFolder string and paths with trailing
            // slashes, which the getters below expect trimmed: /data/work/ reads back as
            // /data/work.
            SettingsRoot.Write(root, "Controller/user_settings.json",
                "{\"LicenseServer\":\"lic\",\"WorkerNodeList\":[{\"HostName\":\"127.0.0.1\",\"Port\":\"" + port + "\"}],\"Timeout\":30,\"ScenarioFolder\":\"/data/scenarios/\",\"WorkFolder\":\"/data/work/\"}");
            UserSettings.Initialize(Controller);
            Assert.Equal("/data/work", UserSettings.GetWorkingDirectory());
            Assert.Equal(30, UserSettings.GetComponentTimeout());
            Assert.Equal("/data/scenarios", UserSettings.GetScenarioFolderList().Single().Path);
            Assert.Equal(port, UserSettings.GetWorkerNodeList().Single().Port);
            // The file has no IsAutoDeleteWorkFolder key, so the flag defaults to false.
            Assert.False(UserSettings.IsAutoDeleteWorkFolder());
            Assert.True(UserSettings.SaveToFile());
            var saved = JObject.Parse(File.ReadAllText(SettingsFile(root)));
            Assert.Equal("3", (string)saved["Version"]);
            Assert.Equal("/data/work", (string)saved["WorkFolder"]);
            // The saved version 3 form drops the old ScenarioFolder key, although the folder is
            // still reported through GetScenarioFolderList.
            Assert.Null(saved["ScenarioFolder"]);
            Assert.False(UserSettings.SaveToFile());

            // Version 2 already uses a labelled ScenarioFolderList and the auto-delete keys but
            // has no WorkerNodeList, so that getter returns null rather than an empty list.
            SettingsRoot.Write(root, "Controller/user_settings.json",
                "{\"Version\":\"2\",\"Timeout\":40,\"ScenarioFolderList\":[{\"Path\":\"/a\",\"Label\":\"A\"}],\"WorkFolder\":\"/w2\",\"IsAutoDeleteWorkFolder\":true,\"AutoDeleteWorkFolderDays\":5}");
            UserSettings.Initialize(Controller);
            Assert.Equal(("/a", "A"), (UserSettings.GetScenarioFolderList().Single().Path, UserSettings.GetScenarioFolderList().Single().Label));
            Assert.Equal(40, UserSettings.GetComponentTimeout());
            Assert.True(UserSettings.IsAutoDeleteWorkFolder());
            Assert.Equal(5, UserSettings.GetAutoDeleteWorkFolderDays());
            Assert.Null(UserSettings.GetWorkerNodeList());
            Assert.True(UserSettings.SaveToFile());
            Assert.Equal("3", (string)JObject.Parse(File.ReadAllText(SettingsFile(root)))["Version"]);

            // A version 3 file is taken as written, so the later save reports false; with no
            // ScenarioFolderList, that getter returns null.
            SettingsRoot.Write(root, "Controller/user_settings.json", "{\"Version\":\"3\",\"Timeout\":50,\"WorkFolder\":\"/w3\",\"AutoDeleteWorkFolderDays\":9}");
            UserSettings.Initialize(Controller);
            Assert.Equal(("/w3", 50, 9), (UserSettings.GetWorkingDirectory(), UserSettings.GetComponentTimeout(), UserSettings.GetAutoDeleteWorkFolderDays()));
            Assert.Null(UserSettings.GetScenarioFolderList());
            Assert.False(UserSettings.SaveToFile());

            // A broken or missing file starts from the defaults.
            foreach (var broken in new[] { "{not json", null })
            {
                // The first pass writes text that is not JSON; the second leaves the file deleted.
                File.Delete(SettingsFile(root));
                if (broken != null)
                    File.WriteAllText(SettingsFile(root), broken);
                UserSettings.Initialize(Controller);
                // Defaults: the working directory is the system temp path plus the app type
                // folder, and the timeout is 0.
                Assert.Equal(Path.Combine(Path.GetTempPath(), "Controller"), UserSettings.GetWorkingDirectory());
                Assert.Equal(0, UserSettings.GetComponentTimeout());
            }
        }

        /// <summary>
        /// Each setter returns true and writes at once, so a fresh Initialize reads the same values
        /// back. Only the license file goes to Common/preference.json instead of the controller's
        /// file. The worker is then checked; its working directory and timeout come from
        /// preference.json.
        /// </summary>
        [Fact]
        public void SettingsAreSetSavedAndReadBack()
        {
            var root = SettingsRoot.Fresh();
            UserSettings.Initialize(Controller);
            var node = new UserSettings.WorkerNode { HostName = "127.0.0.1", Port = WorkerNodeStub.FreePort().ToString() };

            // Given with a trailing slash; after Initialize it reads back without one.
            Assert.True(UserSettings.SetWorkingDirectory("/data/work/"));
            Assert.True(UserSettings.SetComponentTimeout(45));
            Assert.True(UserSettings.SetWorkerNodeList(new[] { node }));
            Assert.True(UserSettings.SetIsAutoDeleteWorkFolder(true));
            Assert.True(UserSettings.SetAutoDeleteWorkFolderDays(7));
            Assert.True(UserSettings.SetLicenseFile("/lic/a.lic"));
            Assert.True(UserSettings.SetScenarioFolderList(new[] { new UserSettings.ScenarioFolder("/s1/", "S1") }));
            var preference = JObject.Parse(File.ReadAllText(Path.Combine(root, "Common", "preference.json")));
            Assert.Equal("/lic/a.lic", (string)preference["LicenseFile"]);

            UserSettings.Initialize(Controller);
            Assert.Equal("/data/work", UserSettings.GetWorkingDirectory());
            Assert.Equal(45, UserSettings.GetComponentTimeout());
            Assert.Equal(node.Port, UserSettings.GetWorkerNodeList().Single().Port);
            Assert.True(UserSettings.IsAutoDeleteWorkFolder());
            Assert.Equal(7, UserSettings.GetAutoDeleteWorkFolderDays());
            Assert.Equal("/lic/a.lic", UserSettings.GetLicenseFile());
            Assert.Equal(("/s1", "S1"), (UserSettings.GetScenarioFolderList().Single().Path, UserSettings.GetScenarioFolderList().Single().Label));

            // The worker keeps no timeout, worker nodes or service list of its own.
            SettingsRoot.Write(root, "Common/preference.json", "{\"WorkingDirectory\":\"/pref/work\",\"ComponentTimeout\":12}");
            // For a worker, the working directory is the preference value with /Worker appended,
            // so /pref/work becomes /pref/work/Worker.
            UserSettings.Initialize(Worker);
            Assert.Equal(Worker, UserSettings.GetAppType());
            Assert.Equal("/pref/work/Worker", UserSettings.GetWorkingDirectory());
            Assert.Equal(12, UserSettings.GetComponentTimeout());
            // The worker's setters return true but keep nothing: the timeout stays at the
            // preference value 12, and the worker node list stays null.
            Assert.True(UserSettings.SetComponentTimeout(99));
            Assert.Equal(12, UserSettings.GetComponentTimeout());
            Assert.True(UserSettings.SetWorkerNodeList(new[] { node }));
            Assert.Null(UserSettings.GetWorkerNodeList());
            Assert.Null(UserSettings.SolrevioServiceList());
            // The rewritten preference.json has no LicenseFile key, and the getter is expected to
            // return an empty string rather than null.
            Assert.Equal("", UserSettings.GetLicenseFile());
        }

        /// <summary>
        /// Setting the worker node list makes the controller query each node and store the reported
        /// services in Controller/config/ServiceList.json. SolrevioServiceList returns that file's
        /// text unchanged.
        /// </summary>
        [Fact]
        public void SavingRefreshesTheServiceListFromTheWorkerNodes()
        {
            var root = SettingsRoot.Fresh();
            // The stub is labelled node-a; the assertions below expect cadread:cad:2024 to yield
            // type cad and version 2024.
            using var stub = new WorkerNodeStub("node-a", "mesher:solver", "cadread:cad:2024");
            UserSettings.Initialize(Controller);

            Assert.True(UserSettings.SetWorkerNodeList(new[] { new UserSettings.WorkerNode { HostName = "127.0.0.1", Port = stub.Port.ToString() } }));

            var path = Path.Combine(root, "Controller", "config", "ServiceList.json");
            var services = JArray.Parse(UserSettings.SolrevioServiceList());
            Assert.Equal(File.ReadAllText(path), UserSettings.SolrevioServiceList());
            // Entries keep the order in which the node listed its services, and each one carries
            // the node's host, port and label.
            Assert.Equal(new[] { "mesher", "cadread" }, services.Select(s => (string)s["ServiceId"]));
            Assert.Equal(("2024", "127.0.0.1", stub.Port, "node-a", "cad"),
                ((string)services[1]["Version"], (string)services[1]["HostName"], (int)services[1]["Port"], (string)services[1]["Label"], (string)services[1]["Type"]));
            // The last write time is formatted as year/month/day with 24-hour time and
            // milliseconds.
            Assert.Equal(File.GetLastWriteTime(path).ToString("yyyy/MM/dd HH:mm:ss.fff"), UserSettings.GetServiceListLastWriteTime());
        }

        /// <summary>
        /// Covers the component file override, work directory removal, launching the setting
        /// utility, forced saves for both app types, clearing the saved files, and the language
        /// code.
        /// </summary>
        [Fact]
        public void FilesDirectoriesAndLaunchingTheSettingUtility()
        {
            var root = SettingsRoot.Fresh();
            UserSettings.Initialize(Controller);

            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "definition", "component.json"), UserSettings.GetComponentFileName());
            UserSettings.SetComponentFileName("/elsewhere/component.json");
            Assert.Equal("/elsewhere/component.json", UserSettings.GetComponentFileName());
            // Resets the override to null, since UserSettings is static and shared by the
            // collection's tests.
            UserSettings.SetComponentFileName(null);

            var job = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(job, "a.txt"), "a");
            // Removing a directory that still holds files succeeds, and removing it again once it
            // is gone still returns true.
            Assert.True(UserSettings.RemoveJobWorkDirectory(job));
            Assert.False(Directory.Exists(job));
            Assert.True(UserSettings.RemoveJobWorkDirectory(job));

            UserSettings.LaunchSettingUtil("--page workers", true);
            // The file is read right after the call, expecting the utility in
            // Get3dxsuiteSettingUtilityDirectory to have recorded the argument string followed by
            // a newline.
            Assert.Equal("--page workers\n", File.ReadAllText(Path.Combine(UserSettings.Get3dxsuiteSettingUtilityDirectory(), "last_arguments.txt")));

            // With true, SaveToFile writes even though nothing changed, whereas an unforced save
            // of unchanged settings returns false.
            Assert.True(UserSettings.SaveToFile(true));
            UserSettings.Initialize(Worker);
            Assert.True(UserSettings.SaveToFile(true));
            Assert.True(File.Exists(Path.Combine(root, "Worker", "user_settings.json")));
            // Deletes the saved settings of both app types, not only those of the worker
            // initialized last.
            UserSettings.ClearUserSettingsFromSU();
            Assert.False(File.Exists(SettingsFile(root)));
            Assert.False(File.Exists(Path.Combine(root, "Worker", "user_settings.json")));

            // The UI culture is restored afterwards so later code on this thread sees the
            // original; Japanese maps to "1" and English to "0".
            var culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            Assert.Equal("1", UserSettings.GetLanguage());
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Assert.Equal("0", UserSettings.GetLanguage());
            CultureInfo.CurrentUICulture = culture;
        }

        /// <summary>
        /// Checks parameter text generation, the JSON service list reader and the XML ConfigInfo
        /// reader, including their null results for a missing or unparsable file.
        /// </summary>
        [Fact]
        public void ModelFilesAreReadAndWritten()
        {
            var set = new SolrevioParameterSet("PARAMETER_mesh") { AdditionalText = "extra=1" };
            set.OverwriteParameter("size", "2");
            set.OverwriteParameter("unit", "mm");
            // Overwriting an existing key replaces its value in place, so size stays first: the
            // output is the bracketed set name, size=3, unit=mm, then the additional text, each
            // followed by a line break.
            set.OverwriteParameter("size", "3");
            Assert.Equal(string.Join(Environment.NewLine, "[PARAMETER_mesh]", "size=3", "unit=mm", "extra=1", ""), set.GenerateParameterText());

            var dir = Directory.CreateTempSubdirectory().FullName;
            var list = Path.Combine(dir, "list.json");
            // This service list uses Host and Port keys for each node and a nested ServiceList; a
            // null CadVersion is accepted.
            File.WriteAllText(list, "{\"WorkerNodeList\":[{\"Host\":\"h1\",\"Port\":8080,\"Label\":\"L\",\"ProtocolVersion\":1,\"ServiceList\":[{\"ServiceId\":\"mesher\",\"CadVersion\":null}]}]}");
            var node = ServiceList.Deserialize(list).WorkerNodes.Single();
            Assert.Equal(("h1", 8080, "mesher"), (node.Host, node.Port, node.Services.Single().ServiceId));
            Assert.Null(ServiceList.Deserialize(Path.Combine(dir, "missing.json")));

            // ConfigInfo reads the XML form kept at the service list path.
            var root = SettingsRoot.Fresh();
            // Initialize is needed because ConfigInfo.Deserialize takes no path and reads
            // Controller/config/ServiceList.json under the current root.
            UserSettings.Initialize(Controller);
            SettingsRoot.Write(root, "Controller/config/ServiceList.json", "not xml");
            Assert.Null(ConfigInfo.Deserialize());
            SettingsRoot.Write(root, "Controller/config/ServiceList.json",
                "<ConfigInfo><ServiceGroupList><ServiceGroup><ServiceList><Service id=\"mesher\" label=\"Mesher\"><ServiceModifier/>" +
                "<HostList><Host hostname=\"h1\" port=\"8080\"/></HostList></Service></ServiceList></ServiceGroup></ServiceGroupList>" +
                "<SlaveNodeList><SlaveNode><ProtocolVersion>2</ProtocolVersion><IsValidSharedWorkdir>true</IsValidSharedWorkdir></SlaveNode></SlaveNodeList></ConfigInfo>");
            var config = ConfigInfo.Deserialize();
            // ServiceGroup elements come through the ProductGroup collection, and an empty
            // ServiceModifier element still yields a non-null object.
            var service = config.ServiceGroupList.ProductGroup.Single().ServiceList.Service.Single();
            Assert.Equal(("mesher", "Mesher", "h1", "8080"), (service.Id, service.Label, service.HostList.Host.Single().HostName, service.HostList.Host.Single().Port));
            Assert.NotNull(service.ServiceModifier);
            // Element text is converted: ProtocolVersion to the number 2 and IsValidSharedWorkdir
            // to true.
            Assert.Equal(2, config.SlaveNodeList.SlaveNode.Single().ProtocolVersion);
            Assert.True(config.SlaveNodeList.SlaveNode.Single().IsValidSharedWorkdir);
        }
    }
}
