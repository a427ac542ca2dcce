/*
 * Adds debug-level info, warning and error methods to the console-capable logger.
 */
namespace ModHelper.Interfaces
{
	public interface IDebugLogger : ILoggerWithConsole
	{
		// debug - исключительно для отладки.
		void LogDebugInfo(object obj);
		void LogDebugWarning(object obj);
		void LogDebugError(object obj);
	}
}
