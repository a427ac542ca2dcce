/*
 * Creates the shared logger, a BufferedLogger writing to "interactive_mod_log.txt", on first
 * access and returns that same instance afterwards.
 */
using ModHelper;
using ModHelper.Interfaces;

namespace forest_mod.Helpers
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
    }
}
