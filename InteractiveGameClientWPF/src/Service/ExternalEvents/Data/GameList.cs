/*
 * Outgoing list of every game except is_empty, with each game's id and display name. The array is
 * built once on first use and cached in a static field. After that, every GameList instance shares
 * that same array, and it is never rebuilt while the process runs.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class GameList : BaseEventToSend, IExternalEventDataToSend
    {
        public const string EVENT_ID = "game_list";
        [JsonProperty]
        protected GameData[] games;
        private static GameData[] gameDataArray;

        public GameList()
        {
            games = GameDataArray;
        }

        private static GameData[] GameDataArray
        {
            get
            {
                // The outer null check skips the lock once the array exists. The inner check stops
                // a second thread that waited on the lock from building it again. If building
                // throws, the field stays null and the next instance retries.
                if(gameDataArray == null)
                {
                    lock (locker)
                    {
                        if (gameDataArray == null)
                        {
                            try
                            {
                                gameDataArray = ((GameNames[])Enum.GetValues(typeof(GameNames)))
                                    .Where(id => id != GameNames.is_empty)
                                    .Select(id => new GameData()
                                    {
                                        id = id.ToString(),
                                        name = id.GetPrettyName()
                                    }).ToArray();
                            }
                            catch(Exception ex)
                            {
                                HelperLog.LogWithConsole(string.Format("GameList->GameNameArray error: {0}", ex));
                            }
                        }
                    }
                }
                return gameDataArray;
            }
        }

        /// <summary>
        /// This lock object belongs to GameList alone and is separate from the one in
        /// GameInstallStateList.
        /// </summary>
        static readonly object locker = new object();

        protected class GameData
        {
            public string id;
            public string name;
        }
    }
}
