using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Configuration;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace WebSocketEventTransmitterServer
{
    public delegate void Callback(string url, string s);

    public class Server : IDisposable
    {
        private string url;
        private HttpServer server;
        private Dictionary<string, Callback> callbacks;
        private StreamWriter swSend;
        private StreamWriter swReceive;

        public Server(string _url, Dictionary<string, Callback> _callbacks)
        {
            url = _url;
            server = new HttpServer(url);
            callbacks = _callbacks;
        }

        public void Start()
        {
            server.DocumentRootPath = ConfigurationManager.AppSettings["DocumentRootPath"];
            server.OnGet += (sender, e) => {
                var req = e.Request;
                var res = e.Response;

                // The query string of RawUrl is dropped, so "/a.html?x=1" serves "/a.html".
                var path = req.RawUrl.Split('?')[0];
                if (path == "/")
                    path += "index.html";

                var filePath = createFilePath(server.DocumentRootPath, path);
                byte[] contents;
                if (!tryReadFile(filePath, out contents))
                {
                    res.StatusCode = 404;
                    return;
                }

                // Other extensions are still served, with no content type set.
                if (filePath.EndsWith(".html"))
                {
                    res.ContentType = "text/html";
                    res.ContentEncoding = Encoding.UTF8;
                }
                else if (filePath.EndsWith(".js"))
                {
                    res.ContentType = "application/javascript";
                    res.ContentEncoding = Encoding.UTF8;
                }

                res.WriteContent(contents);
            };

            // The factory runs once per new session and reads swReceive at that moment, so
            // sessions opened after the log writers below exist get them; the field is still null
            // while Start runs, since logging is set up after this line.
            server.AddWebSocketService<Echo>(
                "/Echo",
                () => new Echo(url, callbacks, swReceive)
                );

            // Logging is optional: both writers stay null unless the variable names an existing
            // directory; files are opened in append mode.
            var logpath = Environment.GetEnvironmentVariable("ELY_SC_LOG_DIR");
            if (logpath != null && Directory.Exists(logpath))
            {
                swSend = new StreamWriter(Path.Combine(logpath, "send.log"), true);
                swReceive = new StreamWriter(Path.Combine(logpath, "recieve.log"), true);
            }

            server.Start();
        }

        public void Dispose()
        {
            // The server stops before the writers are closed, so no session writes to a closed
            // writer.
            server.Stop();
            if (swSend != null) swSend.Close();
            if (swReceive != null) swReceive.Close();
        }

        private string createFilePath(string rootPath, string relativePath)
        {
            // Leading separators are stripped so the result has exactly one '/' between root and
            // relative part, e.g. root "C:\www" and "/js/a.js" give "C:/www/js/a.js".
            relativePath = relativePath.TrimStart(new[] { '/', '\\' });

            var sb = new StringBuilder(rootPath, 32);
            return sb.AppendFormat("/{0}", relativePath).
                      ToString().Replace('\\', '/');
        }

        private bool tryReadFile(string path, out byte[] contents)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (path.Length == 0)
                throw new ArgumentException("An empty string.", "path");

            contents = null;

            // Any ".." anywhere in the path returns false, so the OnGet handler answers 404.
            if (path.IndexOf("..") > -1)
                return false;

            if (!File.Exists(path))
                return false;

            try
            {
                contents = File.ReadAllBytes(path);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void SendMessage(string msg)
        {
            // The indexer result is checked for null before broadcasting; a message is logged only
            // when the "/Echo" service is found.
            var host = server.WebSocketServices["/Echo"];
            if (host != null)
            {
                if (swSend != null) swSend.WriteLine(msg);
                host.Sessions.Broadcast(msg);
            }
        }
    }

    public class Echo : WebSocketBehavior
    {
        private string url;
        private Dictionary<string, Callback> callbacks;
        private StreamWriter swReceive;

        public Echo(string _url, Dictionary<string, Callback> _callbacks, StreamWriter sw)
        {
            url = _url;
            callbacks = _callbacks;
            swReceive = sw;
        }

        protected override void OnMessage (MessageEventArgs e)
        {
            // Sessions run on their own threads and share the writer, so writes take turns.
            if(swReceive!=null) lock (swReceive) swReceive.WriteLine(e.Data);
            // Throws KeyNotFoundException when the dictionary has no "OnMessage" entry; the same
            // holds for the client handler.
            callbacks["OnMessage"](url, e.Data);
        }
    }
    public class Client : IDisposable
    {
        private string url;
        private WebSocket ws;
        private Dictionary<string, Callback> callbacks;

        public Client(string _url, Dictionary<string, Callback> _callbacks)
        {
            url = _url;
            callbacks = _callbacks;
            ws = new WebSocket(url + "/Echo");
            var tmp = ws.IsAlive;
            // The handler is attached before Connect, so a message arriving right after the
            // handshake reaches the callback.
            ws.OnMessage += (sender, e) => { callbacks["OnMessage"](url, e.Data); };
            ws.Connect();
            tmp = ws.IsAlive;
        }

        public void Dispose()
        {
            ws.Close();
        }

        public void SendMessage(string msg)
        {
            ws.Send(msg);
        }
    }
}
