/*
 * Sets up a log4net rolling file appender once, in the static constructor, and writes one file per
 * day into the configured folder or a Log folder beside the executable. Each Info call first runs
 * CleanOldFiles, which deletes stale .log files at most once per calendar day, and then writes the
 * message. The root level comes from Parameter.LogLevel, used as an index into a fixed array of
 * levels, so messages below that level are dropped.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace AppCenter.Log
{
    /// <summary>
    /// 日志帮助类：按天写入 Parameter.LogFilePath（缺省为程序目录下的 Log），
    /// 只记录不低于 Parameter.LogLevel 的日志，超过 Parameter.LogFileExistDay 天的日志文件会被删除。
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog log;
        private static readonly string logDir;
        private static DateTime lastClean = DateTime.MinValue;

        static LogHelper()
        {
            // A null or empty setting falls back to a Log folder in the application base
            // directory.
            logDir = string.IsNullOrEmpty(Parameter.LogFilePath)
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log")
                : Parameter.LogFilePath;

            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            // File is the directory plus a separator and StaticLogFileName is false, so the date
            // pattern supplies the whole file name, which is just the day followed by .log.
            // MinimalLock opens the file only for each write, so other processes can read or
            // delete it between writes.
            RollingFileAppender appender = new RollingFileAppender
            {
                File = logDir + Path.DirectorySeparatorChar,
                AppendToFile = true,
                StaticLogFileName = false,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "yyyy-MM-dd'.log'",
                Encoding = System.Text.Encoding.UTF8,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();

            Hierarchy repository = (Hierarchy)LogManager.GetRepository(typeof(LogHelper).Assembly);
            BasicConfigurator.Configure(repository, appender);
            Level[] levels = { Level.Debug, Level.Info, Level.Warn, Level.Error, Level.Fatal };
            // The enum's integer value indexes the array, so 0 gives Debug and 4 gives Fatal. A
            // value outside 0 to 4 throws IndexOutOfRangeException inside the static constructor.
            repository.Root.Level = levels[(int)Parameter.LogLevel];
            log = LogManager.GetLogger(typeof(LogHelper));
        }

        public static void Info(string message)
        {
            CleanOldFiles();
            log.Info(message);
        }

        /// <summary>
        /// 每天最多清理一次，保留天数为 0 时不清理。
        /// </summary>
        private static void CleanOldFiles()
        {
            // Comparing against DateTime.Today means only the first Info call of each day scans
            // the directory.
            if (lastClean == DateTime.Today || Parameter.LogFileExistDay <= 0)
            {
                return;
            }
            // This is set before the scan, so a scan that fails is not retried until the next day.
            lastClean = DateTime.Today;
            try
            {
                foreach (string file in Directory.GetFiles(logDir, "*.log"))
                {
                    // Retention counts from midnight: with LogFileExistDay 7, any file last
                    // written before the start of the day seven days ago is deleted.
                    if (File.GetLastWriteTime(file) < DateTime.Today.AddDays(-Parameter.LogFileExistDay))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                // This writes straight through log4net instead of Info, so the failure cannot
                // re-enter the cleanup.
                log.Error("清理日志失败：" + ex.Message);
            }
        }
    }
}
