using EventsIO.Interfaces;
using ModHelper;
using brivavel.Helper;
using UnityEngine;

namespace brivavel
{
    /// <summary>
    /// The older mod's entry as Helper/NetworkUtility.cs and Command/RandomEvent.cs call it: the console its
    /// commands run in, and the instance that runs or shows an event another player sent. Nothing creates it
    /// (these folders are compiled, not started).
    /// </summary>
    public class InteractiveMod : MonoBehaviour
    {
        public static InteractiveMod Instace { get; private set; }
        public static CommandConsole console = new CommandConsole(LoggerFactory.Logger);

        private HelperCommandManagerFormatted commandManager;

        public void Awake()
        {
            Instace = this;
            commandManager = new HelperCommandManagerFormatted(LoggerFactory.Logger, "commands.data");
        }

        /// <summary>
        /// Runs the event's command line from commands.data.
        /// </summary>
        public void ProcessCommands(IEventsData data)
        {
            string commandLine = commandManager.GetCommandData(data.EventID, true)?.Trim();
            console.RunCommand(commandLine, data, ProcessUnknownCommand);
        }

        /// <summary>
        /// Shows the event's notice without running it.
        /// </summary>
        public void ShowAlert(IEventsData data)
        {
            Game.SendLocalChatMessage(TranslationFactory.Instance.GetTrans(data.EventID, data.Lang));
        }

        /// <summary>
        /// A command line no console command takes goes to the game's console.
        /// </summary>
        public static void ProcessUnknownCommand(string commandLine)
        {
            Game.RunConsoleCommand(commandLine);
        }
    }
}
