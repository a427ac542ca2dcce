/*
 * Tracks the client's current game session and reports each state change to a remote endpoint
 * through HerokuHelper, keyed by the app's GUID. Start, pause and stop all go through
 * SetSessionState. It parses the JSON reply into a SessionOperationState and updates the local
 * state only when the reply's status is "ok". A failed call clears the current game and marks the
 * session stopped, while the latest game is kept.
 */
using HelperIO;
using InteractiveGameClientWPF.Utility;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public class SessionOperationState
    {
        public bool IsOperationSetSessionOk;
        public bool IsOperationSetExtensionOk;
        public bool NeedResetTwitchAuth;
        public bool NeedInstallExtension;
    }

    public class SessionNetData
    {
        [JsonProperty("status")]
        public string Status;

        [JsonProperty("ext_status")]
        public string ExtensionStatus;

        [JsonProperty("is_need_reset_twitch_auth")]
        public bool NeedResetTwitchAuth;

        [JsonProperty("is_need_ext_installing")]
        public bool NeedInstallExtension;
    }


    public class GameSession : IGameSession
    {
        GameNames IGameSession.CurrentSessionGame => currentGame;
        GameNames IGameSession.LatestSessionGame => latestGame;

        SessionState IGameSession.CurrentSessionState => currentSessionState;

        private GameNames currentGame = GameNames.is_empty;
        private GameNames latestGame = GameNames.is_empty;
        private SessionState currentSessionState = SessionState.stopped;

        private async Task<SessionOperationState> SetSessionState(SessionState state)
        {
            var res = await HerokuHelper.SafeSetSessionState(
                AppSettingsProvider.GetInstance().CommonSettings.GUID,
                state.ToString());
            // A null deserialization result becomes an all-default object, so every flag reads
            // false.
            var operatonResult = JsonConvert.DeserializeObject<SessionNetData>(res) ?? new SessionNetData();

            var result = new SessionOperationState
            {
                IsOperationSetSessionOk = operatonResult.Status == "ok",
                IsOperationSetExtensionOk = operatonResult.ExtensionStatus == "ok",
                NeedInstallExtension = operatonResult.NeedInstallExtension,
                NeedResetTwitchAuth = operatonResult.NeedResetTwitchAuth,
            };

            if (result.IsOperationSetSessionOk)
            {
                currentSessionState = state;
            }
            else
            {
                // latestGame is left untouched here, so it still names the last requested game.
                currentGame = GameNames.is_empty;
                currentSessionState = SessionState.stopped;
            }
            
            return result;
        }

        async Task<bool> IGameSession.PauseSession()
        {
            var result = await SetSessionState(SessionState.paused);
            return result.IsOperationSetSessionOk;
        }

        async Task<SessionOperationState> IGameSession.StartSession(GameNames game)
        {
            // Both games are set before the request, so after a failed start currentGame is
            // cleared but latestGame keeps the requested game.
            currentGame = game;
            latestGame = game;
            var res = await SetSessionState(SessionState.started);
            return res;
        }

        async Task<bool> IGameSession.StopSession()
        {
            var result = await SetSessionState(SessionState.stopped);
            return result.IsOperationSetSessionOk;
        }

        /// <summary>
        /// Paused also counts as started; only the stopped state gives false.
        /// </summary>
        bool IGameSession.IsSessionStarted => currentSessionState != SessionState.stopped;
    }
}
