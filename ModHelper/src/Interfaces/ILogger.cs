/*
 * Basic logger with debug, info, warning and error messages, plus clearing the log outright or
 * only once it passes a given size.
 */
using System;

namespace ModHelper.Interfaces
{
	public interface ILogger
	{
		void Log(object obj);

		void LogDebug(object obj);

		void LogWarn(object obj);

		void LogClear();

		void LogInfo(object obj);

		void LogWarning(object obj);

		void LogError(object obj);

		void ClearLog(Action<string> onError);

		void ClearLogBySize(int fileSizeInBytes, Action<string> onError);
	}
}
