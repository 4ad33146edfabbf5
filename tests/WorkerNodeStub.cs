/*
 * Runs a python3 script from stubs under the test output directory, passing a free loopback port,
 * a label and service names. The constructor waits until the script prints "listening <port>".
 * Dispose closes the script's stdin and kills it after five seconds if it is still running.
 * FreePort is also used directly by other tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Starts the worker-node stand-in (stubs/worker_node) on a free port of 127.0.0.1 and stops it
    /// on Dispose.
    /// </summary>
    public sealed class WorkerNodeStub : IDisposable
    {
        private readonly Process _process;

        public int Port { get; }

        public WorkerNodeStub(string label, params string[] services)
        {
            Port = FreePort();
            var info = new ProcessStartInfo("python3") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "stubs", "worker_node.py"));
            info.ArgumentList.Add(Port.ToString());
            info.ArgumentList.Add(label);
            foreach (var service in services)
                info.ArgumentList.Add(service);
            _process = Process.Start(info);
            // This blocks until the first output line arrives, and it gets null if the script
            // exits without printing.
            var line = _process.StandardOutput.ReadLine();
            if (line != "listening " + Port)
                throw new InvalidOperationException("worker node stand-in did not start: " + line);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port, which is read back and then released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Closing stdin tells the script to stop.
            _process.StandardInput.Close();
            if (!_process.WaitForExit(5000))
                _process.Kill();
            _process.Dispose();
        }
    }
}
