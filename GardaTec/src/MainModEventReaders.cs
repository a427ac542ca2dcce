using EventsIO;
using GardaTec.Data;
using WebSocketIO;

namespace GardaTec
{
    public partial class MainMod
    {
        /// <summary>
        /// Opens the reader on the client's room for this mode (port 13715 unless
        /// ChaosWebSocketConfig.txt beside the script names another). Each config answer is raised
        /// as a config change, which SettingsService applies on the next tick.
        /// </summary>
        private void InitEventReaders()
        {
            eventsParser = new EventsDataParser(logger.LogInfo);
            eventsReader = new WebSocketEventsReader<Settings>(ProcessEvent, eventsParser, logger.LogInfo, logger.LogError, 0.5f, 1f, 0.5f);
            eventsReader.InitDefaultSocket(BaseDirectory, "garvivik_gta5_challenge", eventsReader.GetPortFromSettingsOrDefault(BaseDirectory));
            eventsReader.OnOpen = () => isAppConnected = true;

            var defaultOnConfig = eventsReader.SocketHandler.OnConfigMessage;
            eventsReader.SocketHandler.OnConfigMessage = data =>
            {
                defaultOnConfig?.Invoke(data);
                eventEmitter.TriggerOnConfigChangedEvent(this, eventsReader.Settings);
            };

            InitCommands(true);

            eventsReader.OpenSocket(true);
        }
    }
}

// Named by `using` in Services/FinishService.cs; holds nothing.
namespace ModHelper.Service.DataIO.Events
{
}
