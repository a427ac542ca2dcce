using System;
using System.IO;
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// A game's mod parameters: read from and written to its "*_parameters.json" as JSON, and sent
    /// to the running game as the "command_update_parameters" event.
    /// </summary>
    public class GameParametersModel<T> where T : GameParametersBase
    {
        public T Parameters { get; set; }

        private static T CreateDefault()
        {
            // Passing true lets T keep a non-public parameterless constructor; a T with no
            // parameterless constructor makes this throw.
            return (T)Activator.CreateInstance(typeof(T), true);
        }

        public virtual void LoadParameters(string path)
        {
            try
            {
                // A missing file keeps the Parameters already held and only fills defaults when
                // none are held. A file that fails to read or parse replaces them with defaults.
                if (File.Exists(path))
                {
                    // A file whose JSON is the literal null deserializes to null, so it also falls
                    // back to defaults.
                    Parameters = JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? CreateDefault();
                }
                else if (Parameters == null)
                {
                    Parameters = CreateDefault();
                }
            }
            catch (Exception err)
            {
                HelperLog.LogWithConsole($"LoadParameters error: {err}");
                Parameters = CreateDefault();
            }
        }

        public virtual void SaveParameters(string path)
        {
            try
            {
                // Saving with nothing loaded writes a full default object rather than "null".
                // Write errors are only logged, so callers never see them.
                if (Parameters == null)
                {
                    Parameters = CreateDefault();
                }
                File.WriteAllText(path, JsonConvert.SerializeObject(Parameters, Formatting.Indented));
            }
            catch (Exception err)
            {
                HelperLog.LogWithConsole($"SaveParameters error: {err}");
            }
        }

        /// <summary>
        /// Generated and sent like any event of the game, so each sender turns it into its own
        /// parameters message.
        /// </summary>
        public void SendCommandUpdateParametersInGame(IGameInfo gameInfo)
        {
            try
            {
                IEventsGenerator generator = gameInfo.GetEventsGenerator();
                generator.SetEventID(GameInfo.COMMAND_UPDATE_PARAMETERS_KEY);
                IEventSender sender = gameInfo.GetEventSender();
                // Senders that need starting are started with false before every send.
                if (sender is ISenderStarter senderStarter)
                {
                    senderStarter.StartSender(false);
                }
                // Not triggered by a user, so the event has an empty username and zero cost.
                var rawData = new RawEventData() { eventId = GameInfo.COMMAND_UPDATE_PARAMETERS_KEY, username = "", cost = 0 };
                sender.SendEvent(rawData, generator.Generate(), gameInfo);
            }
            catch (Exception err)
            {
                HelperLog.LogWithConsole($"SendCommandUpdateParametersInGame error: {err}");
            }
        }
    }
}
