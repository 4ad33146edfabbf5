namespace TaldaRen
{
    /// <summary>
    /// Enq-Command API (Provider)に対してHTTPリクエストを発行することでキュー操作を行います。
    /// </summary>
    public interface IProvider
    {
        /// <summary>
        /// deleteComponentコマンドに該当する関数です。
        /// </summary>
        /// <param name="componentUuid">コンポーネントのUUID</param>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>正常に行かなければFalseを返し、成功すればTrueを返します</returns>
        bool DeleteComponent(string componentUuid, out Transaction transactionLog);
        /// <summary>
        /// enqueueコマンドに該当する関数です。
        /// </summary>
        /// <param name="enqueueInfo">enqueueに引き渡すパラメータが格納されたクラスのインスタンス</param>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>受理したコンポーネントのIDを返します</returns>
        string Enqueue(EnqueueInfo enqueueInfo, out Transaction transactionLog);
        /// <summary>
        /// terminateコマンドに該当する関数です。
        /// </summary>
        /// <param name="componentUuids">強制終了させたいコンポーネントのUUIDの配列</param>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>正常に行かなければFalseを返し、成功すればTrueを返します</returns>
        bool Terminate(string[] componentUuids, out Transaction transactionLog);
        /// <summary>
        /// outputFileResultコマンドに該当する関数です。
        /// </summary>
        /// <param name="componentUuid">結果ファイルの有効パスを確認したいコンポーネントのUUID</param>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>出力ファイルのパス情報が格納されたインスタンス</returns>
        OutputFileResult OutputFileResult(string componentUuid, out Transaction transactionLog);
        /// <summary>
        /// 生死確認の関数です。運用で利用してください
        /// </summary>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>サーバが応答すればtrueを返します</returns>
        bool Ping(out Transaction transactionLog);
        /// <summary>
        /// protocolVersionコマンドに該当する関数です。運用で利用してください
        /// </summary>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>シミングマネージャのファイアウォール内部アプリが提供するプロトコルのバージョンを返します</returns>
        int ProtocolVersion(out Transaction transactionLog);
        /// <summary>
        /// queueSizeコマンドに該当する関数です。運用で利用してください
        /// </summary>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>シミングマネージャが運用中のバックアップ型のキューの管理するコンポーネントの数</returns>
        int QueueSize(out Transaction transactionLog);
        /// <summary>
        /// staticInfoコマンドに該当する関数です。運用で利用してください
        /// </summary>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>ラベル情報やサービスの一覧などが格納されたインスタンス</returns>
        StaticInfo StaticInfo(out Transaction transactionLog);
        /// <summary>
        /// fetchWorkコマンドに該当する関数です。
        /// </summary>
        /// <param name="componentUuid">状態遷移を確認したいコンポーネントのUUID</param>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>リクエストが成功すればTrueを返します。</returns>
        bool FetchWork(string componentUuid, out Transaction transactionLog);
        /// <summary>
        /// statusコマンドに該当する関数です。
        /// </summary>
        /// <param name="componentUuid">状態を確認したいコンポーネントのUUID</param>
        /// <param name="transactionLog">プロキシからの生の返り値</param>
        /// <returns>ステータスが格納されたクラスのインスタンス</returns>
        StatusInfo Status(string componentUuid, out Transaction transactionLog);
    }
}
