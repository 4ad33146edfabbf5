using System;

namespace Solrevio.Model
{
    /// <summary>
    ///     サービスが指定された場合に起動する デーモン情報
    /// </summary>
    public class SolrevioService
    {
        /// <summary>
        /// Holds the connection details of one daemon that provides a service.
        /// </summary>
        public SolrevioService(string serviceId, string version, string hostName, int port, string label, string type)
        {
            this.ServiceId = serviceId;
            this.Version = version;
            this.HostName = hostName;
            this.Port = port;
            this.Label = label;
            this.Type = type;
        }

        /// <summary>
        ///     サービスID
        /// </summary>
        public string ServiceId { get; set; }

        /// <summary>
        ///     DAEMON プロトコルのバージョン
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        ///     HOSTアドレス
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        ///     PORT番号
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///     ラベル
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        ///     サービス種別
        /// </summary>
        public string Type { get; set; }
    }
}
