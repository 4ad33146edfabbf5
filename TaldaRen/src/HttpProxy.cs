/*
 * Sends the Enq-Command API calls over HTTP and wraps each exchange in a Transaction log. Each
 * public command builds a URI with CreateUri, then goes through Get (query string) or Post (JSON
 * body from Parser<T>). Both end in Execute, which sends on one shared HttpClient, resends on
 * selected status codes and records the outcome with HttpTransaction.Update. The public methods
 * block on .Result and read Response.Content, which is filled only on HTTP 200, so on failure
 * their results fall back to null, false or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TaldaRen
{
    public class HttpProxy : IProvider
    {
        private static double _requestTimeOutSec;
        /// <summary>
        /// Built on first use only: the timeout is read from _requestTimeOutSec at that moment, so
        /// the value from the first GetHttpClient call fixes Timeout for every instance in the
        /// process; later calls change the field but not the client.
        /// </summary>
        private static readonly Lazy<HttpClient> _httpClient = new Lazy<HttpClient>(() => new HttpClient { Timeout = TimeSpan.FromSeconds(_requestTimeOutSec) });
        private readonly string _host;
        private readonly int _port;
        private readonly double _requestTimeOutSecByUserInput;
        private readonly int _retryLimit;
        private readonly double _retryIntervalSec;
        /// <summary>
        /// Status codes 408, 500, 503 and 504 are the only ones that trigger a resend in Execute;
        /// any other code ends the loop at once.
        /// </summary>
        private static HashSet<HttpStatusCode> RetryStatusCodes = new HashSet<HttpStatusCode> { HttpStatusCode.RequestTimeout, HttpStatusCode.InternalServerError, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout };

        /// <summary>
        /// リクエストタイムアウトの秒数を指定してHttpクライアントを取得します。
        /// </summary>
        /// <param name="requestTimeOutSec">リクエストタイムアウトの秒数</param>
        /// <returns>Httpクライアント</returns>
        public static HttpClient GetHttpClient(double requestTimeOutSec)
        {
            // Zero or negative input falls back to 60 seconds; for example, requestTimeOutSec -1
            // sets the field to 60 before the client is first created.
            if (requestTimeOutSec <= 0)
                _requestTimeOutSec = 60;
            else
                _requestTimeOutSec = requestTimeOutSec;

            return _httpClient.Value;
        }
        /// <summary>
        /// TLS通信をする場合はtrue、しない場合はfalseを設定してください
        /// </summary>
        public bool IsTls { get; set; }

        /// <summary>
        /// HttpProxyクラスのコンストラクタです。
        /// </summary>
        /// <param name="host">ホスト名。エンキューサーバのホスト名を指定してください（IPアドレスの可能性もあり）。</param>
        /// <param name="port">ポート番号</param>
        /// <param name="isTls">TLS 通信の場合はtrue、非TLS 通信の場合はfalseを指定します。</param>
        /// <param name="requestTimeOutSec">リクエストがタイムアウトするまでの秒数</param>
        /// <param name="retryLimit">リクエスト失敗時のリトライ回数</param>
        /// <param name="retryInterval">リトライ時の間隔</param>
        public HttpProxy(string host, int port, bool isTls = true, double requestTimeOutSec = 60.0, int retryLimit = 1, double retryInterval = 60.0)
        {
            _host = host;
            _port = port;
            IsTls = isTls;
            _requestTimeOutSecByUserInput = requestTimeOutSec;
            // Negative limits and intervals are clamped to 0, meaning no resend and no wait;
            // retryLimit 1 allows at most two sends in total.
            if (retryLimit < 0)
                _retryLimit = 0;
            else
                _retryLimit = retryLimit;
            if (retryInterval < 0)
                _retryIntervalSec = 0;
            else
                _retryIntervalSec = retryInterval;
        }

        /// <inheritdoc/>
        public bool DeleteComponent(string componentUuid, out Transaction transactionLog)
        {
            var request = new DeleteComponentRequest(componentUuid);
            // Success means the server answered HTTP 200 after any retries; the body is not
            // inspected.
            transactionLog = Post("delete_component", request).Result;

            return transactionLog.Succeeded;
        }

        /// <inheritdoc/>
        public string Enqueue(EnqueueInfo enqueueInfo, out Transaction transactionLog)
        {
            transactionLog = Post("enqueue", enqueueInfo).Result;

            var parser = new StringParser();
            // The body is read as a JSON string; on a non-200 answer Response.Content stays null,
            // so Parse returns null as the ID.
            return parser.Parse(transactionLog.Response.Content);
        }

        /// <inheritdoc/>
        public bool Terminate(string[] componentUuids, out Transaction transactionLog)
        {
            var request = new TerminateRequest(componentUuids);
            transactionLog = Post("terminate", request).Result;

            return transactionLog.Succeeded;
        }

        /// <inheritdoc/>
        public OutputFileResult OutputFileResult(string componentUuid, out Transaction transactionLog)
        {
            var parameters = new Dictionary<string, string>
            {
                ["component_uuid"] = componentUuid
            };
            transactionLog = Get("output_file_result", parameters).Result;

            var parser = new OutputFileResultParser();
            return parser.Parse(transactionLog.Response.Content);
        }

        /// <inheritdoc/>
        public bool Ping(out Transaction transactionLog)
        {
            transactionLog = Get("ping", null).Result;

            // Only the exact trimmed body true counts; a failed request leaves Content null and
            // yields false.
            return transactionLog.Response.Content == "true";
        }

        /// <inheritdoc/>
        public int ProtocolVersion(out Transaction transactionLog)
        {
            transactionLog = Get("protocol_version", null).Result;

            // A null or non-numeric body, including every failed request, gives -1 instead of
            // throwing.
            if (!int.TryParse(transactionLog.Response.Content, out var ver))
                return -1;

            return ver;
        }

        /// <inheritdoc/>
        public int QueueSize(out Transaction transactionLog)
        {
            transactionLog = Get("queue_size", null).Result;

            // Same -1 rule as ProtocolVersion for null, non-numeric or failed responses.
            if (!int.TryParse(transactionLog.Response.Content, out var qsize))
                return -1;

            return qsize;
        }

        /// <inheritdoc/>
        public StaticInfo StaticInfo(out Transaction transactionLog)
        {
            transactionLog = Get("static_info", null).Result;

            var parser = new StaticInfoParser();
            return parser.Parse(transactionLog.Response.Content);
        }

        /// <inheritdoc/>
        public bool FetchWork(string componentUuid, out Transaction transactionLog)
        {
            var request = new FetchWorkRequest(componentUuid);
            transactionLog = Post("fetch_work", request).Result;

            return transactionLog.Succeeded;
        }

        /// <inheritdoc/>
        public StatusInfo Status(string componentUuid, out Transaction transactionLog)
        {
            var parameters = new Dictionary<string, string>
            {
                ["component_uuid"] = componentUuid
            };
            transactionLog = Get("status", parameters).Result;

            var parser = new StatusInfoParser();
            return parser.Parse(transactionLog.Response.Content);
        }

        private async Task<Transaction> Get(string command, Dictionary<string, string> parameters = null)
        {
            var uri = CreateUri(command);
            if (parameters != null && parameters.Any())
            {
                var query = new FormUrlEncodedContent(parameters);
                uri = string.Format("{0}?{1}", uri, query.ReadAsStringAsync().Result);
            }

            var transaction = new HttpTransaction(HttpMethod.Get, uri, null);
            return await Execute(transaction).ConfigureAwait(false);
        }

        /// <summary>
        /// Transaction subtype that also remembers the HTTP method so Execute can choose GET or
        /// POST; its base Request.Command holds the full URI and Request.Content the body, which is
        /// null for GET.
        /// </summary>
        private class HttpTransaction : Transaction
        {
            public HttpMethod Method { get; private set; }
            public HttpTransaction(HttpMethod method, string uri, string body) : base(uri, body)
            {
                Method = method;
            }

            public void Update(HttpStatusCode? statusCode, string message)
            {
                // Only 200 counts as success, so 201 or 204 are logged as failures; a null status,
                // used for exceptions, is never success.
                Succeeded = statusCode == HttpStatusCode.OK;

                string result = message.TrimEnd();
                if (Succeeded)
                    Response.Content = result;
                else
                    ErrorMessage = statusCode.HasValue ? statusCode.ToString() + Environment.NewLine + result : result;
            }
        }

        private async Task<Transaction> Post<T>(string command, T request) where T : Request
        {
            var uri = CreateUri(command);

            var parser = new Parser<T>();
            var body = parser.Stringify(request);

            var transaction = new HttpTransaction(HttpMethod.Post, uri, body);
            return await Execute(transaction).ConfigureAwait(false);
        }

        private async Task<Transaction> Execute(HttpTransaction transaction)
        {
            try
            {
                var httpClient = GetHttpClient(_requestTimeOutSecByUserInput);

                // Retry処理を追加
                var retryCount = 0;
                HttpResponseMessage res;
                string resContentString;
                while (true)
                {
                    if (transaction.Method == HttpMethod.Get)
                    {
                        res = await httpClient.GetAsync(transaction.Request.Command).ConfigureAwait(false);
                    }
                    else if (transaction.Method == HttpMethod.Post)
                    {
                        // A fresh StringContent is built on each pass so each attempt sends its
                        // own body instance.
                        var data = new StringContent(transaction.Request.Content, Encoding.UTF8, "application/json");
                        res = await httpClient.PostAsync(transaction.Request.Command, data).ConfigureAwait(false);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }

                    resContentString = await res.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // Example with retryLimit 1 and a 60 s interval: a first 503 bumps retryCount
                    // to 1, sleeps 60 s and resends; a second 503 fails the retryCount <
                    // _retryLimit test, so the loop ends and that 503 is recorded.
                    if (RetryStatusCodes.Contains(res.StatusCode) && retryCount < _retryLimit)
                    {
                        retryCount++;
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(_retryIntervalSec));
                    }
                    else
                    {
                        break;
                    }
                }
                transaction.Update(res.StatusCode, resContentString);
            }
            catch (Exception exception)
            {
                transaction.Update(null, exception.Message);
            }

            return transaction;
        }

        private string CreateUri(string command)
        {
            var scheme = IsTls ? "https" : "http";
            return $"{scheme}://{_host}:{_port}/{command}";
        }

        private class StringParser : Parser<string>
        {
            public StringParser() { }
        }

        private class OutputFileResultParser : Parser<OutputFileResult>
        {
            public OutputFileResultParser() { }
        }

        private class StaticInfoParser : Parser<StaticInfo>
        {
            public StaticInfoParser() { }
        }

        private class StatusInfoParser : Parser<StatusInfo>
        {
            public StatusInfoParser() { }
        }
    }
}
