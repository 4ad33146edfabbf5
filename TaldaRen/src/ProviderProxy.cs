namespace TaldaRen
{
    /// <summary>
    /// HttpProxyのインスタンス生成を簡潔に書くためのヘルパークラスです
    /// </summary>
    public static class ProviderProxy
    {
        /// <summary>
        /// プロトコルの種類
        /// </summary>
        public enum Protocol
        {
            /// <summary>
            /// http
            /// </summary>
            Http,
            /// <summary>
            /// https
            /// </summary>
            Https,
        }

        /// <summary>
        /// ホスト名、プロトコルを指定してHttpProxyの代理クラスを作成します
        /// </summary>
        /// <param name="host">ホスト名</param>
        /// <param name="port">ポート番号</param>
        /// <param name="protocol">プロトコルの種類(http/https)</param>
        /// <returns>httpプロキシのインスタンス</returns>
        public static IProvider Create(string host, int port, Protocol protocol = Protocol.Http)
        {
            switch (protocol)
            {
                case Protocol.Http:
                    // Http maps to isTls false; other arguments keep the HttpProxy defaults: 60 s
                    // timeout, 1 retry, 60 s interval.
                    return new HttpProxy(host, port, false);
                case Protocol.Https:
                    return new HttpProxy(host, port, true);
                default:
                    // Reached only for values outside the enum, e.g. a cast integer; callers then
                    // get null.
                    return null;
            }
        }
    }
}
