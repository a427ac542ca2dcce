/*
 * Lazily creates one shared buffered logger on first access and hands the same instance to every
 * caller; LogWithUI forwards to its Log method.
 */
using ModHelper;
using ModHelper.Interfaces;

namespace forest_server_mod.Helpers
{
    public static class LoggerFactory
    {
        private static IDebugLogger logger;

        public static IDebugLogger Logger
        {
            get
            {
                if (logger == null)
                {
                    logger = new BufferedLogger(50, "interactive_mod_log.txt", true);
                }
                return logger;
            }
        }

        public static void LogWithUI(string msg)
        {
            Logger.Log(msg);
        }
    }
}
