using EventsIO;
using REPO_standalone.Services;
using WebSocketIO;

namespace REPO_standalone
{
    public sealed partial class InteractiveMod
    {
        /// <summary>
        /// Opens the reader on the client's room for this game (port 13715 unless
        /// ChaosWebSocketConfig.txt in the mod folder names another). The client's config answers
        /// are queued for SettingsManager, which applies them on the update loop.
        /// </summary>
        private void InitReaders()
        {
            eventsParser = new EventsDataParser(s => logger.LogInfo(s));
            eventsReader = new WebSocketEventsReader<SettingsData>(ProcessEvent, eventsParser, s => logger.LogInfo(s), s => logger.LogError(s), 0.5f, 1f, 0.5f);
            eventsReader.InitDefaultSocket(Utils.modFolder, "garvivik_repo", eventsReader.GetPortFromSettingsOrDefault(Utils.modFolder));

            var onConfig = eventsReader.SocketHandler.OnConfigMessage;
            eventsReader.SocketHandler.OnConfigMessage = data =>
            {
                onConfig?.Invoke(data);
                SettingsManager.QueueUpdateSettings(eventsReader.Settings);
            };
            eventsReader.OpenSocket(true);
        }
    }
}
