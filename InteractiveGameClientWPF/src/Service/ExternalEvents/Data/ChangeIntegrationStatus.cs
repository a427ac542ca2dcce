/*
 * Payload describing the game integration status. It is built from the live game session, from a
 * given IntegrationStatusData object, or parsed from an incoming JSON string.
 */
using HelperIO;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class ChangeIntegrationStatus : BaseEventTwoWay<ChangeIntegrationStatus.IntegrationStatusData>, IExternalEventDataToSend
    {
        public const string EVENT_ID = "change_integration_status";
        public const string STATUS_START = "start";
        public const string STATUS_STOP = "stop";
        public const string GAME_ID_LATEST = "latest";

        /// <summary>
        /// Reads the current session. Status is STATUS_START while the session state is stopped and
        /// STATUS_STOP in every other state. lastSessionExists is true whenever the latest session
        /// game is anything other than is_empty.
        /// </summary>
        public ChangeIntegrationStatus() : base()
        {
            IGameSession session = ServiceProvider.GetInstance().GetGameSessionService();
            data = new IntegrationStatusData()
            {
                gameId = session.CurrentSessionGame.ToString(),
                status = session.CurrentSessionState == SessionState.stopped ? STATUS_START : STATUS_STOP,
                lastSessionExists = session.LatestSessionGame != GameNames.is_empty
            };
        }

        public ChangeIntegrationStatus(IntegrationStatusData statusData) : base()
        {
            data = statusData;
        }

        public ChangeIntegrationStatus(string statusData) : base()
        {
            InitFromJSON(statusData);
        }

        public class IntegrationStatusData
        {
            public string gameId;
            public string status;
            public bool lastSessionExists;
        }
    }
}
