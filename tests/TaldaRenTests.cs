/*
 * Runs ExtendedProvider against a WorkerNodeStub on the loopback address and checks each command's
 * return value along with the log it hands back through an out parameter. The tests cover
 * connecting and reading node information, a component's life from enqueue to deletion, and
 * copying results. They also check the failure values returned when nothing listens on the port.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaRen;
using TaldaRenWrapper;
using Xunit;

namespace Tests
{
    public class TaldaRenTests
    {
        /// <summary>
        /// Builds a request for the given service and work directory, with one parameter,
        /// mode=fast, and the other optional parts left null.
        /// </summary>
        private static EnqueueInfo Job(string serviceId, string workDir)
        {
            return new EnqueueInfo(serviceId, null, workDir, new Dictionary<string, string> { ["mode"] = "fast" }, null, null, 60);
        }

        [Fact]
        public void ConnectAndReadNodeInformation()
        {
            using var node = new WorkerNodeStub("node-a", "mesher:solver", "cadread:cad:2024");
            var provider = new ExtendedProvider("127.0.0.1", node.Port);

            Assert.True(provider.Connect(out var log));
            Assert.True(log.Succeeded);
            // A fresh stub reports protocol version 1 and an empty queue.
            Assert.Equal(1, provider.ProtocolVersion(out _));
            Assert.Equal(0, provider.QueueSize(out _));

            var info = provider.StaticInfo(out _);
            Assert.Equal("node-a", info.Label);
            Assert.Equal(new[] { "mesher", "cadread" }, info.ServiceList.Select(s => s.ServiceId));
            Assert.Equal("solver", info.ServiceList[0].Type);
            // Services come back in the stub's order; mesher has no CAD version, so its value is
            // null, while cadread carries 2024.
            Assert.Null(info.ServiceList[0].CadVersion);
            Assert.Equal("2024", info.ServiceList[1].CadVersion);

            // Called from a thread whose context runs no posted work, as a busy UI thread.
            var connected = false;
            // Connect runs on a thread whose SynchronizationContext drops every posted callback.
            // If Connect waited on a continuation posted there, it would hang, and the 10-second
            // Join turns that into a failure instead of a stuck run.
            var caller = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                connected = provider.Connect(out _);
            }) { IsBackground = true };
            caller.Start();
            Assert.True(caller.Join(10000));
            Assert.True(connected);
        }

        /// <summary>
        /// Post discards the callback, so anything queued to this context never runs.
        /// </summary>
        private class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void EnqueuedComponentGoesThroughItsCommands()
        {
            using var node = new WorkerNodeStub("node-a", "mesher:solver");
            var provider = new ExtendedProvider("127.0.0.1", node.Port);
            var work = Directory.CreateTempSubdirectory().FullName;

            var uuid = provider.Enqueue(Job("mesher", work), out var log);
            Assert.False(string.IsNullOrEmpty(uuid));
            // The log keeps the request body that was sent, which carries the service id inside
            // service_identifier.
            Assert.Contains("\"service_identifier\":{\"service_id\":\"mesher\"", log.Request.Content);
            Assert.Equal(1, provider.QueueSize(out _));

            var status = provider.Status(uuid, out _);
            // The stub reports a new component as already finished, with progress at 100.
            Assert.Equal("finished", status.Status);
            Assert.Equal(100, status.Progress);
            Assert.True(provider.FetchWork(uuid, out _));
            Assert.True(provider.Cancel(new[] { uuid }, out _));
            Assert.True(provider.DeleteComponent(uuid, out _));

            // The component is gone: every command on it now fails with the node's error.
            Assert.Null(provider.Status(uuid, out log));
            Assert.False(log.Succeeded);
            // The failure message begins with the node's status name: NotFound here, and
            // BadRequest for an unknown service.
            Assert.StartsWith("NotFound", log.ErrorMessage);
            Assert.False(provider.DeleteComponent(uuid, out _));
            Assert.False(provider.Cancel(new[] { uuid }, out _));
            Assert.Equal(0, provider.QueueSize(out _));

            // A service the node does not offer is refused.
            Assert.Null(provider.Enqueue(Job("unknown", work), out log));
            Assert.StartsWith("BadRequest", log.ErrorMessage);
        }

        [Fact]
        public void ResultFilesAreCopiedWithTheirFolders()
        {
            using var node = new WorkerNodeStub("node-a", "mesher:solver");
            var provider = new ExtendedProvider("127.0.0.1", node.Port);
            var work = Directory.CreateTempSubdirectory().FullName;
            // The work folder holds the main file, a .void file, a .log file and a subfolder. The
            // copy is expected to keep the main file and the subfolder and leave out the other
            // two.
            File.WriteAllText(Path.Combine(work, "result.dat"), "main");
            File.WriteAllText(Path.Combine(work, "skip.void"), "void");
            File.WriteAllText(Path.Combine(work, "run.log"), "log");
            Directory.CreateDirectory(Path.Combine(work, "sub"));
            File.WriteAllText(Path.Combine(work, "sub", "part.dat"), "part");
            var uuid = provider.Enqueue(Job("mesher", work), out _);

            Assert.True(provider.OutputTopFilePath(uuid, out var top, out _));
            Assert.Equal(Path.Combine(work, "result.dat"), top);

            // The target folder does not exist yet, so CopyResultTo has to create it.
            var to = Path.Combine(Directory.CreateTempSubdirectory().FullName, "out");
            Assert.True(provider.CopyResultTo(uuid, to, out _));
            Assert.Equal("main", File.ReadAllText(Path.Combine(to, "result.dat")));
            Assert.Equal("part", File.ReadAllText(Path.Combine(to, "sub", "part.dat")));
            Assert.False(File.Exists(Path.Combine(to, "skip.void")));
            Assert.False(File.Exists(Path.Combine(to, "run.log")));

            // A job with only its main file gets no map of other files from the node.
            var alone = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(alone, "result.dat"), "alone");
            var aloneTo = Directory.CreateTempSubdirectory().FullName;
            Assert.True(provider.CopyResultTo(provider.Enqueue(Job("mesher", alone), out _), aloneTo, out _));
            Assert.Equal("alone", File.ReadAllText(Path.Combine(aloneTo, "result.dat")));

            // An unknown uuid makes both calls return false, and the out path is set to null.
            Assert.False(provider.CopyResultTo("no-such-uuid", to, out _));
            Assert.False(provider.OutputTopFilePath("no-such-uuid", out top, out _));
            Assert.Null(top);
        }

        [Fact]
        public void NoServerListeningGivesFailureValues()
        {
            // FreePort gives a port with no stub behind it, so every call fails: numeric queries
            // return -1 and object queries return null.
            var provider = new ExtendedProvider("127.0.0.1", WorkerNodeStub.FreePort());

            Assert.False(provider.Connect(out var log));
            Assert.False(log.Succeeded);
            Assert.False(string.IsNullOrEmpty(log.ErrorMessage));
            Assert.Equal(-1, provider.ProtocolVersion(out _));
            Assert.Equal(-1, provider.QueueSize(out _));
            Assert.Null(provider.StaticInfo(out _));
            Assert.Null(provider.Enqueue(Job("mesher", "/tmp"), out _));
        }
    }
}
