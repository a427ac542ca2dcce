/*
 * Writes timestamped, level-prefixed text lines to one log file and can truncate that file; a
 * wrapper caps how many messages reach another logger. FileLogger builds each line as time, then
 * prefix, then message, and opens the file in append mode for every write. A missing directory
 * leaves the path null, which turns writing and clearing into no-ops. WrapperLimitedLog spends one
 * unit of a single budget per forwarded message across all levels, drops messages once it is
 * spent, and UpdateLimit refills it.
 */
using System;
using System.IO;
using System.Text;
using ModHelper.Interfaces;

namespace ModHelper.Loggers
{
    public class FileLogger: ILogger
    {
        protected const string NULL_INPUT_TEXT = "null input";
        protected const string BASE_LOG_FNAME = "interactive_mod_log.txt";
        protected readonly string path;

        public bool enableDebugLog = false;
        public Action<Exception> onLogWriteError = null;

        public FileLogger(string logDir, string logFname = BASE_LOG_FNAME)
        {
            // An empty logDir combines to just the file name, resolved against the current
            // directory; any other directory must already exist or path stays null.
            if (logDir == "" || Directory.Exists(logDir))
                path = Path.Combine(logDir, logFname);
        }

        protected virtual void WriteToFile(string s)
        {
            if (path == null)
                return;
            try
            {
                // The append flag keeps earlier lines; write failures go to onLogWriteError when
                // it is set and are otherwise dropped.
                using (var sw = new StreamWriter(path, true, Encoding.UTF8))
                {
                    sw.WriteLine(s);
                }
            }
            catch (Exception ex)
            {
                if (onLogWriteError != null)
                    onLogWriteError(ex);
            }
        }


        protected virtual string LogTime
        {
            get
            {
                // A 12-hour clock hour with no AM/PM mark, for example 3:07:09:042.
                return DateTime.Now.ToString("h:mm:ss:fff");
            }
        }

        public virtual void Log(object obj)
        {
            WriteToFile(string.Format("{0} {1}", LogTime, obj));
        }

        protected virtual void LogWithPrefix(object obj, string prefix)
        {
            // Log adds the time in front, so LogInfo("ready") gives "3:07:09:042 [INFO] ready".
            Log(string.Format("{0} {1}", prefix, obj));
        }

        public virtual void LogDebug(object obj)
        {
            if (enableDebugLog)
                this.LogWithPrefix(obj, "[DEBUG]");
        }

        public virtual void LogInfo(object obj)
        {
            this.LogWithPrefix(obj, "[INFO]");
        }

        public virtual void LogWarn(object obj)
        {
            LogWithPrefix(obj, "[WARN]");
        }

        public virtual void LogError(object obj)
        {
            LogWithPrefix(obj, "[ERROR]");
        }

        public virtual void LogWarning(object obj) => LogWarn(obj);

        public virtual void LogClear() => ClearLog(null);

        public virtual void ClearLog(Action<string> onError)
        {
            if (path == null)
                return;
            try
            {
                // Opening without append truncates the file to zero length.
                using (StreamWriter writer = new StreamWriter(this.path)) { }
            }
            catch (Exception ex)
            {
                if (onError != null)
                    onError(string.Format("FileLogger->ClearLog error: {0}", ex));
            }
        }

        public virtual void ClearLogBySize(int fileSizeInBytes, Action<string> onError)
        {
            try
            {
                var fileInfo = new FileInfo(path);
                // The test is strictly larger, so with a limit of 1000 a 1000-byte file is kept; a
                // null path makes FileInfo throw, which reaches onError through the catch.
                if (fileInfo.Exists && fileInfo.Length > fileSizeInBytes)
                    ClearLog(onError);
            }
            catch (Exception ex)
            {
                if (onError != null)
                    onError(string.Format("FileLogger->ClearLogBySize error: {0}", ex));
            }
        }
    }

    public class WrapperLimitedLog: ILogger
    {
        protected readonly ILogger logger;
        protected int messagesLimit;
        public bool enableDebugLog = false;

        public WrapperLimitedLog(ILogger logger, int messagesLimit)
        {
            this.logger = logger;
            this.messagesLimit = messagesLimit;
        }

        public virtual void Log(object obj)
        {
            // Every level shares this budget, so with a limit of 3 an info, a warn and an error
            // use it up and later calls of any level are dropped; a limit of zero or less drops
            // everything.
            if (messagesLimit > 0)
            {
                --messagesLimit;
                logger.Log(obj);
            }
        }

        public virtual void LogDebug(object obj)
        {
            // A debug message turned off here costs no budget, but one passed on costs a unit even
            // if the inner logger then filters it.
            if (enableDebugLog == false)
                return;
            if (messagesLimit > 0)
            {
                --messagesLimit;
                logger.LogDebug(obj);
            }
        }

        public virtual void LogInfo(object obj)
        {
            if (messagesLimit > 0)
            {
                --messagesLimit;
                logger.LogInfo(obj);
            }
        }

        public virtual void LogWarn(object obj)
        {
            if (messagesLimit > 0)
            {
                --messagesLimit;
                logger.LogWarn(obj);
            }
        }

        public virtual void LogError(object obj)
        {

            if (messagesLimit > 0)
            {
                --messagesLimit;
                logger.LogError(obj);
            }
        }
        /// <summary>
        /// Clearing is forwarded without touching the budget.
        /// </summary>
        public virtual void ClearLog(Action<string> onError)
        {
            logger.ClearLog(onError);
        }

        public virtual void ClearLogBySize(int fileSizeInBytes, Action<string> onError)
        {
            logger.ClearLogBySize(fileSizeInBytes, onError);
        }

        public virtual void LogWarning(object obj) => LogWarn(obj);

        public virtual void LogClear() => ClearLog(null);

        public virtual void UpdateLimit(int limit)
        {
            messagesLimit = limit;
        }
    }
}
