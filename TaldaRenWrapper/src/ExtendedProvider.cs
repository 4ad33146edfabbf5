using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldaRen;

namespace TaldaRenWrapper
{
    /// <summary>
    /// Wraps one TaldaRen IProvider: every public method forwards to it and hands back the
    /// Transaction it fills, and only OutputTopFilePath and CopyResultTo add logic of their own on
    /// top of OutputFileResult.
    /// </summary>
    public class ExtendedProvider
    {
        /// <summary>
        /// Set once in the constructor and used by every public method, so each call on an instance
        /// goes to the same host and port.
        /// </summary>
        private IProvider _provider;

        public ExtendedProvider(string host, int port)
        {
            _provider = TaldaRen.ProviderProxy.Create(host, port);
        }

        public bool DeleteComponent(string componentUuid, out TaldaRen.Transaction transactionLog)
        {
            return _provider.DeleteComponent(componentUuid, out transactionLog);
        }

        public string Enqueue(TaldaRen.EnqueueInfo enqueueInfo, out TaldaRen.Transaction transactionLog)
        {
            return _provider.Enqueue(enqueueInfo, out transactionLog);
        }

        /// <summary>
        /// Cancel is a pass-through to Terminate with the same UUID array, returning its result
        /// unchanged.
        /// </summary>
        public bool Cancel(string[] componentUuids, out TaldaRen.Transaction transactionLog)
        {
            return _provider.Terminate(componentUuids, out transactionLog);
        }

        /// <summary>
        /// 成果物取得のパスを返す
        /// </summary>
        /// <param name="componentUuid"></param>
        /// <param name="topFilePath"></param>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public bool OutputTopFilePath(string componentUuid, out string topFilePath, out TaldaRen.Transaction transactionLog)
        {
            // A null result from OutputFileResult is the failure case: the return value becomes
            // false and topFilePath null.
            var retVal = _provider.OutputFileResult(componentUuid, out transactionLog);
            // Takes the first value of KeyToMainFilePath in enumeration order; a non-null result
            // with no main files still returns true with topFilePath null.
            topFilePath = retVal?.KeyToMainFilePath?.Values?.FirstOrDefault();
            return retVal != null;
        }

        public bool FetchWork(string componentUuid, out TaldaRen.Transaction transactionLog)
        {
            return _provider.FetchWork(componentUuid, out transactionLog);
        }

        /// <summary>
        /// Carries one file's copy request; an empty SourceRoot makes the copy land flat in
        /// DestinationRoot.
        /// </summary>
        private class CopyFileOptions
        {
            public string SourceRoot { get; set; }
            public string SourcePath { get; set; }
            public string DestinationRoot { get; set; }
        }

        /// <summary>
        /// コピー対象かどうか
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns></returns>
        private static bool IsCopyTarget(string filePath)
        {
            // False for a null or empty path, a ".void" extension in any letter case, or a file
            // that does not exist.
            return !(string.IsNullOrEmpty(filePath)
                    || Path.GetExtension(filePath).ToLower() == ".void" // VOIDファイルを除外(voidファイル以外をコピーする)
                    || !File.Exists(filePath));
        }

        /// <summary>
        /// ディレクトリを維持してファイルコピーを行う
        /// </summary>
        /// <param name="option"></param>
        private static bool CopyFileWithDirectory(CopyFileOptions option)
        {
            try
            {
                // コピー対象外であればスキップ
                if (!IsCopyTarget(option.SourcePath))
                {
                    // Skipped files count as success, so they never make CopyResultTo report
                    // failure.
                    return true;
                }

                // コピー先ファイルパスを算出
                var destinationFile = Path.Combine(option.DestinationRoot, Path.GetFileName(option.SourcePath));
                // The flat name is the default; it is replaced only when the source lies under
                // SourceRoot, e.g. root C:\out\job, source C:\out\job\sub\a.txt, destination
                // D:\dst gives D:\dst\sub\a.txt, while C:\other\b.txt gives D:\dst\b.txt.
                if (!string.IsNullOrEmpty(option.SourceRoot) && GetRelativePath(option.SourceRoot, option.SourcePath, out var relative))
                {
                    destinationFile = Path.Combine(option.DestinationRoot, relative);
                }
                var destinationDir = Path.GetDirectoryName(destinationFile);
                // Creates any missing subdirectory first, because File.Copy does not create it; an
                // existing file at the destination is overwritten.
                if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }

                // ファイルコピー
                File.Copy(option.SourcePath, destinationFile, true);
            }
            catch
            {
                // Any exception, including a UriFormatException from GetRelativePath, is turned
                // into false instead of being thrown.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 相対パスを算出
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="relativePath"></param>
        private static bool GetRelativePath(string basePath, string targetPath, out string relativePath)
        {
            // Stays null whenever the method returns false.
            relativePath = null;

            // Ensure the base path ends with a directory separator
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // Without the trailing separator Uri treats the last segment as a file, so the
                // relative result would start with that folder's name, e.g. "job/sub/a.txt"
                // instead of "sub/a.txt".
                basePath += Path.DirectorySeparatorChar;
            }

            // Create Uri objects for both paths
            var baseUri = new Uri(basePath, UriKind.Absolute);
            // Both paths must be absolute; a relative path throws here and the caller catches it.
            var targetUri = new Uri(targetPath, UriKind.Absolute);

            // If the target path is not relative to the base path, return false
            if (!baseUri.IsBaseOf(targetUri))
            {
                return false;
            }

            // Get the relative URI
            var relativeUri = baseUri.MakeRelativeUri(targetUri);
            // MakeRelativeUri returns forward slashes with escapes such as %20 for a space, so the
            // string is unescaped and given the platform separator.
            relativePath = Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', Path.DirectorySeparatorChar);
            return true;
        }

        /// <summary>
        /// 出力結果のコピー
        /// </summary>
        /// <param name="componentUuid"></param>
        /// <param name="to"></param>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public bool CopyResultTo(string componentUuid, string to, out TaldaRen.Transaction transactionLog)
        {
            // Nothing is copied when there is no result.
            var result = _provider.OutputFileResult(componentUuid, out transactionLog);
            if (result == null)
            {
                return false;
            }

            var ok = true;

            try
            {
                // Stays empty when there are no main files, and then every other file is copied
                // flat by its file name.
                var sourceRoot = "";
                var destinationRoot = Path.GetFullPath(to);

                // 主要ファイルをコピー
                var mainFiles = result.KeyToMainFilePath?.Values?.Select(path => Path.GetFullPath(path)).ToArray();
                // The first main file's directory becomes the root for all copies, so files under
                // it keep their layout and files elsewhere go flat, where equal names overwrite
                // each other.
                if (mainFiles != null && mainFiles.Length > 0)
                {
                    // 主成果物でディレクトリを算出
                    sourceRoot = Path.GetDirectoryName(mainFiles[0]);

                    // 主成果物を出力先にコピー
                    foreach (var mainFile in mainFiles)
                    {
                        // A failed file only clears ok; the loop goes on so the remaining files
                        // are still tried.
                        if (!CopyFileWithDirectory(new CopyFileOptions() { SourceRoot = sourceRoot, SourcePath = mainFile, DestinationRoot = destinationRoot }))
                        {
                            ok = false;
                        }
                    }
                }

                // 副成果物をコピー
                foreach (var otherFileGroup in result.KeyToOtherFilePath?.Values ?? Enumerable.Empty<List<string>>())
                {
                    // 副成果物を出力先にコピー
                    foreach (var otherFile in otherFileGroup.Select(path => Path.GetFullPath(path)))
                    {
                        // Other files come as lists grouped under keys, and each list is copied
                        // against the same root as the main files.
                        if (!CopyFileWithDirectory(new CopyFileOptions() { SourceRoot = sourceRoot, SourcePath = otherFile, DestinationRoot = destinationRoot }))
                        {
                            ok = false;
                        }
                    }
                }
            }
            catch
            {
                // An exception outside the per-file copies, such as an invalid target for
                // GetFullPath, returns false at once and ends any remaining copies.
                return false;
            }
            // True only when every file was copied or skipped.
            return ok;
        }

        /// <summary>
        /// Ping
        /// </summary>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public bool Connect(out TaldaRen.Transaction transactionLog)
        {
            // Connect does no more than Ping, so no connection state is kept in this class.
            return _provider.Ping(out transactionLog);
        }

        /// <summary>
        /// プロトコルバージョン
        /// </summary>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public int ProtocolVersion(out TaldaRen.Transaction transactionLog)
        {
            return _provider.ProtocolVersion(out transactionLog);
        }

        /// <summary>
        /// 実行キュー数
        /// </summary>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public int QueueSize(out TaldaRen.Transaction transactionLog)
        {
            return _provider.QueueSize(out transactionLog);
        }

        /// <summary>
        /// 解決機静的情報
        /// </summary>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public TaldaRen.StaticInfo StaticInfo(out TaldaRen.Transaction transactionLog)
        {
            return _provider.StaticInfo(out transactionLog);
        }

        /// <summary>
        /// 状態情報
        /// </summary>
        /// <param name="componentUuid"></param>
        /// <param name="transactionLog"></param>
        /// <returns></returns>
        public TaldaRen.StatusInfo Status(string componentUuid, out TaldaRen.Transaction transactionLog)
        {
            // Status is asked for one component by UUID and the StatusInfo is passed back
            // unchanged.
            return _provider.Status(componentUuid, out transactionLog);
        }
    }
}
