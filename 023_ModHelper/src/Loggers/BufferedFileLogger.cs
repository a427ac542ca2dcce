using System;
using System.Collections.Generic;

namespace ModHelper.Loggers
{
    /// <summary>
    /// Holds formatted lines in memory and writes them to the file as one block once
    /// bufferRecordsCount lines are queued.
    /// </summary>
    public class BufferedFileLogger : FileLogger, IDisposable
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
            // The timestamp is taken at enqueue time, so base.Log adds a second, later timestamp
            // in front of the joined block.
            queue.Enqueue(string.Format("{0} {1}", LogTime, obj));
            if (queue.Count >= bufferRecordsCount)
                Flush(true);
        }

        public virtual void Flush(bool clearQueue=false)
        {
            if (queue.Count == 0)
                return;
            
            // Without clearQueue the queue keeps its lines, so a later Flush writes them again.
            base.Log(string.Join("\n", queue.ToArray()));
            if (clearQueue)
                queue.Clear();
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposed)
                return;
            isDisposed = true;
            // Runs from the finalizer too, where the file write still happens.
            if (queue.Count > 0)
                Flush(clearQueue: false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BufferedFileLogger()
        {
            Dispose(false);
        }
    }
}
