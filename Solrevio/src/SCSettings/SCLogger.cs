/*
 * Appends exceptions, one line each, to the current application's log file through one shared
 * instance. The line is built before taking the lock. The lock only serializes folder creation and
 * the append among threads of this process.
 */
using System;
using System.IO;

namespace SCSettings
{
    /// <summary>
    /// アプリケーションのログファイル（ログフォルダの&lt;アプリケーション名&gt;.log）に書き込む
    /// </summary>
    public class SCLogger
    {
        /// <summary>
        /// Created eagerly; the private constructor makes this the only instance.
        /// </summary>
        private static readonly SCLogger _instance = new SCLogger();
        private readonly object _lock = new object();

        private SCLogger() { }

        public static SCLogger GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// 例外を日時付きの1行で追記する
        /// </summary>
        public void Error(Exception exception)
        {
            var dir = UserSettings.GetLogDirectory();
            // Newlines in the message become spaces, so each error stays a single line of local
            // time, ERROR, the exception type name and the message.
            var line = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} ERROR {1}: {2}{3}", DateTime.Now, exception.GetType().Name, exception.Message.Replace(Environment.NewLine, " "), Environment.NewLine);
            lock (_lock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, UserSettings.GetApplicationName() + ".log"), line);
            }
        }
    }
}
