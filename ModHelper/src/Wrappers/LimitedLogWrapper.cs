/*
 * Wraps another debug logger and forwards messages only while a countdown budget lasts. Each
 * forwarded message of any level uses one unit, and once the count reaches zero, further messages
 * are dropped. Clearing calls pass straight through without using the budget, and UpdateLimit
 * resets the remaining count.
 */
using System;
using ModHelper.Interfaces;

namespace ModHelper.Wrappers
{
	public class LimitedLogWrapper : IDebugLogger
	{
		private readonly IDebugLogger logger;
		/// <summary>
		/// Holds the number of messages still allowed; a zero or negative start forwards nothing.
		/// For example, a limit of 3 passes the first three calls of any kind and drops the fourth.
		/// </summary>
		private int messagesLimit;

		public LimitedLogWrapper(int messagesLimit, IDebugLogger logger) {
			this.logger = logger;
			this.messagesLimit = messagesLimit;
		}

		public void Log(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				// The inner logger is called without a null check, so one must be supplied.
				logger.Log(obj);
			}
		}

		public void LogDebugInfo(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogDebugInfo(obj);
			}
		}

		public void LogDebugWarning(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogDebugWarning(obj);
			}
		}

		public void LogDebugError(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogDebugError(obj);
			}
		}

		public void LogInfo(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogInfo(obj);
			}
		}

		public void LogInfoConsoleOnly(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogInfoConsoleOnly(obj);
			}
		}

		public void LogInfoFileOnly(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogInfoFileOnly(obj);
			}
		}

		public void LogWarning(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogWarning(obj);
			}
		}

		public void LogWarningConsoleOnly(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogWarningConsoleOnly(obj);
			}
		}

		public void LogWarningFileOnly(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogWarningFileOnly(obj);
			}
		}

		public void LogError(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogError(obj);
			}
		}

		public void LogErrorConsoleOnly(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogErrorConsoleOnly(obj);
			}
		}

		public void LogErrorFileOnly(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogErrorFileOnly(obj);
			}
		}

		public void LogDebug(object obj) {
			if (messagesLimit > 0) {
				messagesLimit--;
				logger.LogDebug(obj);
			}
		}

		/// <summary>
		/// Goes through LogWarning, so it uses the budget like the other methods.
		/// </summary>
		public void LogWarn(object obj) => LogWarning(obj);

		public void LogClear() => logger.LogClear();

		/// <summary>
		/// Replaces the count rather than adding to it: UpdateLimit(10) with 2 remaining leaves 10.
		/// </summary>
		public void UpdateLimit(int limit) {
			this.messagesLimit = limit;
		}

		public void ClearLog(Action<string> onError)
		{
			logger.ClearLog(onError);
		}

		public void ClearLogBySize(int fileSizeInBytes, Action<string> onError)
		{
			logger.ClearLogBySize(fileSizeInBytes, onError);
		}
	}
}
