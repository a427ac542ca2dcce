/*
 * Writes timestamped lines to logs\latest.txt under the application base directory, with some
 * methods also echoing to the console. The static constructor runs once before first use. It
 * creates the folder, strips the "latest_" prefix from older files, renames the previous
 * latest.txt after its creation time, and creates a fresh empty latest.txt. Text is passed through
 * ConvertToValidUTF8 before output, and file appends are serialized by logLocker.
 * LimitedLogWithConsole caps repeated messages with per-id counters kept under limitsLocker, and
 * LogDebug and LogDebugWithConsole write only after SetDebugLog(true).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace HelperIO
{
    /// <summary>
    /// don't write a lot of logs while using
    /// </summary>
    public static class HelperLog
    {
        /// <summary>
        /// Serializes the appends made by LogUnsafe, but only within this process.
        /// </summary>
        private static readonly object logLocker = new object();
        /// <summary>
        /// Assigned only in the static constructor. If that fails before the assignment, path stays
        /// null, and each file write throws and is swallowed by HelperSafe.Run.
        /// </summary>
        private static readonly string path;

        private static readonly object limitsLocker = new object();
        /// <summary>
        /// Maps each log id to the number of LimitedLogWithConsole calls made with it, including
        /// calls whose message was suppressed.
        /// </summary>
        private static readonly Dictionary<string, int> logLimits = new Dictionary<string, int>();


        public static string LogFolder { get => "logs"; }

        private const string LATEST_FNAME_PREFIX = "latest_";
        private const string LATEST_FNAME = "latest";

        public static string CurrentLogFileName { get; private set; }
        public static string CurrentLogPath { get => path; }

        /// <summary>
        /// All static field initializers, including utf8Encoder declared further down, run before
        /// this body, so LogConsole can already convert text here. path must be set before the two
        /// helpers run, because BackupOldLatestLogFileName reads CurrentLogPath.
        /// </summary>
        static HelperLog()
        {
            try
            {
                // get new path
                string dyr = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogFolder);
                HelperUpdater.CreateDirectory(dyr);
                CurrentLogFileName = LATEST_FNAME + ".txt";
                path = Path.Combine(dyr, CurrentLogFileName);
                // bakcup file removing
                RemoveLatestLogFileNames(dyr);
                BackupOldLatestLogFileName(dyr);
            }
            catch (Exception ex)
            {
                var text = $"HelperLog->ctor error: {ex}";
                LogConsole(text);
            }
        }

        /// <summary>
        /// Off by default; LogDebug and LogDebugWithConsole write nothing until SetDebugLog(true)
        /// is called.
        /// </summary>
        private static bool isDebugLogEnabled = false;
        public static void SetDebugLog(bool enable)
        {
            isDebugLogEnabled = enable;    
        }

        /// <summary>
        /// this code will used at log init
        /// </summary>
        /// <param name="directory"></param>
        private static void RemoveLatestLogFileNames(string directory)
        {
            try
            {
                // now we move all backed files to new place
                var fnames = Directory.GetFiles(directory, "*.txt", SearchOption.TopDirectoryOnly);
                if (fnames == null || fnames.Length == 0)
                {
                    return;
                }
                foreach (var file in fnames)
                {
                    try
                    {
                        var info = new FileInfo(file);
                        string name = info.Name;
                        // For example, "latest_abc.txt" is moved to "abc.txt", with the prefix
                        // matched regardless of case. If the target name already exists, MoveTo
                        // throws, the error goes to the console, and the remaining files are still
                        // processed.
                        if (name.StartsWith(LATEST_FNAME_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // at first we need to cut LATEST_FNAME_PREFIX
                            string backupFName = name.Substring(LATEST_FNAME_PREFIX.Length);
                            info.MoveTo(Path.Combine(directory, backupFName));
                        }
                    }
                    catch (Exception ex)
                    {
                        var text = $"HelperLog->RemoveLatestLogFileNames error: {ex}";
                        LogConsole(text);
                    }
                }
            }
            catch (Exception ex)
            {
                var text = $"HelperLog->RemoveLatestLogFileNames error: {ex}";
                LogConsole(text);
            }
        }

        /// <summary>
        /// this code will used at app init
        /// </summary>
        /// <param name="directory"></param>
        private static void BackupOldLatestLogFileName(string directory) 
        {
            // we need to clean latest txt reference in log folder
            try
            {
                // getting creation time of the latest log file
                var fileInfoLatest = new FileInfo(CurrentLogPath);
                if (fileInfoLatest.Exists == false)
                {
                    return;
                }
                string backupName;
                try 
                {
                    // The name has one-second resolution, so two runs whose log files were created
                    // in the same second map to the same backup name, and the older backup is
                    // deleted below.
                    backupName = $"{fileInfoLatest.CreationTime:yyyy_MM_dd_HH_mm_ss}";
                }
                catch (Exception ex)
                {
                    var text = $"HelperLog->BackupOldLatestLogFileName error: {ex}";
                    LogConsole(text);
                    // The fallback name uses the current time, with a prefix that marks the
                    // failure.
                    backupName = $"getting_create_time_error_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}";
                }
                string backupPath = Path.Combine(directory, backupName + ".txt");
                if (File.Exists(backupPath))
                {
                    // deleting old bakcup file there is a backup alredy
                    File.Delete(backupPath);
                }
                // now renaming the latest log file
                fileInfoLatest.MoveTo(backupPath);
            }
            catch (Exception ex)
            {
                var text = $"HelperLog->BackupOldLatestLogFileName moving error: {ex}";
                LogConsole(text);
            }

            // for new log file we have to create new file
            try
            {
                // This runs even when the move failed. In that case File.Create truncates the old
                // latest.txt to empty.
                FileStream fs = File.Create(path);
                fs.Close();
                // also change it creation code
                var fileInfoNew = new FileInfo(CurrentLogPath);
                // The creation time is set explicitly because the next startup names this file's
                // backup after it.
                fileInfoNew.CreationTime = DateTime.Now;
            }
            catch(Exception ex)
            {
                var text = $"HelperLog->BackupOldLatestLogFileName recreating error: {ex}";
                LogConsole(text);
            }
        }

        public static string ConvertToValidUTF8(string s)
        {
            try
            {
                byte[] bytes = utf8Encoder.GetBytes(s); // converts string (utf-16) to byte arrays.
                return utf8Encoder.GetString(bytes);
            }
            catch(Exception ex)
            {
                var text = $"ConvertToValidUTF8 error: {ex}";
                // Uses LogUnsafe directly rather than Log, so the error text is not fed back into
                // this method.
                HelperSafe.Run(() => { LogUnsafe(text); Console.WriteLine(text); });
            }
            return "encoding_error";
        }


        private static readonly Encoding utf8Encoder = Encoding.GetEncoding("UTF-8",
                                                new EncoderReplacementFallback("_"),
                                                new DecoderReplacementFallback("_"));

        /// <summary>
        /// Opens the file, appends one line and closes it on every call, and lets exceptions
        /// propagate. Every caller in this class wraps it in HelperSafe.Run.
        /// </summary>
        private static void LogUnsafe(string text)
        {
            lock (logLocker)
            {
                using (var writer = new StreamWriter(path, true))
                {
                    // Each line looks like "[14:03:07.125] text", with the time only and no date.
                    writer.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {text}");
                }
            }
        }

        public static void Log(string text)
        {
            // This one-argument overload is the one bound when HelperLog.Log is passed as an
            // Action<string>, as GeneratorMD5 and HelperSafe do.
            HelperSafe.Run(() => LogUnsafe(ConvertToValidUTF8(text)));
        }
        public static void LogWithConsole(string text)
        {
            HelperSafe.Run(() =>
            {
                var validStr = ConvertToValidUTF8(text);
                LogUnsafe(validStr);
                Console.WriteLine(validStr);
            });
        }

        /// <summary>
        /// The exception is formatted with ToString, which includes its type, message and stack
        /// trace.
        /// </summary>
        public static void LogWithConsole(string text, Exception ex)
        {
            HelperSafe.Run(() =>
            {
                var validStr = ConvertToValidUTF8($"{text} ex: {ex}");
                LogUnsafe(validStr);
                Console.WriteLine(validStr);
            });
        }

        /// <summary>
        /// Log with unique log id and limit
        /// after it limits are reached new entries will not be added to log file.
        /// </summary>
        public static void LimitedLogWithConsole(string text, string logId, int limit)
        {
            if(string.IsNullOrEmpty(logId) || limit <= 0)
            {
                return;
            }

            // work with limits
            lock (limitsLocker)
            {
                // Example with limit 2: the first two calls for an id see counts 0 and 1 and are
                // logged, and the third sees 2 and returns. The counter still rises on every call.
                var newLogCount = logLimits.ContainsKey(logId) ? logLimits[logId] : 0;
                logLimits[logId] = newLogCount + 1;
                if (newLogCount >= limit)
                {
                    return;
                }
            }
            // The write happens after limitsLocker is released.
            LogWithConsole(text); 
        }

        public static void Log(string text, Action<string> err = null)
        {
            // Write failures go to err instead of being dropped silently.
            HelperSafe.Run(() => LogUnsafe(ConvertToValidUTF8(text)), err);
        }

        public static void LogDebug(string msg)
        {
            if (isDebugLogEnabled) 
            {
                var validStr = ConvertToValidUTF8(msg);
                // The text is converted here and again inside Log; the second pass leaves already
                // valid text unchanged.
                Log("-----debug msg---> " + validStr);
            }
        }

        public static void LogDebugWithConsole(string msg)
        {
            if (isDebugLogEnabled)
            {
                // The prefix is added before conversion, so the file and the console get the same
                // string.
                var validStr = ConvertToValidUTF8("-----debug msg---> " + msg);
                Log(validStr);
                System.Console.WriteLine(validStr);
            }
        }

        public static void LogDebug(string msg, Action<string> err = null)
        {
            if (isDebugLogEnabled)
            {
                var validStr = ConvertToValidUTF8(msg);
                Log("-----debug msg---> " + validStr, err);
            }
        }

        /// <summary>
        /// Calls are removed at compile time from code built without the DEBUG symbol. Unlike the
        /// other debug methods, it ignores isDebugLogEnabled.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogDebugConsole(string msg)
        {
            Console.WriteLine(ConvertToValidUTF8(msg));
        }

        /// <summary>
        /// Console only; nothing is written to the log file.
        /// </summary>
        public static void LogConsole(string msg)
        {
            Console.WriteLine(ConvertToValidUTF8(msg));
        }

        public static void LogClear(Action<string> err = null)
        {
            HelperSafe.Run(() =>
            {
                // Opening a StreamWriter without append truncates the log file to zero length;
                // nothing is written.
                using (var writer = new StreamWriter(path))
                {
                }
            }, err);
        }
    }
}
