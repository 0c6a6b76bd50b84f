/*
 * Writes timestamped log lines to one file per day in a logs folder under the application
 * directory, through one shared instance. getInstance recomputes the day's path, creates the
 * folder or prunes files past the retention period, and records the process and thread ids stamped
 * on each line. The static level is shared by all callers; write compares it with each message's
 * level and appends a line, or prints the message to the console if the file cannot be written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
namespace brarezo
{
    class Logger
    {
        static readonly int DAYS_TO_KEEP = 30;
        /// <summary>
        /// The constructor is private and used only here, so every getInstance caller shares this
        /// one object's path and ids.
        /// </summary>
        static Logger instance = new Logger();
        /// <summary>
        /// Lower numbers are more severe; write keeps a message whose number is at most the
        /// configured level, so NONE (0) drops all and TRACE (4) keeps all.
        /// </summary>
        public enum Level
        {
            ERROR = 1,
            WARNING = 2,
            INFO = 3,
            TRACE = 4,
            NONE = 0
        }
        /// <summary>
        /// Until setLevel is called, only ERROR messages are written.
        /// </summary>
        static Level level = Level.ERROR;
        private string destDir;
        private string filename;
        private string ext;
        private string path;
        private int processId;
        private int threadId;
        private Logger()
        {
            string settingDir = AppDomain.CurrentDomain.BaseDirectory;
            this.destDir = settingDir + @"\logs";
            this.filename = "brarezo_";
            this.ext = ".log";
        }

        /// <summary>
        /// ログファイルの取得
        /// </summary>
        /// <returns>ログファイルインスタンス</returns>
        public static Logger getInstance()
        {
            try
            {
                DateTime now = DateTime.Now;
                // One file per day, e.g. logs\brarezo_20240115.log; the date comes from local
                // time at the moment getInstance is called.
                instance.path = instance.destDir + @"\" + instance.filename + now.ToString("yyyyMMdd") + instance.ext;
                if (!Directory.Exists(instance.destDir))
                {
                    Directory.CreateDirectory(instance.destDir);
                }
                else
                {
                    // Pruning runs only when the folder already existed; a newly created one holds
                    // nothing to prune.
                    instance.deleteOldFiles();
                }
                Process p = Process.GetCurrentProcess();
                instance.processId = p.Id;
                Thread t = Thread.CurrentThread;
                // These are the ids of the most recent getInstance caller, so lines later written
                // from other threads still carry this thread id.
                instance.threadId = t.ManagedThreadId;
            }
            catch (Exception e)
            {
                // Failures go to the Windows event log and the instance is returned anyway.
                EventLog.WriteEntry(Label.SERVICE_NAME, e.Message, EventLogEntryType.Error);
            }

            return instance;
        }

        /// <summary>
        /// ログレベルの取得
        /// </summary>
        /// <returns>ログレベル</returns>
        public static Level getLevel()
        {
            return level;
        }

        /// <summary>
        /// ログレベルの設定
        /// </summary>
        /// <param name="newLevel">ログレベル</param>
        public static void setLevel(Level newLevel)
        {
            level = newLevel;
        }

        /// <summary>
        /// エラー情報をログファイルに書き込む
        /// </summary>
        /// <param name="msg">エラー情報のメッセージ</param>
        public void error(string msg)
        {
            write(msg, Level.ERROR);
        }

        /// <summary>
        /// エラー情報をログファイルに書き込む
        /// </summary>
        /// <param name="e">エラー情報を格納するException</param>
        public void error(Exception e)
        {
            this.write(e.GetType().FullName + " message=" + e.Message + " stacktrace=" + e.StackTrace, Level.ERROR);
        }

        /// <summary>
        /// 警告情報をログファイルに書き込む
        /// </summary>
        /// <param name="msg">警告情報のメッセージ</param>
        public void warn(string msg)
        {
            write(msg, Level.WARNING);
        }

        /// <summary>
        /// 通知情報を出力する
        /// </summary>
        /// <param name="msg">メッセージ</param>
        public void info(string msg)
        {
            write(msg, Level.INFO);
        }

        /// <summary>
        /// 詳細な情報をログファイルに書き込む
        /// </summary>
        /// <param name="msg">詳細な情報のメッセージ</param>
        public void trace(string msg)
        {
            write(msg, Level.TRACE);
        }

        /// <summary>
        /// ログファイルに書き込む
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="level">ログレベル</param>
        private void write(string msg, Level level)
        {
            // Example: at WARNING (2) an INFO (3) message returns here because 2 < 3, while ERROR
            // (1) is written.
            if (Logger.level < level)
            {
                return;
            }
            try
            {
                // Opened in append mode and closed again for each line, so nothing stays buffered.
                using (StreamWriter sw = new StreamWriter(this.path, true, Encoding.UTF8))
                {
                    sw.WriteLine("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + "[" + level.ToString() + "]" + "[PID=" + processId.ToString() + "]" + "[TID=" + threadId.ToString() + "][" + msg + "]");
                }
            }
            catch (Exception)
            {
                Console.WriteLine(msg);
            }
        }

        /// <summary>
        /// 古いログファイルを削除する
        /// </summary>
        private void deleteOldFiles()
        {
            if (string.IsNullOrWhiteSpace(this.destDir) || !Directory.Exists(this.destDir))
            {
                return;
            }

            // Dates in yyyyMMdd form compare correctly as integers because year, month and day
            // have fixed widths in decreasing significance.
            DateTime agingCriteria = DateTime.Now.AddDays(-1 * DAYS_TO_KEEP);
            int agingDateInt = int.Parse(agingCriteria.ToString("yyyyMMdd"));
            int dateStrSize = 8;

            DirectoryInfo di = new System.IO.DirectoryInfo(this.destDir);
            FileInfo[] arrFile = di.GetFiles();

            foreach (FileInfo fileInfo in arrFile)
            {
                string name = fileInfo.Name;

                // Names need the prefix plus eight date digits plus the extension, at least 20
                // characters for brarezo_ and .log; the extension itself is not checked.
                if (!name.StartsWith(this.filename)
                    || name.Length < this.filename.Length + dateStrSize + this.ext.Length)
                {
                    continue;
                }

                int itemDateInt;
                if (!int.TryParse(name.Substring(this.filename.Length, dateStrSize), out itemDateInt))
                {
                    continue;
                }
                // Files dated on the cutoff day or later are kept; only strictly older ones are
                // deleted.
                if (itemDateInt >= agingDateInt)
                {
                    continue;
                }
                fileInfo.Delete();
            }
        }
    }
}
