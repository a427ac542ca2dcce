using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Helper class for logging
    /// </summary>
    public class HelperDebugLog : HelperLog, IDebugLogger
    {
        private readonly bool isDebug;

        /// <summary> Create new HelperDebugLog instance </summary>
        /// <param name="path">log file module path</param>
        /// <param name="isDebug">debug state</param>
        public HelperDebugLog(string path = "interactive_mod_log.txt", bool isDebug = false) : base(path)
        {
            this.isDebug = isDebug;
        }

        /// <summary>
        /// Every level writes only when the instance was created with isDebug true, each with its
        /// own prefix.
        /// </summary>
        public virtual void LogDebugInfo(object obj)
        {
            if (isDebug)
            {
                Log($"info: {obj}");
            }
        }

        public virtual void LogDebugWarning(object obj)
        {
            if (isDebug)
            {
                Log($"warning: {obj}");
            }
        }

        public virtual void LogDebugError(object obj)
        {
            if (isDebug)
            {
                Log($"error: {obj}");
            }
        }
    }
}
