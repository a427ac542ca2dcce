/*
 * A persistent Unity component drives the mod: Awake installs Harmony patches and hooks chat
 * commands, Start builds translation, scheduling, event readers, the notification overlay and
 * command registries, and Update polls event files while the main forest scene is active. An event
 * ID is mapped through commandManager to a command line, run by console, and on success queued as
 * an on-screen notification. Chat messages caught by CoopServerCallbacksPatcher go to netConsole
 * instead. Mouse and FOV preferences changed by commands are restored on quit, and if the object
 * is destroyed while not quitting, a fresh copy is created.
 */
using System;
using System.IO;
using forest_mod.Commands;
using forest_mod.Helpers;
using forest_mod.Services;
using forest_server_mod.Pacthers;
using forest_server_mod.Services;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace forest_mod
{
    public class InteractiveMod : MonoBehaviour
    {
        private EventsIO.Interfaces.IEventsReaderOnFrame eventsReader;
        private ICommandManager commandManager;
        /// <summary>
        /// Public and replaced wholesale by the debug reinit, which drops every command registered
        /// on the old instance.
        /// </summary>
        public UtilityConsole console = new UtilityConsole(LoggerFactory.Logger);
        private EventsIO.Interfaces.IEventsReaderOnKey eventsReaderByKey;
        private EventsIO.Interfaces.IEventsDataParser eventsParser;
        private NotifyFade notifyService;
        /// <summary>
        /// Not recreated on debug reinit; InitCommands registers the same Ids again, which
        /// overwrites the earlier entries.
        /// </summary>
        public NetConsole netConsole = new NetConsole(LoggerFactory.Logger);
        /// <summary>
        /// Caps how many scene-check exceptions IsReadyForCheckEvent logs; InitOthersManagers
        /// resets the counter.
        /// </summary>
        private const int CHECK_EVENT_ERRORS_LIMIT = 50;
        private int checkEventErrorsLimit = CHECK_EVENT_ERRORS_LIMIT;
        /// <summary>
        /// Set only in OnApplicationQuit, so OnDestroy can tell shutdown apart from the object
        /// being destroyed during play.
        /// </summary>
        private bool isQuiting = false;
        private string keyEventsPath;
        /// <summary>
        /// These three are kept as fields so SetDefaultUsersSettings can restore the player's
        /// original values on quit.
        /// </summary>
        private ChangePlayerMouseInvert mouseInvertCommand;
        private ChangePlayerMouseSensitivity mouseSensitivityCommand;
        private ChangePlayerFov fovCommand;

        static InteractiveMod()
        {
            // The client writes this game's events to GarviVik_InteractiveModData/events.txt in the game folder.
            UtilitySettings.BaseFolder = "GarviVik_InteractiveModData";
        }

        /// <summary>
        /// Strips the prefix plus one separator character, so with prefix "bft_cmd" the message
        /// "bft_cmd user|cmd|arg" becomes "user|cmd|arg"; a message no longer than the prefix makes
        /// Substring throw, which the calling patch's catch swallows. No fallback is passed, so
        /// unknown IDs are only logged.
        /// </summary>
        public void ProcessClientCommand(string arg)
        {
            LoggerFactory.Logger.Log("ProcessClientCommand triggered");
            netConsole.RunCommand(arg.Substring(CoopServerCallbacksPatcher.CmdPrefix.Length + 1));
        }

        public void Awake()
        {
            LoggerFactory.Logger.Log("InteractiveMod Awake");
            // Keeps the component across scene loads; without it the event polling would end at
            // the first scene change.
            DontDestroyOnLoad(this.gameObject);
            // Guarded by a static flag inside InitPatch, so copies recreated in OnDestroy don't
            // patch twice.
            MainPatcher.InitPatch();
            // Overwrites the static hook, so the newest InteractiveMod instance receives chat
            // commands.
            CoopServerCallbacksPatcher.OnCommandTriggered = ProcessClientCommand;
        }

        public void Start()
        {
            LoggerFactory.Logger.Log("InteractiveMod Start");
            // Runs first so translation and the schedule manager exist before readers,
            // notifications or commands use them.
            InitOthersManagers();
            eventsParser = new EventsIO.EventsDataParser(LoggerFactory.Logger.Log);
            // Polls events.txt under the base folder and hands each parsed event to ProcessEvent.
            eventsReader = new EventsIO.EventsReaderOnFrame(Path.Combine(UtilitySettings.BaseFolder, "events.txt"), ProcessEvent, eventsParser, LoggerFactory.Logger.Log, LoggerFactory.Logger.Log);
            keyEventsPath = Path.Combine(UtilitySettings.BaseFolder, "events_key.txt");
            // This reader takes its file path per call; Update passes keyEventsPath when Ctrl+H is
            // pressed.
            eventsReaderByKey = new EventsIO.EventsReaderOnKey(ProcessEvent, eventsParser, LoggerFactory.Logger.Log, LoggerFactory.Logger.Log);
            // Added to this same persistent object, so the notification overlay survives scene
            // loads too.
            notifyService = gameObject.AddComponent<NotifyFade>();
            // true makes InitCommands check every line of commands.data against the registered
            // console commands.
            InitCommands(true);
        }

        public void OnDestroy()
        {
            LoggerFactory.Logger.Log("InteractiveMod OnDestroy");
            // Recreates the component on a new object so the mod keeps running, and points
            // Loader.HookObj at that object.
            if (!isQuiting)
            {
                LoggerFactory.Logger.Log("InteractiveMod reinit mod script");
                var reinitMod = new GameObject();
                reinitMod.AddComponent(typeof(InteractiveMod));
                reinitMod.SetActive(true);
                Loader.HookObj = reinitMod;
            }
        }

        /// <summary>
        /// Each preference is restored only if its command reports activation, using the base value
        /// that command saved; an exception skips the remaining restores, keeps those already done,
        /// and is only logged.
        /// </summary>
        private void SetDefaultUsersSettings()
        {
            try
            {
                if (mouseInvertCommand?.IsEventWasActivated ?? false)
                    PlayerPreferences.MouseInvert = mouseInvertCommand.BaseUserMouseInvertState;
                if (mouseSensitivityCommand?.IsEventWasActivated ?? false)
                {
                    PlayerPreferences.MouseSensitivityX = mouseSensitivityCommand.BaseUserMouseSensitivityX;
                    PlayerPreferences.MouseSensitivityY = mouseSensitivityCommand.BaseUserMouseSensitivityY;
                }

                if (fovCommand?.IsEventWasActivated ?? false)
                    PlayerPreferences.Fov = fovCommand.BaseUsersFov;
                LoggerFactory.Logger.Log("Set all users settings to default");
            }
            catch
            {
                LoggerFactory.Logger.Log("Can't set users settings to default");
            }
        }

        public void OnApplicationQuit()
        {
            LoggerFactory.Logger.Log("InteractiveMod OnApplicationQuit");
            SetDefaultUsersSettings();
            // Unity calls this before OnDestroy at shutdown, so setting the flag here stops
            // OnDestroy from spawning a replacement.
            isQuiting = true;
        }

        /// <summary>
        /// Fallback handed to console.RunCommand for command text it has no registered command for;
        /// the text is passed to Game.RunConsoleCommand.
        /// </summary>
        public static void ProcessStandardCommand(string command)
        {
            LoggerFactory.Logger.Log("InteractiveMod add standard command '" + command + "' to queue");
            Game.RunConsoleCommand(command);
        }

        public void InitLogFlushTask()
        {
            // Every 5 seconds flushes the logger; if it isn't a BufferedLogger the action does
            // nothing.
            ScheduleFactory.Instance.NewPeriodicTask(new PeriodicTaskData
            {
                periodicAction = () => (LoggerFactory.Logger as BufferedLogger)?.Flush(true),
                periodInSec = 5f
            });
        }

        public void InitOthersManagers()
        {
            LoggerFactory.Logger.Log("init HelperLanguages");
            TranslationFactory.Init();
            LoggerFactory.Logger.Log("init ScheduleManager");
            // The log flush task below is registered on the manager just rebuilt here.
            ScheduleFactory.ReinitScheduleManager();
            InitLogFlushTask();
            checkEventErrorsLimit = CHECK_EVENT_ERRORS_LIMIT;
        }

        /// <summary>
        /// spawnEnemy, killEnemiesInRange and quickChop are registered on both consoles, so network
        /// and local triggers run the same instances. commandManager is rebuilt from commands.data
        /// even when validation is skipped.
        /// </summary>
        public void InitCommands(bool isNeedValidate)
        {
            // New instances each call, so the restore on quit only sees activations made since the
            // last init.
            mouseInvertCommand = new ChangePlayerMouseInvert();
            mouseSensitivityCommand = new ChangePlayerMouseSensitivity();
            fovCommand = new ChangePlayerFov();

            var spawnEnemy = new SpawnEnemy();
            var killEnemiesInRange = new KillAllEnemiesInRange();
            var quickChop = new GivePlayerQuickTreeChop();

            netConsole.RegisterCommand(spawnEnemy);
            netConsole.RegisterCommand(killEnemiesInRange);
            netConsole.RegisterCommand(quickChop);

            console.RegisterCommand(new ChangeSpeed());
            console.RegisterCommand(new ChangePlayerHP());
            console.RegisterCommand(new ChangePlayerThirst());
            console.RegisterCommand(new ChangePlayerFullness());
            console.RegisterCommand(new ChangePlayerEnergy());
            console.RegisterCommand(new ChangeJumpHeight());
            console.RegisterCommand(new ChangeOutfit());
            console.RegisterCommand(new SpawnItem());
            console.RegisterCommand(spawnEnemy);
            console.RegisterCommand(new SpawnEnemyAlt());
            console.RegisterCommand(new GodMode());
            console.RegisterCommand(killEnemiesInRange);
            console.RegisterCommand(quickChop);
            console.RegisterCommand(mouseInvertCommand);
            console.RegisterCommand(mouseSensitivityCommand);
            console.RegisterCommand(fovCommand);
            console.RegisterCommand(new ItemsRain("meatgeddon"));
            console.RegisterCommand(new ItemsRain("boozegeddon"));
            console.RegisterCommand(new ItemsRain("loggeddon"));
            console.RegisterCommand(new ItemsRain("molotovgeddon"));
            console.RegisterCommand(new BringDown());
            console.RegisterCommand(new Earthquake());
            console.RegisterCommand(new KickToSky());
            console.RegisterCommand(new RevivePlayer());

            commandManager = new HelperCommandManagerFormatted(LoggerFactory.Logger, "commands.data");
            if (!isNeedValidate)
            {
                return;
            }
            LoggerFactory.Logger.Log("init HelperCommandManager");
            // Only logs invalid lines; nothing is removed from commandManager.
            foreach (var line in commandManager.GetCommands())
            {
                if (!console.IsValidCommandLine(line?.Trim()))
                {
                    LoggerFactory.Logger.Log("command line '" + line + "' invalid");
                }
            }
        }

        /// <summary>
        /// Empty IDs are dropped, the settings-update ID reloads settings instead of running a
        /// command, and any other ID is looked up in commandManager; an unknown ID gives a null
        /// command line, which still goes to ProcessCommands.
        /// </summary>
        private void ProcessEvent(EventsIO.Interfaces.IEventsData data)
        {
            var eventId = data.EventID;
            if (string.IsNullOrEmpty(eventId))
            {
                return;
            }

            if (eventId == UtilitySettings.CommandUpdateSettingsID)
            {
                SettingsFactory.LoadSettings();
                LoggerFactory.Logger.Log("settings reloaded");
                return;
            }
            LoggerFactory.Logger.Log("try to execute event: '" + eventId + "'");
            var commandLine = commandManager.GetCommandData(eventId)?.Trim();
            ProcessCommands(commandLine, data);
        }

        private void ProcessCommands(string commandLine, EventsIO.Interfaces.IEventsData data)
        {
            LoggerFactory.Logger.Log("command: " + commandLine);
            // Success queues a notification with the event's user, language and ID; failure is
            // only logged.
            if (console.RunCommand(commandLine, data, ProcessStandardCommand))
            {
                LoggerFactory.Logger.Log("event '" + data.EventID + "' executing is completed");
                NotifyFactory.Instance.AddNotifyToQueue(data);
                return;
            }
            LoggerFactory.Logger.LogDebugError("event '" + data.EventID + "' executing is failed");
        }

        /// <summary>
        /// Events are processed only in the scene named ForestMain_v08; an exception counts as not
        /// ready and is logged at most CHECK_EVENT_ERRORS_LIMIT times until the next
        /// InitOthersManagers.
        /// </summary>
        public bool IsReadyForCheckEvent()
        {
            try
            {
                if (SceneManager.GetActiveScene().name != "ForestMain_v08")
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                if (checkEventErrorsLimit > 0)
                {
                    LoggerFactory.Logger.LogDebugError($"checkEventErrorsLimit error: {e}");
                    checkEventErrorsLimit--;
                }
                return false;
            }
        }

        public void Update()
        {
            try
            {
                DebugHotkeysOnUpdate();
                if (IsReadyForCheckEvent())
                {
                    eventsReader.ReadAndProcessAllWithDelayOnFrame(Time.deltaTime);
                    // Left Ctrl held plus H pressed this frame reads events_key.txt once.
                    if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.H))
                    {
                        eventsReaderByKey.ReadAndProcessAllOnKey(keyEventsPath, false);
                    }
                }
                else
                {
                    Game.ResetCounters();
                }
                // Notifications and scheduled tasks advance every frame, even outside the main
                // scene, so running timers keep counting.
                NotifyFactory.Instance.Update(notifyService);
                ScheduleFactory.Instance.OnUpdate(Time.deltaTime);
            }
            catch (Exception ex)
            {
                // A failing frame is logged and the next frame tries again; exceptions never leave
                // Update.
                LoggerFactory.Logger.Log($"onUpdate error: {ex}");
            }
        }

        /// <summary>
        /// Debug mode is only the presence of a .debug file in the base folder, checked on each
        /// call.
        /// </summary>
        public bool IsDebugMode() => File.Exists(Path.Combine(UtilitySettings.BaseFolder, ".debug"));

        /// <summary>
        /// Home in debug mode rebuilds the mod in place: pending tasks are finished, queued
        /// notifications dropped, a new local console made, then managers, overlay settings,
        /// pictures and commands reloaded. The console must be replaced before InitCommands so
        /// commands register on the new one.
        /// </summary>
        public void DebugHotkeysOnUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Home) && IsDebugMode())
            {
                LoggerFactory.Logger.Log("ReinitMod");
                ScheduleFactory.Instance.FinishAllImmediatly();
                NotifyFactory.Instance.ClearQueue();
                console = new UtilityConsole(LoggerFactory.Logger);
                InitOthersManagers();
                notifyService.LoadFadeSettings();
                notifyService.ReloadPictures();
                InitCommands(true);
            }
        }
    }
}
