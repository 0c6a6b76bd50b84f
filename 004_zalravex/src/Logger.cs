/*
 * Appends timestamped, level-filtered lines to a per-day file in a logs folder under the
 * application base directory, through one shared instance. getInstance must run before writing. It
 * builds the day's path, creates the folder or else prunes old files, and records the process and
 * thread IDs that write stamps on each line. The static level sets the most detailed level that
 * gets written. savePid separately writes the process ID to client.pid in the base directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace zalravex
{
    class Logger
    {
        /// <summary>
        /// Retention window in days that deleteOldFiles uses to compute its cutoff.
        /// </summary>
        private static readonly int DAYS_TO_KEEP = 30;
        /// <summary>
        /// Created eagerly, but its path stays null until the first getInstance call.
        /// </summary>
        private static Logger instance = new Logger();

        private string destDir;
        private string filename;
        private string ext;
        private string path;
        private int processId;
        /// <summary>
        /// Holds the thread ID of the last getInstance caller, not of the thread that later calls
        /// write.
        /// </summary>
        private int threadId;
        /// <summary>
        /// The default ERROR writes only ERROR lines, and NONE (0) writes nothing, since every
        /// message level is at least 1.
        /// </summary>
        private static Level level = Level.ERROR;

        public enum Level
        {
            ERROR = 1,
            WARNING = 2,
            INFO = 3,
            TRACE = 4,
            NONE = 0
        };

        private Logger()
        {
            try
            {
                string basePath = AppDomain.CurrentDomain.BaseDirectory;

                destDir = basePath + @"\logs";
                filename = @"zalravex_";
                ext = @".log";

            }
            catch (Exception ex)
            {
                // Failures here go to the console only, because no log path exists yet.
                System.Console.WriteLine("{0} {1} {2}", Label.SOLUTION_NAME, ex.Message, EventLogEntryType.Error);
            }
        }

        /**
        * 
         * @brief このプロセスIDをclient.pidファイルに保存する。
        */
        public void savePid()
        {
            try
            {
                string basePath = AppDomain.CurrentDomain.BaseDirectory;
                Process thisProc = Process.GetCurrentProcess();
                processId = thisProc.Id;
                using (var sw = new StreamWriter(basePath + @"\client.pid", false, Encoding.UTF8))
                {
                    sw.Write(processId);
                }
            }
            catch (Exception e)
            {
                // If getInstance has not yet set path, this write also fails and the message ends
                // up on the console.
                Logger.instance.error(e.Message);
            }
        }

        /**
        * 
         * @brief Loggerのインスタンスを取得する。
         * @return Loggerのインスタンス
        */
        public static Logger getInstance()
        {
            try
            {
                DateTime dt = DateTime.Now;
                // The path is rebuilt on every call, so once the day changes, lines go to a new
                // file named zalravex_yyyyMMdd.log.
                instance.path = instance.destDir + @"\" + instance.filename + dt.ToString(@"yyyyMMdd") + instance.ext;
                
                if (!Directory.Exists(instance.destDir))
                {
                    Directory.CreateDirectory(instance.destDir);
                }
                else
                {
                    // Pruning runs only when the folder already existed, so a newly created folder
                    // is not scanned.
                    instance.deleteOldFiles();
                }

                Process thisProc = Process.GetCurrentProcess();
                instance.processId = thisProc.Id;

                Thread thisThread = Thread.CurrentThread;
                instance.threadId = thisThread.ManagedThreadId;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("{0} {1} {2}", Label.SOLUTION_NAME, e.Message, EventLogEntryType.Error);
            }
            // The instance is returned even when a step above failed.
            return instance;
        }

        public static Level getLevel()
        {
            return level;
        }

        public static void setLevel(Level newLevel)
        {
            level = newLevel;
        }

        public void error(string msg)
        {
            write(msg, Level.ERROR);
        }
        public void error(Exception e)
        {
            write(e.GetType().FullName + " message=" + e.Message + " stacktrace=" + e.StackTrace, Level.ERROR);
        }

        public void warn(string msg)
        {
            write(msg, Level.WARNING);
        }

        public void info(string msg)
        {
            write(msg, Level.INFO);
        }

        public void trace(string msg)
        {
            write(msg, Level.TRACE);
        }

        private void write(string msg, Level level)
        {
            // Writes only when the message level is at or below the configured one: with INFO (3),
            // WARNING (2) passes and TRACE (4) is dropped.
            if(Logger.level < level)
            {
                return;
            }
            try
            {
                // ファイルに追記するストリームを作成する 
                using (StreamWriter sw = new StreamWriter(path, true, Encoding.UTF8))
                {
                    sw.WriteLine("[" + DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss") + "][" + level.ToString() + "][PID=" + processId.ToString() + "][TID=" + threadId.ToString() + "][" + msg + "]");
                }
            }
            catch (Exception)
            {
                // If the file cannot be opened, the bare message goes to the console without its
                // prefix.
                Console.WriteLine(msg);
            }
        }
        private void deleteOldFiles()
        {
            if (string.IsNullOrWhiteSpace(destDir) || !Directory.Exists(destDir))
            {
                return;
            }

            DateTime d = DateTime.Now.AddDays(DAYS_TO_KEEP * -1);
            // The cutoff is a yyyyMMdd integer, so numeric order matches date order and one
            // less-than comparison is enough.
            int oldDate = int.Parse(d.ToString("yyyyMMdd"));

            int dateDigit = 8;

            DirectoryInfo di = new DirectoryInfo(destDir);

            foreach (FileInfo fi in di.GetFiles())
            {
                string fname = fi.Name;

                // Skips names shorter than prefix plus eight digits plus extension: zalravex_ (9)
                // + 8 + .log (4) = 21 characters.
                if (!fname.StartsWith(filename) || fname.Length < (filename.Length + dateDigit + ext.Length))
                {
                    continue;
                }

                // The eight characters after the prefix must parse as a number. A file stamped 31
                // days ago sorts below the cutoff and is deleted, while one stamped exactly 30
                // days ago equals it and is kept.
                if (int.TryParse(fname.Substring(filename.Length, dateDigit), out int formatDate) && formatDate < oldDate)
                {
                    fi.Delete();
                }
            }
        }
    }
}
