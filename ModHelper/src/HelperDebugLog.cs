/*
 * Adds a debug switch on top of HelperLog. The LogDebug methods prefix the message with [DEBUG]
 * and forward it to LogInfo, LogWarning or LogError only when isDebug was set in the constructor;
 * otherwise the message is dropped. LogDebug itself is routed to LogDebugInfo.
 */
using ModHelper.Interfaces;

namespace ModHelper
{
    public class HelperDebugLog : HelperLog, IDebugLogger, ILoggerWithConsole, ILogger
    {
        protected bool isDebug;
        public HelperDebugLog(string folderPath = null, string logFileName = null, bool isDebug = false)
            : base(folderPath, logFileName)
        {
            this.isDebug = isDebug;
        }

        public override void LogDebug(object obj) => LogDebugInfo(obj);

        public virtual void LogDebugInfo(object obj)
        {
            if (isDebug) {
                LogInfo($"[DEBUG] {obj}");
            }
        }

        public virtual void LogDebugWarning(object obj)
        {
            if (isDebug) {
                LogWarning($"[DEBUG] {obj}");
            }
        }

        public virtual void LogDebugError(object obj)
        {
            if (isDebug) {
                LogError($"[DEBUG] {obj}");
            }
        }
    }
}
