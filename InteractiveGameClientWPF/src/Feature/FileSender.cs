/*
 * Delivers encoded event strings to a game by appending them as lines to a text file. The file is
 * either a fixed absolute path or the game install path joined with a relative path. A write that
 * fails is kept in a concurrent stack and flushed after the next successful write. The sender
 * always reports itself connected. Static helpers build temp-folder file paths.
 */
using InteractiveGameClientWPF.Feature.EventSender.Data;
using InteractiveGameClientWPF.Extension;
using HelperIO;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Event sender implementation througth file write. <br/>
    /// Used for events notification in game.
    /// </summary>
    public class FileSender : IEventSender
    {
        /// <summary>
        /// When fullEventFilePath is non-null it wins. Otherwise the path is resolved on each call
        /// from the game's settings.
        /// </summary>
        public FileSender(string relativeEventFilePath, string fullEventFilePath = null)
        {
            this.relativeEventFilePath = relativeEventFilePath;
            this.fullEventFilePath = fullEventFilePath;
        }

        /// <summary>
        /// used when the application is unable to write to the file. <br/>
        /// Event will be written to the file on the next write attempt.
        /// </summary>
        protected readonly ConcurrentStack<string> stack = new ConcurrentStack<string>();

        /// <summary>
        /// The relative path to the file located in the game folder.
        /// Used for files with names different from sender name or for games that do not store such files in the game root.
        /// </summary>
        protected readonly string relativeEventFilePath;

        /// <summary>
        /// absolute file path
        /// </summary>
        protected readonly string fullEventFilePath;

        public virtual void SendEvent(RawEventData rawData,string encodedEventData, IGameInfo gameInfo)
        {
            // gameInfo is only used when no absolute path was given. For example, install
            // "C:\Games\X" plus "events.txt" gives "C:\Games\X\events.txt".
            string path = fullEventFilePath ?? GetEventOutPath(gameInfo.GetCommonGameSettings());

            // An empty path or message is logged and dropped, not kept for retry.
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(encodedEventData))
            {
                HelperLog.LogWithConsole($"FileEventSender error, wrong input data path: { path}, msg: { encodedEventData}");
                return;
            }

            if (!File.Exists(path))
            {
                // Only the folder is created here. The append-mode StreamWriter below creates the
                // file itself.
                HelperUpdater.CreateDirectory(Path.GetDirectoryName(path), (e) => HelperLog.Log(e));
                HelperLog.LogWithConsole("FileEventSender warning, file not exist: " + path + ". Try to create.");
            }

            // Stays true until the current line is written. A failure opening the file or writing
            // this line stacks the event. A failure while flushing older messages does not stack
            // the current one again.
            bool isStackMode = true;

            try
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(encodedEventData);

                    isStackMode = false;

                    // The current event goes first, then older ones newest-first. For example,
                    // after failed A then B, a successful C writes C, B, A.
                    while (stack.TryPop(out var msg)) { sw.WriteLine(msg); }
                }
            }
            catch (System.Exception e)
            {
                HelperLog.LogWithConsole($"FileEventSender warning, writing file error: {e}");
                if (isStackMode)
                    stack.Push(encodedEventData);
            }
        }

        /// <summary>
        /// No real check is made; a file target is treated as always reachable.
        /// </summary>
        public virtual Task<bool> IsConnected()
        {
            return Task.FromResult(true);
        }

        public virtual bool IsConnected_Sync()
        {
            return true;
        }

        /// <summary>
        /// Clear the file
        /// </summary>
        /// <param name="gameInfo"></param>
        public void ClearEventsFile(IGameInfo gameInfo)
        {
            try
            {
                string path = fullEventFilePath ?? GetEventOutPath(gameInfo.GetCommonGameSettings());

                if (File.Exists(path))
                {
                    // Empties the file only if it exists. Errors are logged, not thrown.
                    File.WriteAllText(path, "");
                }
            }
            catch (System.Exception e)
            {
                HelperLog.LogWithConsole($"FileEventSender warning, clearing file error: {e}");
            }
        }

        /// <summary>
        /// Returns null when the settings, install path or relative path are missing. SendEvent
        /// then rejects the event as bad input.
        /// </summary>
        public string GetEventOutPath(Settings gameModelSettings)
        {
            if (gameModelSettings == null
                || string.IsNullOrWhiteSpace(gameModelSettings.InstallPath)
                || string.IsNullOrWhiteSpace(relativeEventFilePath))
            {
                return null;
            }

            return Path.Combine(gameModelSettings.InstallPath, relativeEventFilePath);
        }

        [System.Obsolete("TODO replace to use fixed variant but make compatibility with old one")]
        public static string GetCustomTempFilePath(string fname)
        {
            try
            {
                // Builds a "chaos_tricks" subfolder path under the system temp folder without
                // creating it. Returns "" on error.
                return Path.Combine(Path.GetTempPath(), "chaos_tricks", fname);
            }
            catch (System.Exception e)
            {
                HelperLog.Log($"GetCustomTempFilePath error: {e}");
                return "";
            }
        }

        public static string GetCustomTempFilePathByGame(GameNames game, string fname)
        {
            try
            {
                // Returns "" if resolving the game's temp folder throws.
                return Path.Combine(HelperUpdater.GetOrCreateFixedTempModDirectoryByGame(game, HelperLog.LogWithConsole), fname);
            }
            catch (System.Exception e)
            {
                HelperLog.Log($"GetCustomTempFilePathByGame error: {e}");
                return "";
            }
        }
    }
}
