/*
 * Collects log lines in memory and writes them to the log file in batches through the inherited
 * WriteToFile, one newline-joined block per flush. Log adds a timestamped line and flushes once
 * the queue reaches bufferRecordsCount. Dispose and the finalizer flush whatever is left, and a
 * flag makes later disposal calls do nothing.
 */
using System;
using System.Collections.Generic;

namespace ModHelper
{
    public class BufferedLogger : HelperDebugLog, IDisposable
    {
        protected readonly Queue<string> queue;
        /// <summary>
        /// Flush threshold. With 10, the tenth queued record triggers the write. With 0 or 1, every
        /// Log call writes at once, since the count after enqueueing is at least 1.
        /// </summary>
        protected readonly int bufferRecordsCount; 
        private bool isDisposed = false;

        public BufferedLogger(string folderPath = null, string logFileName = null, bool isDebug = false,
            int bufferRecordsCount = 10)
            : base(folderPath, logFileName, isDebug)
        {
            this.bufferRecordsCount = bufferRecordsCount;
            queue = new Queue<string>();
        }

        public BufferedLogger(int bufferRecordsCount, string path = "interactive_mod_log.txt", bool isDebug = false)
            : this(UtilitySettings.BaseFolder, path, isDebug, bufferRecordsCount)
        {
        }

        /// <summary>
        /// Without isNeedClearQueue the queue keeps its records, and a later flush writes them
        /// again; the default clears it.
        /// </summary>
        public virtual void Flush(bool isNeedClearQueue = true)
        {
            if (queue.Count == 0) {
                return;
            }

            WriteToFile(string.Join("\n", queue.ToArray()));

            if (isNeedClearQueue) {
                queue.Clear();
            }
        }

        public override void Log(object obj)
        {
            // Null objects add nothing, and neither does any call while isLogFile is false.
            if (obj == null || !isLogFile) {
                return;
            }
            queue.Enqueue($"{LogTime} {obj}");
            if (queue.Count >= bufferRecordsCount) {
                Flush(true);
            }
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposed) {
                return;
            }
            // The flag is set before flushing, so a second Dispose call returns at once and the
            // queue is written only once.
            isDisposed = true;

            if (queue.Count > 0) {
                Flush(true);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BufferedLogger()
        {
            Dispose(false);
        }
    }
}
