/*
 * A Unity component that drives the mod. It keeps itself alive across scenes and waits until a run
 * with a living player is active. Then it initializes once and, each frame, reads events from a
 * local WebSocket and, on a key chord, from a text file. Each event ID maps through commands.data
 * to a command line: its first word picks an executor in commandsDict and the rest become
 * console-command arguments. The command runs for one or all players, then a notification is
 * queued, formatted by the command when it implements ICommandNotify.
 */
using EventsIO;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using ModHelperUnity.Interfaces;
using ModHelperUnity.UtilityGUI;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketIO;

namespace ror2_interactive_mod
{
    public class InteractiveMod : MonoBehaviour
    {
        private WebSocketEventsReader<SettingsData> eventsReader;
        private IEventsReaderOnKey eventsReaderByKey;
        private IEventsDataParser eventsParser;
        private ICommandManager commandManager;
        private ITranslation translateManager;
        private IComponentTypedNotify notifyManager;
        private string keyEventsPath;
        /// <summary>
        /// FirstInit runs on the first ready frame. Events are read only after firstDelay seconds
        /// of ready frames have passed.
        /// </summary>
        private bool isNeedFirstInit = true;
        private float firstDelay = 4f;
        private bool isQuiting;
        private Dictionary<string, ICommandExecutor> commandsDict;

        /// <summary>
        /// This folder is used for UtilitySettings, the notify UI and every data file path.
        /// </summary>
        private const string BASE_FOLDER = "MireZa_InteractiveModData";

        public void Awake()
        {
            UtilitySettings.BaseFolder = BASE_FOLDER;
            Tools.Logger.LogClear();
            Tools.Log("InteractiveMod Awake");
            // Keeps this component alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }

        public void OnDestroy()
        {
            Tools.Log("InteractiveMod OnDestroy");
            // If the component is destroyed for any reason other than quitting, a new GameObject
            // with a fresh InteractiveMod replaces it and is stored in Loader.HookObj. The fresh
            // instance starts with isNeedFirstInit true, so it initializes again.
            // OnApplicationQuit runs before destruction at quit and sets isQuiting, which prevents
            // this.
            if (!isQuiting)
            {
                Tools.Log("InteractiveMod reinit mod script");
                var obj = new GameObject();
                obj.AddComponent(typeof(InteractiveMod));
                obj.SetActive(true);
                Loader.HookObj = obj;
            }
        }

        public void OnApplicationQuit()
        {
            Tools.Log("InteractiveMod OnApplicationQuit");
            this.isQuiting = true;
        }

        public void InitCommandsWithNotify()
        {
            // Each key must equal the first word of a command text in commands.data. Rebuilding
            // the dictionary creates new command instances, so the random item list file is read
            // again.
            commandsDict = new Dictionary<string, ICommandExecutor>()
            {
               {"spawn_as", new Commands.CommandChangeBody() },
               {"give_equip", new Commands.CommandGiveEquip() },
               {"give_item", new Commands.CommandGiveItem() },
               {"kill_all", new Commands.CommandKillAll() },
               {"remove_item", new Commands.CommandRemoveItem() },
               {"spawn_ai", new Commands.CommandSpawnAI() },
               {Commands.CommandGiveItemOrEquip.name, new Commands.CommandGiveItemOrEquip() },
            };
        }

        private string GetBasePath(string filename)
        {
            return Path.Combine(BASE_FOLDER, filename);
        }

        /// <summary>
        /// FirstInit calls this, and the Home key can call it again at any time, even before the
        /// first init.
        /// </summary>
        public void InitCommands()
        {
            Tools.Log("init HelperCommandManager");
            commandManager = new HelperCommandManagerFormatted(Tools.Logger);
          
            commandManager.InitFromFile(GetBasePath("commands.data"));

            Tools.Log("init HelperLanguages");
            translateManager = new HelperLanguagesFormatted(Tools.Logger);
            translateManager.InitFromFile(GetBasePath("langs.data"));

            InitCommandsWithNotify();
        }

        public void Start()
        {
            Tools.Log("InteractiveMod OnStart");
        }

        public void FirstInit()
        {
            Tools.Log("FirstInit");

            eventsParser = new EventsDataParser(Tools.Log);

            //init events socket
            Tools.Log("init EventsReaderOnFrame");
            if (eventsReader == null)
            {
                // The reader is created and its socket opened only once, because a later FirstInit
                // sees a non-null eventsReader.
                eventsReader = new WebSocketEventsReader<SettingsData>(ProcessEvent, eventsParser, Tools.Log, Tools.Log, 1f, 1f, 0.5f);
                eventsReader.InitDefaultSocket(BASE_FOLDER, "garvivik_ror2", 13715, "127.0.0.1");
                eventsReader.OpenSocket(true);
            }
            // From now on, SettingsManager.Data returns the settings received over the socket
            // whenever they are non-null.
            SettingsManager.Received = () => eventsReader.Settings;

            //init key events
            Tools.Log("init EventsReaderOnKey");
            keyEventsPath = GetBasePath("events_key.txt");
            eventsReaderByKey = new EventsReaderOnKey(ProcessEvent, eventsParser, Tools.Log);

            //init commands
            InitCommands();

            //init notify
            if (notifyManager == null)
            {
                // The notify component is added only once, but PostInit runs on every FirstInit.
                notifyManager = gameObject.AddComponent<TypedNotifyOnGUI>();
            }
            notifyManager?.PostInit(BASE_FOLDER, Tools.Logger);

            //settings
            SettingsManager.LoadSettings();

            Tools.Log("InteractiveMod init end");
        }

        private bool ExecuteCommandOnePlayer(ICommandExecutor command, RoR2.ConCommandArgs args)
        {
            Tools.Log("run command for single player");
            // Single-player commands always target the first local player.
            args.sender = NetworkUser.readOnlyLocalPlayersList[0];
            try
            {
                command.Execute(args);
                return true;
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("command run error: {0}", ex));
            }
            return false;
        }

        private bool ExecuteCommandAllPlayers(ICommandExecutor command, RoR2.ConCommandArgs args)
        {
            // With the all-players setting, every network user gets a run with sender set to them.
            // One player's failure does not stop the rest, but it makes the result false.
            if (SettingsManager.Data.isAllPlayers)
            {
                bool res = true;
                foreach (var val in NetworkUser.readOnlyInstancesList)
                {
                    try
                    {
                        Tools.Log("run command for player " + val?.userName);
                        args.sender = val;
                        command.Execute(args);
                    }
                    catch (Exception ex)
                    {
                        Tools.Log(string.Format("run command for player {0} error: {1}", val?.userName, ex));
                        res = false;
                    }
                }
                return res;
            }
            else
            {
                return ExecuteCommandOnePlayer(command, args);
            }
        }

        private bool ExecuteCommand(ICommandExecutor command, string[] args)
        {
            // Cheats are enabled before every command.
            Tools.EnableCheats();
            Tools.Log("command: '" + command.Id + "'");

            //build args
            ConCommandArgs commandArgs = new ConCommandArgs();
            // args[0] is the command header, so removing it leaves only the arguments. For
            // example, "give_item_or_equip RandomBlue" gives userArgs ["RandomBlue"].
            var cargs = new List<string>(args);
            cargs.RemoveAt(0);
            commandArgs.userArgs = cargs;

            //run command
            if (command is ICommandTargets)
            {
                // Commands that implement ICommandTargets take the all-players path, which still
                // drops to one player when the setting is off.
                return ExecuteCommandAllPlayers(command, commandArgs);
            }
            else
            {
                return ExecuteCommandOnePlayer(command, commandArgs);
            }
        }

        private void ProcessEvent(IEventsData data)
        {
            //cmdId
            string eventId = data.EventID;
            if (string.IsNullOrWhiteSpace(eventId))
            {
                return;
            }

            // The settings-reload event returns here, so it runs no command and queues no
            // notification.
            if (eventId == UtilitySettings.CommandUpdateSettingsID)
            {
                SettingsManager.LoadSettings();
                Tools.Log("settings reloaded");
                return;
            }

            Tools.Log("try to execute event: '" + eventId + "'");
            string commandHeader = string.Empty;
            // Split() with no arguments splits on whitespace. An empty command text yields one
            // empty element, which matches no command.
            string commandText = commandManager.GetCommandData(eventId, true).Trim();
            string[] cmdData = commandText.Split();

            //get cmd
            if (cmdData.Length > 0)
            {
                commandHeader = cmdData[0].Trim();
            }

            //execute
            bool success = commandsDict.TryGetValue(commandHeader, out var command);
            if (success)
            {
                bool isExecuted = ExecuteCommand(command, cmdData);
                if (!isExecuted)
                {
                    Tools.Log("event '" + eventId + "' executing is failed");
                }
            }
            else
            {
                Tools.Log("command not found " + commandHeader);
            }
            Tools.Log("event '" + eventId + "' executing is completed");

            //notify
            if (command is ICommandNotify cmdNotify)
            {
                // A notification is queued even when the command was not found or failed. A failed
                // lookup leaves command null, so the plain branch is taken.
                notifyManager?.AddNotifyToQueue(data, translateManager, cmdNotify.ProcessMsg);
            }
            else
            {
                notifyManager?.AddNotifyToQueue(data, translateManager);
            }
        }

        /// <summary>
        /// checks all players is dead
        /// </summary>
        public bool IsAllPlayersDeadAndNoLifes(IReadOnlyCollection<NetworkUser> list)
        {
            if(list == null)
            {
                return true;
            }

            //check all players
            foreach (var p in list)
            {
                // A player counts as alive only when their master exists and is not out of lives.
                // Null users or masters count as dead, and an empty list counts as all dead.
                if (p?.master?.IsDeadAndOutOfLivesServer() == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// returns true if not ready to check event state
        /// </summary>
        public bool IsNotReadyForCheckEvent()
        {
            // Events wait while there is no local player or everyone is out of lives. With more
            // than one network user all of them are checked; otherwise only the local players are.
            int playerLocalCount = RoR2.NetworkUser.readOnlyLocalPlayersList?.Count ?? 0;

            //no players - do not check events
            if (playerLocalCount <= 0)
            {
                return true;
            }

            //all players are dead - do not check events
            if (RoR2.NetworkUser.readOnlyInstancesList?.Count > 1)
            {
                if (IsAllPlayersDeadAndNoLifes(RoR2.NetworkUser.readOnlyInstancesList))
                {
                    return true;
                }
            }
            else
            if (IsAllPlayersDeadAndNoLifes(RoR2.NetworkUser.readOnlyLocalPlayersList))
            {
                return true;
            }

            //do not check events in scenes
            string currentScene = SceneManager.GetActiveScene().name?.ToLower();
            // Also not ready in the intro, title and lobby scenes, or while the AI master catalog
            // is null. The scene name is compared in lowercase.
            return ("intro" == currentScene ||
                "title" == currentScene ||
                "lobby" == currentScene ||
                RoR2.MasterCatalog.allAiMasters == null);
        }

        public void Update()
        {
            //Reload all data
            if (Input.GetKeyDown(KeyCode.Home))
            {
                // The Home key reloads commands, translations and the command instances, even when
                // events are not being checked.
                InitCommands();
            }

            //not init and don't check events
            if (IsNotReadyForCheckEvent())
            {
                return;
            }

            if (isNeedFirstInit)
            {
                FirstInit();
                isNeedFirstInit = false;
            }

            //delay before executing to wait reset other scripts
            firstDelay -= Time.deltaTime;
            // Frames that are not ready return earlier, so only ready frames count down the delay.
            if (firstDelay > 0)
            {
                return;
            }

            // Ctrl+Keypad5 reads and processes every event in events_key.txt.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Keypad5))
            {
                eventsReaderByKey.ReadAndProcessAllOnKey(keyEventsPath);
            }

            //self kill
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.P))
            {
                try
                {
                    // Ctrl+P kills the first local player's body through its health component; any
                    // error is logged.
                    NetworkUser user = NetworkUser.readOnlyLocalPlayersList[0];
                    var body = user.master.GetBody();
                    if (body?.healthComponent)
                    {
                        body.healthComponent.Suicide();
                    }
                }
                catch (System.Exception ex)
                {
                    Tools.Logger.Log(string.Format("Selfkill error: {0}", ex));
                }
            }

            // Socket events are processed with the reader's own per-frame delay.
            eventsReader.ReadAndProcessAllWithDelayOnFrame(Time.deltaTime);
        }
    }
}
