/*
 * Launches an external executor process from a batch script and relays conversion requests to it
 * through a connector. Create resolves the paths, makes the log folder and tries a first launch.
 * Each Convert call relaunches the process if it is not running, then sends a JSON request and
 * waits for the reply. Terminate marks the proxy as finished, asks the process to exit, and kills
 * it if it does not exit within the timeout.
 */
using System;
using System.IO;
using System.Diagnostics;
namespace ExecutorService
{
    /// <summary>
    /// Executor Service Proxy
    /// ・Convert method
    /// ・Terminate method
    /// </summary>
    internal class ExecutorServiceProxy : IExecutorService
    {
        const string _startupFileName = "run_executor_service.bat";
        const int _defaultTerminationTimeoutSec = 1;

        readonly IConnector _connector;
        Process _process;
        readonly string _serviceId;
        readonly string _batchPath;
        readonly string _logOutputDir;
        readonly string _customComponentDir;
        readonly string _definitionDir;
        /// <summary>
        /// Timeout in milliseconds, e.g. 5 seconds becomes 5000.
        /// </summary>
        readonly int _terminationTimeoutMil;
        /// <summary>
        /// Set by Terminate; once true, Convert always fails.
        /// </summary>
        bool _terminated;

        bool IsProcessAlive
        {
            get { return _process != null && !_process.HasExited; }
        }

        ExecutorServiceProxy(IConnector connector, Process process, string serviceId, string batchPath, string logOutputDir, string customComponentDir, string definitionDir, int terminationTimeoutSec)
        {
            _connector = connector;
            _process = process; // null for default
            _serviceId = serviceId;
            _batchPath = batchPath;
            _logOutputDir = logOutputDir;
            _customComponentDir = customComponentDir;
            _terminationTimeoutMil = terminationTimeoutSec * 1000;
            _definitionDir = definitionDir;

            _terminated = false;
        }

        internal static ExecutorServiceProxy Create(IConnector connector, string serviceId, string binDir, string logOutputDir, string customComponentDir, string definitionDir, int terminationTimeoutSec)
        {
            // With no bin directory the path stays empty, so Start never launches a process and
            // Convert reports the resource message for a missing process.
            string batchPath = "";
            if (!string.IsNullOrEmpty(binDir))
            {
                batchPath = Path.Combine(binDir, _startupFileName);
            }

            string executorServiceLogOutputDir = Path.Combine(logOutputDir, "ExecutorService");
            if (!Directory.Exists(executorServiceLogOutputDir))
            {
                Directory.CreateDirectory(executorServiceLogOutputDir);
            }

            // A negative timeout falls back to one second; zero is kept and means no wait before
            // killing.
            if (terminationTimeoutSec < 0)
            {
                terminationTimeoutSec = _defaultTerminationTimeoutSec;
            }

            var proxy = new ExecutorServiceProxy(connector, null, serviceId, batchPath, executorServiceLogOutputDir, customComponentDir, definitionDir, terminationTimeoutSec);
            // The result of this first launch is ignored; Convert retries through Start.
            proxy.Start();
            return proxy;
        }

        private bool Start()
        {
            if (IsProcessAlive)
            {
                return true;
            }

            if (string.IsNullOrEmpty(_batchPath) || !File.Exists(_batchPath))
            {
                return false;
            }

            var si = new ProcessStartInfo
            {
                FileName = _batchPath,
                Arguments = CreateArguments(),
                CreateNoWindow = true,
                UseShellExecute = false
            };

            _process = Process.Start(si);

            return IsProcessAlive;
        }

        private string CreateArguments()
        {
            // Seventeen digits from year down to milliseconds, shared by the log file name and the
            // arguments.
            var timestamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var tempOutputFilePath = Path.Combine(_logOutputDir, $"{timestamp}_run.log");
            // Arguments are the service id, log folder, timestamp, component folder and definition
            // folder, with the folders quoted; the trailing redirections append the script's
            // standard output and error to the run log.
            return $"{_serviceId} \"{_logOutputDir}\" {timestamp} \"{_customComponentDir}\" \"{_definitionDir}\" 1>>\"{tempOutputFilePath}\" 2>>&1";
        }

        public bool Convert(string command, string inputFilePath, out string message)
        {
            message = "";
            if (_terminated) { return false; }
            if (_connector == null) { return false; }
            // Starts the process again if it has exited, so a stopped service is relaunched on the
            // next request.
            if (!Start())
            {
                message = Properties.Resources.MessageRubyProcessDoesNotExist;
                return false;
            }
            return _connector.Sync(ExecutorServiceRequest.ConvertRequest(command, inputFilePath), out message);
        }

        public bool Terminate()
        {
            // Set before any check, so later Convert calls are refused even if the process cannot
            // be stopped.
            _terminated = true;
            if (!IsProcessAlive) { return true; }

            bool result = false;
            if (_connector != null && _connector.Async(ExecutorServiceRequest.TerminateRequest()))
            {
                result = _process.WaitForExit(_terminationTimeoutMil);
            }

            // Kill runs when the request could not be sent or the wait timed out; any exception it
            // throws, for example when the process has exited meanwhile, is ignored.
            if (!result)
            {
                try
                {
                    _process.Kill();
                }
                catch { }
            }

            // True only when the process has actually exited.
            return !IsProcessAlive;
        }
    }
}
