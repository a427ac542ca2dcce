/*
 * Wraps a logger and forwards messages until a fixed budget runs out. Every log call of any level
 * or target uses one unit from a single shared counter. Once the counter reaches zero, further
 * messages are dropped without notice. LogClear is not counted, and UpdateLimit sets a new budget.
 */
using ModHelper.Interfaces;

namespace REPO_standalone.Wrappers
{
    public class LimitedLogWrapper : ILoggerWithConsole, IDebugLogger
    {
        private readonly IDebugLogger logger;
        /// <summary>
        /// Remaining messages; with a limit of 100, the 101st call and every later call are
        /// dropped.
        /// </summary>
        private int messagesLimit;

        public LimitedLogWrapper(int messagesLimit, IDebugLogger logger)
        {
            this.logger = logger;
            this.messagesLimit = messagesLimit;
        }

        public void Log(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.Log(obj);
            }
        }

        /// <summary>
        /// Clearing is always passed through and does not use the budget.
        /// </summary>
        public void LogClear()
        {
            logger.LogClear();
        }

        public void LogDebugInfo(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.LogDebugInfo(obj);
            }
        }

        public void LogDebugWarning(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.LogDebugWarning(obj);
            }
        }

        public void LogDebugError(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.LogDebugError(obj);
            }
        }

        public void LogInfo(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.LogInfo(obj);
            }
        }

        public void LogInfoConsoleOnly(object obj)
        {
            if (messagesLimit > 0)
            {
                // The console-only and file-only variants cast the wrapped logger to
                // ILoggerWithConsole. The cast throws if the logger does not implement that
                // interface, and the unit is already used at that point.
                messagesLimit--;
                ((ILoggerWithConsole)logger).LogInfoConsoleOnly(obj);
            }
        }

        public void LogInfoFileOnly(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                ((ILoggerWithConsole)logger).LogInfoFileOnly(obj);
            }
        }

        public void LogWarning(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.LogWarning(obj);
            }
        }

        public void LogWarningConsoleOnly(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                ((ILoggerWithConsole)logger).LogWarningConsoleOnly(obj);
            }
        }

        public void LogWarningFileOnly(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                ((ILoggerWithConsole)logger).LogWarningFileOnly(obj);
            }
        }

        public void LogError(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                logger.LogError(obj);
            }
        }

        public void LogErrorConsoleOnly(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                ((ILoggerWithConsole)logger).LogErrorConsoleOnly(obj);
            }
        }

        public void LogErrorFileOnly(object obj)
        {
            if (messagesLimit > 0)
            {
                messagesLimit--;
                ((ILoggerWithConsole)logger).LogErrorFileOnly(obj);
            }
        }

        /// <summary>
        /// Replaces the remaining count rather than adding to it; zero or a negative value silences
        /// the wrapper.
        /// </summary>
        public void UpdateLimit(int limit)
        {
            messagesLimit = limit;
        }
    }
}
