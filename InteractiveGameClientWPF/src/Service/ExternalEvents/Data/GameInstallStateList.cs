/*
 * Outgoing list of every game except is_empty, with each game's id, display name and install
 * state. Each new instance clears the static cached array and rebuilds it through the
 * GameDataArray property, then keeps a reference to the fresh array. The static lock guards both
 * the reset and the lazy build.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class GameInstallStateList : BaseEventToSend, IExternalEventDataToSend
    {
        public const string EVENT_ID = "game_install_list";
        [JsonProperty]
        protected GameInstallData[] games;
        /// <summary>
        /// Rebuilt for each new list, so installs and uninstalls made since the last list are seen.
        /// </summary>
        private static GameInstallData[] gameDataArray;

        public GameInstallStateList()
        {
            // The reset and the rebuild happen inside one lock, so a concurrent instance cannot
            // slip in between them. The getter locks the same object again, which works because C#
            // locks are reentrant on the same thread.
            lock (locker) { gameDataArray = null; games = GameDataArray; }
        }

        /// <summary>
        /// A missing view model, or any error while looking it up, counts as not installed.
        /// </summary>
        private static bool IsGameInstalled(GameNames id)
        {
            try
            {
                var gameVM = GameInfoProvider.GetInstance().GetGameVM(id);
                return gameVM?.IsInstalled == true;
            }
            catch(Exception ex)
            {
                HelperLog.LogWithConsole(string.Format("GameInstallStateList->IsGameInstalled {0} error: {1}", id, ex));
            }
            return false;
        }

        private static GameInstallData[] GameDataArray
        {
            get
            {
                // Double-checked lazy build. If building throws, the error is logged and the field
                // stays null, so this instance's games is null and the next access tries again.
                if (gameDataArray == null)
                {
                    lock (locker)
                    {
                        if (gameDataArray == null)
                        {
                            try
                            {
                                gameDataArray = ((GameNames[])Enum.GetValues(typeof(GameNames)))
                                    .Where(id => id != GameNames.is_empty)
                                    .Select(id => new GameInstallData()
                                    {
                                        id = id.ToString(),
                                        name = id.GetPrettyName(),
                                        isInstalled = IsGameInstalled(id)
                                    }).ToArray();
                            }
                            catch (Exception ex)
                            {
                                HelperLog.LogWithConsole(string.Format("GameList->GameNameArray error: {0}", ex));
                            }
                        }
                    }
                }
                return gameDataArray;
            }
        }

        static readonly object locker = new object();

        protected class GameInstallData
        {
            public string id;
            public string name;
            public bool isInstalled;
        }
    }
}
