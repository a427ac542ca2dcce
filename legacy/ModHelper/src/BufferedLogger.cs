namespace ModHelper
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	// Logger that buffers records and writes them to a file when the buffer is full or on finalization
	public class BufferedLogger : HelperDebugLog
	{
		/// <summary>
		/// Lines waiting to be written. Each flush appends them to the file as one block.
		/// </summary>
		protected readonly Queue<string> queue;
		protected readonly int bufferRecordsCount;

		public BufferedLogger(int bufferRecordsCount = 10, string path = "interactive_mod_log.txt", bool isDebug = false) : base(path, isDebug)
		{
			this.bufferRecordsCount = bufferRecordsCount;
			queue = new Queue<string>();
		}

		protected virtual void WriteToFile(string s)
		{
			using (StreamWriter sw = new StreamWriter(path, true, Encoding.UTF8))
			{
				sw.WriteLine(s);
			}
		}

		/// <summary>
		/// With false the queue is kept, so the same lines would be written again by a later
		/// flush; the default clears it.
		/// </summary>
		public virtual void Flush(bool isNeedClearQueue = true)
		{
			// A null queue skips this early return, and the following line would then throw.
			if (queue?.Count == 0)
			{
				return;
			}

			WriteToFile(string.Join("\n", queue.ToArray()));

			if (isNeedClearQueue)
			{
				queue.Clear();
			}
		}

		public override void LogDebugError(object obj)
		{
			Log($"error {obj}");
		}
		public override void LogDebugInfo(object obj)
		{
			Log($"info {obj}");
		}

		public override void LogDebugWarning(object obj)
		{
			Log($"warning {obj}");
		}

		public override void Log(object obj)
		{
			if (obj == null)
			{
				return;
			}

			queue.Enqueue($"{DateTime.Now:h:mm:ss} {obj}");

			// Example: with a buffer of 10, the tenth line triggers a write and the queue is
			// emptied.
			if (queue.Count >= bufferRecordsCount)
			{
				Flush(true);
			}
		}

		~BufferedLogger()
		{
			// Lines still queued when the logger is finalized are written here. Lines are lost if
			// the finalizer never runs.
			if (queue?.Count > 0)
			{
				Flush();
			}
		}
	}
}
