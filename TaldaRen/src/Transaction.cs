namespace TaldaRen
{
    /// <summary>
    /// Transactionクラスは、代理クラス経由の通信ログです
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Request
        /// </summary>
        public RequestLog Request { get; internal set; }
        /// <summary>
        /// Response
        /// </summary>
        public ResponseLog Response { get; internal set; }
        /// <summary>
        /// Succeeded
        /// </summary>
        public bool Succeeded { get; internal set; }
        /// <summary>
        /// ErrorMessage
        /// </summary>
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// Transactionのコンストラクタ
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="content">内容</param>
        public Transaction(string command, string content)
        {
            // Response is always created, so callers can read Response.Content without a null
            // check; it stays null on failure.
            Request = new RequestLog(command, content);
            Response = new ResponseLog();
        }

        /// <summary>
        /// 要請ログのクラス
        /// </summary>
        public class RequestLog
        {
            /// <summary>
            /// コマンド
            /// </summary>
            public string Command { get; set; }
            /// <summary>
            /// リクエストの内容
            /// </summary>
            public string Content { get; set; }
            /// <summary>
            /// RequestLogのコンストラクタ
            /// </summary>
            /// <param name="command">コマンド</param>
            /// <param name="content">リクエストの内容</param>
            public RequestLog(string command, string content)
            {
                Command = command;
                Content = content;
            }
        }

        /// <summary>
        /// レスポンスログのクラス
        /// </summary>
        public class ResponseLog
        {
            /// <summary>
            /// レスポンスログのコンストラクタ
            /// </summary>
            public ResponseLog() { }

            /// <summary>
            /// レスポンスの内容
            /// </summary>
            public string Content { get; set; }
        }
    }
}
