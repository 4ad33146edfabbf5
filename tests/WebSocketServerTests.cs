/*
 * Tests run a Server, and in one case a Client, over loopback on a port from
 * WorkerNodeStub.FreePort. The HTTP test checks that "/" returns wwwroot/index.html, that
 * events.js is served as JavaScript, and that an unknown path gives 404. The message test points
 * ELY_SC_LOG_DIR at a fresh temporary directory and passes one message each way. Each side has one
 * OnMessage callback that completes a TaskCompletionSource. Both are disposed before the two log
 * files are compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using WebSocketEventTransmitterServer;
using Xunit;

namespace Tests
{
    public class WebSocketServerTests
    {
        /// <summary>
        /// Limits each wait for a callback, so a lost message fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task ServesTheDocumentRootOverHttp()
        {
            var port = WorkerNodeStub.FreePort();
            // An empty callback map is enough here because only HTTP requests are made.
            using var server = new Server("http://127.0.0.1:" + port, new Dictionary<string, Callback>());
            server.Start();
            using var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port) };

            var index = await http.GetAsync("/");
            Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            Assert.Equal("text/html", index.Content.Headers.ContentType.MediaType);
            // The expected body is read from wwwroot relative to the working directory, so the
            // server must map "/" to index.html.
            Assert.Equal(File.ReadAllText(Path.Combine("wwwroot", "index.html")), await index.Content.ReadAsStringAsync());

            var script = await http.GetAsync("/events.js");
            Assert.Equal("application/javascript", script.Content.Headers.ContentType.MediaType);
            Assert.Contains("new WebSocket", await script.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/missing.html")).StatusCode);
        }

        [Fact]
        public async Task MessagesTravelBothWaysAndAreLogged()
        {
            var logDir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("ELY_SC_LOG_DIR", logDir);
            var port = WorkerNodeStub.FreePort();
            var serverUrl = "http://127.0.0.1:" + port;
            var clientUrl = "ws://127.0.0.1:" + port;
            // TrySetResult keeps only the first message each side receives, and a second message
            // does not throw.
            var atServer = new TaskCompletionSource<string>();
            var atClient = new TaskCompletionSource<string>();

            var server = new Server(serverUrl, new Dictionary<string, Callback> { ["OnMessage"] = (url, s) => atServer.TrySetResult(url + " " + s) });
            server.Start();
            // The variable is cleared once the server has started, and the client is created only
            // after that.
            Environment.SetEnvironmentVariable("ELY_SC_LOG_DIR", null);
            var client = new Client(clientUrl, new Dictionary<string, Callback> { ["OnMessage"] = (url, s) => atClient.TrySetResult(url + " " + s) });

            client.SendMessage("{\"eventType\":\"cancelJobs\"}");
            Assert.Equal(serverUrl + " {\"eventType\":\"cancelJobs\"}", await atServer.Task.WaitAsync(Wait));
            server.SendMessage("{\"eventType\":\"progress\"}");
            Assert.Equal(clientUrl + " {\"eventType\":\"progress\"}", await atClient.Task.WaitAsync(Wait));

            // Both ends are disposed before the logs are read.
            client.Dispose();
            server.Dispose();
            // Each message is logged on its own line: recieve.log holds what the server received
            // and send.log what it sent.
            Assert.Equal("{\"eventType\":\"cancelJobs\"}" + Environment.NewLine, File.ReadAllText(Path.Combine(logDir, "recieve.log")));
            Assert.Equal("{\"eventType\":\"progress\"}" + Environment.NewLine, File.ReadAllText(Path.Combine(logDir, "send.log")));
        }
    }
}
