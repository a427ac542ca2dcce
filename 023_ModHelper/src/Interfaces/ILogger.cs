using System;

namespace ModHelper.Interfaces
{
	public interface ILogger
	{
		void Log(object obj);

		void LogInfo(object obj);

		void LogWarning(object obj);

		void LogError(object obj);

		/// <summary>
		/// onError receives any failure text instead of an exception.
		/// </summary>
		void ClearLog(Action<string> onError);

		void ClearLogBySize(int fileSizeInBytes, Action<string> onError);
	}
}
