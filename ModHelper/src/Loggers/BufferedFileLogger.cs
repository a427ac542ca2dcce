/*
 * Buffers timestamped log lines in memory and appends them to the file in batches through the
 * FileLogger write path. Log queues each line and flushes when the queue reaches its size, and
 * Dispose or the finalizer flushes whatever is left, once. Level methods inherited from FileLogger
 * end in the overridden Log, so their lines are buffered too.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace ModHelper.Loggers
{
    public class BufferedFileLogger : FileLogger, IDisposable, IDebugLogger
    {
        protected readonly Queue<string> queue;
        protected readonly int bufferRecordsCount;
        private bool isDisposed = false;

        public BufferedFileLogger(string logDir, string logFname = BASE_LOG_FNAME,
            int bufferRecordsCount=10) : base(logDir, logFname)
        {
            this.bufferRecordsCount = bufferRecordsCount;
            queue = new Queue<string>();
        }

        public override void Log(object obj)
        {
            if (obj == null)
                return;
            // Each line is stamped when queued, not when written; with bufferRecordsCount 10 the
            // tenth call writes all ten, and a size of 1 or less writes every line at once.
            queue.Enqueue(string.Format("{0} {1}", LogTime, obj));
            if (queue.Count >= bufferRecordsCount)
                Flush(true);
        }

        public virtual void Flush(bool clearQueue=true)
        {
            if (queue.Count == 0)
                return;
            
            // Without clearQueue the queue keeps its lines, so a later Flush writes them again;
            // the default clears it.
            base.Log(string.Join("\n", queue.ToArray()));
            if (clearQueue)
                queue.Clear();
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposed)
                return;
            // Set before flushing, so a second Dispose call, or the finalizer after it, writes
            // nothing again.
            isDisposed = true;
            if (queue.Count > 0)
                Flush(clearQueue: true);
        }

        // A file logger has no console: console-only lines are dropped, debug lines are written
        // only with enableDebugLog set.
        public virtual void LogInfoConsoleOnly(object obj) { }
        public virtual void LogWarningConsoleOnly(object obj) { }
        public virtual void LogErrorConsoleOnly(object obj) { }
        public virtual void LogInfoFileOnly(object obj) => LogInfo(obj);
        public virtual void LogWarningFileOnly(object obj) => LogWarn(obj);
        public virtual void LogErrorFileOnly(object obj) => LogError(obj);
        public virtual void LogDebugInfo(object obj) => LogDebug(obj);
        public virtual void LogDebugWarning(object obj) { if (enableDebugLog) LogWarn($"[DEBUG] {obj}"); }
        public virtual void LogDebugError(object obj) { if (enableDebugLog) LogError($"[DEBUG] {obj}"); }

        public void Dispose()
        {
            Dispose(true);
            // The queue is already written, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        ~BufferedFileLogger()
        {
            Dispose(false);
        }
    }
}
