/*
 * Lazily creates the single mod logger, a buffered file logger in the mod's base folder whose
 * debug output follows GameProxy.IsDebugMode. LogWithUI also shows the message on the local
 * player's HUD.
 */
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod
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
                    // The debug flag is read once, when the logger is first created.
                    logger = new BufferedLogger(UtilitySettings.BaseFolder, "interactive_mod_log.txt", GameProxy.IsDebugMode(), 50);
                }
                return logger;
            }
        }

        public static void LogWithUI(string msg)
        {
            Logger.Log(msg);
            Player player = Player.m_localPlayer;
            // Before a local player exists, the message goes only to the log file.
            if (player != null)
            {
                player.Message(MessageHud.MessageType.TopLeft, msg, 0, null, false);
            }
        }
    }
}
