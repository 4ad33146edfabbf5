/*
 * Runs the executor service against the executor folder under the test's base directory. The first
 * test follows a full life through the factory. Initializing creates an ExecutorService log
 * folder; conversions then succeed or report a missing input. Terminating stops the pipe server,
 * and afterwards conversions fail with an empty message while the run log keeps the request. The
 * second test builds proxies directly, once with no helper behind the pipe and once with no
 * connector at all.
 */
using System;
using System.IO;
using ExecutorService;
using Xunit;

namespace Tests
{
    public class ExecutorServiceTests
    {
        private static readonly string StandInDir = Path.Combine(AppContext.BaseDirectory, "executor");

        [Fact]
        public void ConvertAndTerminateThroughTheFactory()
        {
            // A GUID makes the pipe id unique, so repeated or parallel runs never reach another
            // run's server.
            var id = "executor-test-" + Guid.NewGuid().ToString("N");
            var logDir = Directory.CreateTempSubdirectory().FullName;
            var input = Path.Combine(logDir, "scenario.rb");
            File.WriteAllText(input, "end");

            ExecutorServiceFactory.Instance.Initialize(id, StandInDir, logDir, "/custom", "/definition", 10, 5);
            var service = ExecutorServiceFactory.Instance.ExecutorService;
            Assert.True(Directory.Exists(Path.Combine(logDir, "ExecutorService")));

            // The input only has to exist; a nonexistent path fails with a message naming that
            // path.
            Assert.True(service.Convert("ConvertToJson", input, out var message));
            Assert.Equal("Succeeded", message);
            var missing = Path.Combine(logDir, "missing.rb");
            Assert.False(service.Convert("ConvertToJson", missing, out message));
            Assert.Equal("Input file does not exist: " + missing, message);

            // After Terminate, a one-shot Sync on the same id finds no server. Convert then fails
            // with an empty message rather than the missing-process text.
            Assert.True(service.Terminate());
            // Nothing serves the pipe any more.
            Assert.False(NamedPipeConnector.Create(id, 1).Sync("{}", out _));
            Assert.False(service.Convert("ConvertToJson", input, out message));
            Assert.Equal("", message);
            // Run logs end in _run.log, and each request is logged as Convert followed by its
            // JSON, with the type field first.
            Assert.Contains("Convert {\"type\": \"ConvertToJson\"", File.ReadAllText(Directory.GetFiles(Path.Combine(logDir, "ExecutorService"), "*_run.log")[0]));
        }

        [Fact]
        public void ConvertWithoutTheHelperFails()
        {
            var logDir = Directory.CreateTempSubdirectory().FullName;
            var connector = NamedPipeConnector.Create("executor-absent-" + Guid.NewGuid().ToString("N"), 1);
            var proxy = ExecutorServiceProxy.Create(connector, "absent", logDir, logDir, "/custom", "/definition", -1);

            // A connector whose pipe has no server gives the missing-Ruby-process resource
            // message, and Terminate still reports success.
            Assert.False(proxy.Convert("ConvertToJson", "/in.rb", out var message));
            Assert.Equal(ExecutorService.Properties.Resources.MessageRubyProcessDoesNotExist, message);
            Assert.False(string.IsNullOrEmpty(message));
            Assert.True(proxy.Terminate());

            // An empty id yields no connector. A proxy built on a null connector fails Convert
            // with an empty message.
            Assert.Null(NamedPipeConnector.Create("", 1));
            var unconnected = ExecutorServiceProxy.Create(null, "", logDir, logDir, "/custom", "/definition", 1);
            Assert.False(unconnected.Convert("ConvertToJson", "/in.rb", out message));
            Assert.Equal("", message);
        }
    }
}
