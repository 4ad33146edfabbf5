/*
 * Sends each request over a fresh connection to a named pipe on the local machine. Sync waits for
 * the server's full reply and succeeds only on the exact text Succeeded; Async only writes the
 * request. Connection failures, timeouts and I/O errors are caught and returned as false, with the
 * exception message as the response.
 */
using System;
using System.IO;
using System.IO.Pipes;
namespace ExecutorService
{
    /// <summary>
    /// NamedPipe connector class
    /// </summary>
    public class NamedPipeConnector : IConnector
    {
        const int _defaultConnectionTimeoutSec = 60;

        readonly string _pipeName;
        readonly int _connectionTimeoutMil;

        NamedPipeConnector(string name, int connectionTimeoutSec)
        {
            _pipeName = name;
            _connectionTimeoutMil = connectionTimeoutSec * 1000;
        }

        public static NamedPipeConnector Create(string name, int connectionTimeoutSec)
        {
            // A null or empty name yields no connector, which the proxy treats as unable to
            // convert.
            if (String.IsNullOrEmpty(name)) { return null; }

            // A negative timeout falls back to 60 seconds.
            if (connectionTimeoutSec < 0)
            {
                connectionTimeoutSec = _defaultConnectionTimeoutSec;
            }

            return new NamedPipeConnector(name, connectionTimeoutSec);
        }

        public bool Sync(string request, out string response)
        {
            return Send(request, true, out response);
        }

        public bool Async(string request)
        {
            string response;
            return Send(request, false, out response);
        }

        private bool Send(string request, bool sync, out string response)
        {
            response = "";
            var stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut);
            var writer = new StreamWriter(stream);
            try
            {
                // Throws TimeoutException if no server accepts within the timeout, which the catch
                // turns into false.
                stream.Connect(_connectionTimeoutMil);
                writer.Write(request);
                writer.Flush();
                // On Windows, waits until the server has read the request before reading the reply
                // or closing; other platforms do not support the wait.
                if (OperatingSystem.IsWindows()) { stream.WaitForPipeDrain(); }

                if (sync)
                {
                    var reader = new StreamReader(stream);
                    // Reads until the server closes its end, so the reply is everything the server
                    // wrote.
                    response = reader.ReadToEnd();
                    // Case-sensitive exact match; any other text, such as an error message, gives
                    // false while still being returned in response.
                    if (response == "Succeeded") { return true; }
                    else { return false; }
                }
            }
            catch (Exception e)
            {
                response = e.Message;
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            // Reached only for Async, after the request was written without error.
            return true;
        }
    }
}
