/*
 * Gathers the arguments of one enqueue call into an object that HttpProxy.Enqueue turns into a
 * JSON body through Parser<EnqueueInfo>, using the snake_case names set by JsonProperty. The
 * service ID and CAD version go into a nested ServiceIdentifier. The dictionaries and the
 * sub-process array keep empty defaults unless a non-null value is passed, so the body carries {}
 * or [] for them instead of null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaldaRen
{
    /// <summary>
    /// EnqueueInfoクラスは、エンキューコマンドに渡す一連の引数をまとめて格納した通信データ列転写クラスです。
    /// </summary>
    public class EnqueueInfo : Request
    {
        /// <summary>
        /// EnqueueInfoクラスのコンストラクタです。
        /// </summary>
        /// <param name="serviceId">サービスID</param>
        /// <param name="cadVersion">Solverの場合、指定する必要はありません。</param>
        /// <param name="workDir">ファイルを立ち上げるワーキングディレクトリ</param>
        /// <param name="parameters">実行ファイルに与えるパラメータ。キー：パラメータ名、値：パラメータ値 </param>
        /// <param name="environmentVariables">環境変数。キー：環境変数の名前、値：環境変数の値 </param>
        /// <param name="subProcessList">SubProcessの配列です。Merc用パラメータを属するSubProcess一覧へ設定します。
        /// subProcess.Nameには、連コマの番号を文字列で指定してください。</param>
        /// <param name="executionTimeout">プロセスの活動的な状態(ACTIVE状態）の実行監視タイムアウトの値を秒数で指定する。</param>
        /// <param name="licenseTimeout">サーバ側で割り当てたライセンスを使い終わり返納するまでの時間を秒単位で指定します。</param>
        public EnqueueInfo(string serviceId, string cadVersion, string workDir, Dictionary<string, string> parameters, Dictionary<string, string> environmentVariables, SubProcess[] subProcessList, int executionTimeout, string licenseTimeout = null)
        {
            // Always creates a new identifier, so a null cadVersion yields "cad_version": null
            // inside "service_identifier".
            ServiceIdentifier = new ServiceIdentifier(serviceId, cadVersion);
            Workdir = workDir;
            // A null argument leaves the initializer's empty dictionary in place; a passed
            // dictionary is stored by reference, so later changes by the caller show up in the
            // serialized body.
            if (parameters != null)
            {
                ParameterSet = parameters;
            }
            if (environmentVariables != null)
            {
                EnvironmentVariable = environmentVariables;
            }
            if (subProcessList != null)
            {
                SubProcessList = subProcessList;
            }
            // Stored as given with no range check; 0 or a negative number is sent unchanged as
            // "execution_timeout".
            ExecutionTimeout = executionTimeout;
            // The optional string defaults to null, and Newtonsoft.Json's default settings then
            // write "license_timeout": null into the body.
            LicenseTimeout = licenseTimeout;
        }

        /// <summary>
        /// サービスIDをもつServiceIdentifierオブジェクト
        /// </summary>
        [JsonProperty("service_identifier")]
        public ServiceIdentifier ServiceIdentifier { get; set; }

        /// <summary>
        /// ファイルを立ち上げるワーキングディレクトリ
        /// </summary>
        [JsonProperty("workdir")]
        public string Workdir { get; set; }

        /// <summary>
        /// execution_timeout -- プロセスの状態(ACTIVE状態)が、指定した時間を超過して実行された際に、プロセスを強制的に終了させる時間を秒単位で指定します。
        /// </summary>
        [JsonProperty("execution_timeout")]
        public int ExecutionTimeout { get; set; }

        /// <summary>
        /// license timeout -- サーバ側で割り当てたライセンスを使い終わり返納するまでの時間を秒単位で指定します。
        /// </summary>
        [JsonProperty("license_timeout")]
        public string LicenseTimeout { get; set; }

        /// <summary>
        /// 実行ファイルに与えるパラメータ。
        /// キー：パラメータ名、値：パラメータ値
        /// </summary>
        [JsonProperty("parameter_set")]
        public Dictionary<string, string> ParameterSet { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 環境変数。キー：環境変数の名前、値：環境変数の値
        /// </summary>
        [JsonProperty("environment_variable")]
        public Dictionary<string, string> EnvironmentVariable { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 実行対象プロセス毎のパラメータ。配列インデックス0：先頭実行ファイルのパラメータ群
        /// </summary>
        [JsonProperty("sub_process_list")]
        public SubProcess[] SubProcessList { get; set; } = new SubProcess[] { };
    }
}
