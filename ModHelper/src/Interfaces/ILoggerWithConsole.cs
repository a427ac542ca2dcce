/*
 * Extends the logger with info, warning and error methods that write only to the console or only
 * to the file.
 */
using System;

namespace ModHelper.Interfaces
{
	public interface ILoggerWithConsole : ILogger
    {
		// Console only

		void LogInfoConsoleOnly(object obj);

		void LogWarningConsoleOnly(object obj);

		void LogErrorConsoleOnly(object obj);


		// File only

		void LogInfoFileOnly(object obj);

		void LogWarningFileOnly(object obj);

		void LogErrorFileOnly(object obj);
	}
}
