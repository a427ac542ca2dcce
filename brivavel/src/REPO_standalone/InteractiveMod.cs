/*
 * Unity behaviour that drives the mod. Awake prepares logging and patches, Start builds the
 * services, readers and commands, and Update runs the schedulers and gameplay systems each frame.
 * Update also turns incoming viewer events into console commands. Update checks the game state
 * every frame and detects two changes: a level finishing generation, and entering the menu. On
 * these changes it clears tracked enemies, releases input locks and force-ends timed commands.
 * Gameplay work runs only while a level is generated, the game is not in the menu and a player is
 * alive. Event handling either runs the mapped command locally or asks the host to run it, then
 * announces it to all players.
 */
using EventsIO;
using EventsIO.Interfaces;
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using ModHelper.Wrappers;
using Newtonsoft.Json;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Patchers;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WebSocketIO;
using WebSocketSharp;

namespace REPO_standalone
{
    public sealed partial class InteractiveMod : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the last created instance, so other code can reach the running mod.
        /// </summary>
        public static InteractiveMod inst;

        /// <summary>
        /// Written to the log in Awake so each log file records which build produced it.
        /// </summary>
        private const string MOD_VERSION = "1.7.1";

        private readonly ServiceProvider serviceProvider = ServiceProvider.inst;

        /// <summary>
        /// Ticked every frame from Update, even in menus, so the periodic log flush keeps running
        /// outside levels.
        /// </summary>
        private ScheduleManager systemScheduleManager;
        /// <summary>
        /// Ticked only while IsReadyForCheckEvent passes, so its tasks pause in menus and during
        /// level generation.
        /// </summary>
        private ScheduleManager scheduleManager;
        private EventEmitter eventEmitter;

        private WebSocketEventsReader<SettingsData> eventsReader;
        private IEventsDataParser eventsParser;
        private ICommandManager commandManager;

        private UtilityConsole console = new UtilityConsole(Utils.logger);

        private readonly BufferedLogger logger = Utils.logger;
        private CommandListArgManager commandListArgManager = new CommandListArgManager();
        private ChaosEnemySpawner enemySpawner;

        /// <summary>
        /// Commands keyed by Id, rebuilt on each InitCommands call and passed to the network event
        /// processing.
        /// </summary>
        private Dictionary<string, IRepoStandaloneCommand> commands;
        private TranslationService translationService;

        /// <summary>
        /// Commands that hold running effects; OnMenuLevel calls ForceEnd on each so nothing
        /// carries over out of a level.
        /// </summary>
        private readonly List<IForceEnd> forceEndEvents = new List<IForceEnd>();
        /// <summary>
        /// Caps per-frame error logging from Update and the readiness check at 100 messages, so a
        /// repeating failure cannot flood the log.
        /// </summary>
        private LimitedLogWrapper limitedLogger;
        private LimitedLogWrapper limitedSceneLogger;

        private bool isAppConnected = false;

        private bool isAppConnectedProcessed = true;

        /// <summary>
        /// Values from the previous frame, so OnLevelGenerated and OnMenuLevel fire only on a
        /// change from false to true, not on every frame.
        /// </summary>
        private bool isLevelGeneratedLastCheck = false;
        private bool isMenuLevelLastCheck = false;

        public void Awake()
        {
            inst = this;
            // Keeps the mod alive across scene loads: 018's loader leaves the object unmarked.
            DontDestroyOnLoad(gameObject);

            // Done before the first log line of the session, so an oversized log file is cleared
            // and not appended to.
            Utils.LogClearBySize();

            limitedLogger = new LimitedLogWrapper(100, Utils.logger);
            limitedSceneLogger = new LimitedLogWrapper(50, Utils.logger);

            logger.LogInfo("InteractiveMod Awake");
            logger.LogInfo($"mod version {MOD_VERSION}");
            FlushLog();
            // Harmony patches are applied in Awake, before Start and before any Update.
            MainPatcher.InitPatch();
        }

        public void Start()
        {
            logger.LogInfo("InteractiveMod Start");

            // Order matters: services come first because the commands and readers resolve them
            // through the service provider. An exception stops the remaining steps but is only
            // logged, which leaves the mod partly initialised.
            try
            {
                // Registers the Newtonsoft-based parser before any service loads JSON data.
                UtilityJson.RegisterCustomGenerator(() => new JsonParser());

                logger.LogInfo("init mod services");
                InitServices();

                logger.LogInfo("init mod readers");
                InitReaders();

                logger.LogInfo("init mod commands");
                InitCommands(false);

                logger.LogInfo("mod initiation ends");
            }
            catch (Exception ex)
            {
                logger.LogError($"mod initiation error: {ex}");
            }
            FlushLog();
        }

        public void OnDestroy()
        {
            logger.LogInfo("InteractiveMod OnDestroy");
            FlushLog();
        }

        private void FlushLog()
        {
            logger.Flush(true);
        }

        private void InitServices()
        {
            eventEmitter = new EventEmitter();
            serviceProvider.RegisterEventEmitter(eventEmitter);

            systemScheduleManager = new ScheduleManager(logger, 0);
            serviceProvider.RegisterSystemScheduleManager(systemScheduleManager);
            // Flushes the buffered log every 5 seconds and once more when the task finishes.
            systemScheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                periodInSec = 5,
                periodicAction = FlushLog,
                finishAction = FlushLog
            }, false);

            scheduleManager = new ScheduleManager(logger, 0);
            serviceProvider.RegisterScheduleManager(scheduleManager);

            translationService = new TranslationService();
            translationService.LoadData();

            // Replaces the instance created by the field initializer, so the registered manager
            // and this field are the same object.
            commandListArgManager = new CommandListArgManager();
            serviceProvider.RegisterCommandListArgManager(commandListArgManager);
            commandListArgManager.LoadCommandsList();

            ChaosItemManager itemManager = new ChaosItemManager();
            serviceProvider.RegisterItemManager(itemManager);
            itemManager.LoadAllObjects();

            enemySpawner = new ChaosEnemySpawner();
            serviceProvider.RegisterEnemySpawner(enemySpawner);
        }

        public void InitCommands(bool needValidate)
        {
            // Cleared first so that a reinit does not register the same timers twice.
            forceEndEvents.Clear();

            Type interfaceType = typeof(IRepoStandaloneCommand);
            // Finds every concrete class in this assembly that implements IRepoStandaloneCommand
            // and creates it with its parameterless constructor.
            IEnumerable<Type> types = Assembly.GetExecutingAssembly().GetTypes()
                .Where(p => interfaceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);

            Utils.logger.LogInfo($"found {types.Count()} commands");
            commands = new Dictionary<string, IRepoStandaloneCommand>();
            foreach (var tp in types)
            {
                IRepoStandaloneCommand cmd = Activator.CreateInstance(tp) as IRepoStandaloneCommand;
                if (cmd != null)
                {
                    console.RegisterCommand(cmd);

                    // When two classes share an Id, the later one found wins in the dictionary.
                    // Both are still registered with the console.
                    if (commands.ContainsKey(cmd.Id))
                        Utils.logger.LogWarning($"repeated id command {cmd.Id}. The command will replace existed.");
                    commands[cmd.Id] = cmd;

                    if (cmd is IForceEnd asForceEnd)
                        forceEndEvents.Add(asForceEnd);

                    Utils.logger.LogInfo($"init command '{cmd.Id}' complete");
                }
                else
                {
                    Utils.logger.LogError($"init command '{cmd.Id}' failed");
                }
            }
            Utils.logger.LogInfo($"found {commands.Count} commands and {forceEndEvents.Count} timers");

            logger.LogInfo("init HelperCommandManager");
            commandManager = new HelperCommandManagerFormatted(logger);
            // Loads the mapping from event IDs to command lines from commands.data in the mod
            // folder.
            commandManager.InitFromFile(Utils.GetRelativeModFilePath("commands.data"));

            int count = commandManager.GetCommands().Length;
            Utils.logger.LogInfo($"found {count} events");

            // Start and ReinitMod both pass false, so validation of each command line only runs
            // for callers that ask for it.
            if (!needValidate)
                return;

            Utils.logger.LogInfo($"validate commands");
            foreach (string commandLine in commandManager.GetCommands())
            {
                if (!console.IsValidCommandLine(commandLine?.Trim()))
                    Utils.logger.LogError($"Command line '{commandLine}' invalid");
            }
            Utils.logger.LogInfo("init HelperCommandManager ends");
        }

        /// <summary>
        /// Handles one viewer event. An empty ID is rejected. On a client, events that must run on
        /// the host are sent to the host by RPC together with the local player's view ID, and the
        /// announcement is shown at once without waiting for the host. Otherwise the command line
        /// mapped to the ID runs through the console, and the event is announced locally and to
        /// other players only if the run reports success.
        /// </summary>
        private void ProcessEvent(IEventsData data)
        {
            string eventID = data.EventID;
            if (string.IsNullOrEmpty(eventID))
            {
                Utils.logger.LogError("ProcessEvent eventID is null or empty");
                return;
            }

            if (!GameUtils.IsMaster && ChaosModNetwork.NeedRunFromHost(eventID))
            {
                logger.LogInfo($"Try to execute network event: '{eventID}'");
                ChaosModNetwork.RequestClientEventRPC(GameUtils.LocalPlayer.photonView.ViewID, eventID, data.Lang, data.Username);
                NotifyEvent(data.EventID, data.Lang, data.Username, false);
                ChaosModNetwork.RequestNotifyOtherRPC(data.EventID, data.Lang, data.Username);
            }
            else
            {
                logger.LogInfo($"Try to execute event: '{eventID}'");
                string command = commandManager.GetCommandData(eventID, true)?.Trim();
                try
                {
                    logger.LogInfo($"Command: {command}");
                    if (console.RunCommand(command, data, null))
                    {

                        logger.LogInfo($"Event '{data.EventID}' executing is completed");
                        NotifyEvent(data.EventID, data.Lang, data.Username, false);
                        ChaosModNetwork.RequestNotifyOtherRPC(data.EventID, data.Lang, data.Username);
                    }
                    else
                        logger.LogDebugError($"Event '{data.EventID}' executing is failed");
                }
                catch (Exception ex)
                {
                    logger.LogError($"ProcessCommands '{data.EventID}' unexpected error: {ex}");
                }
            }
        }

        /// <summary>
        /// Builds the text from translations, for example "viewer &lt;template&gt; '&lt;label&gt;'"
        /// when no username is given. It always shows a UI message and also posts to the truck chat
        /// unless ignoreTruck is set.
        /// </summary>
        public void NotifyEvent(string eventID, string lang, string username, bool ignoreTruck)
        {
            string label = translationService.translation.GetTrans(eventID, lang);
            string templateMsg = translationService.translation.GetTrans("%template_msg%", lang);
            string message = $"{username ?? "viewer"} {templateMsg} '{label}'";
            if (!ignoreTruck)
                GameUtils.SendTruckChatMessage(message);
            GameUtils.ShowUIMessage(message);
        }

        /// <summary>
        /// Runs once each time a new level finishes generating and drops enemy bookkeeping from the
        /// previous level.
        /// </summary>
        private void OnLevelGenerated()
        {
            try
            {
                Utils.logger.LogInfo("OnLevelGenerated triggered");

                SemiFunc_EnemySpawnPatcher.ClearBlockEnemies();
                EnemyParentPatcher.ClearEnemies();
                enemySpawner?.ClearSpawnedEnemies();
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"OnLevelGenerated {ex}");
            }
        }

        /// <summary>
        /// Runs once on entering the menu. It releases blocked and held inputs, clears enemy
        /// tracking and force-ends every timed command. Each ForceEnd has its own try, so one
        /// failing timer does not stop the rest.
        /// </summary>
        private void OnMenuLevel()
        {
            try
            {
                Utils.logger.LogInfo("OnMenuLevel triggered");

                ChaosInputManager.UnblockAll();
                ChaosInputManager.UnholdAll();

                SemiFunc_EnemySpawnPatcher.ClearBlockEnemies();
                EnemyParentPatcher.ClearEnemies();
                enemySpawner?.ClearSpawnedEnemies();
                foreach (IForceEnd cmdTimer in forceEndEvents)
                {
                    try
                    {
                        cmdTimer.ForceEnd();
                    }
                    catch (Exception ex)
                    {
                        Utils.logger.LogError($"OnMenuLevel force end for {cmdTimer.Id} error: {ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"OnMenuLevel {ex}");
            }
        }

        /// <summary>
        /// Also acts as the state tracker, since it fires the level and menu transitions as a side
        /// effect. It returns true only in a generated, non-menu level with a living player. A
        /// failed alive check is logged and still counts as ready, while any other exception counts
        /// as not ready.
        /// </summary>
        private bool IsReadyForCheckEvent()
        {
            try
            {
                bool isLevelGeneratedCurrentCheck = LevelGenerator.Instance.Generated;
                if (isLevelGeneratedLastCheck != isLevelGeneratedCurrentCheck && isLevelGeneratedCurrentCheck)
                    OnLevelGenerated();
                isLevelGeneratedLastCheck = isLevelGeneratedCurrentCheck;

                bool isMenuCurrentCheck = SemiFunc.MenuLevel();
                if (isMenuLevelLastCheck != isMenuCurrentCheck && isMenuCurrentCheck)
                    OnMenuLevel();
                isMenuLevelLastCheck = isMenuCurrentCheck;

                if (!isLevelGeneratedCurrentCheck || isMenuCurrentCheck)
                    return false;

                try
                {
                    if (!GameUtils.AnyPlayerAlive())
                        return false;
                }
                catch (Exception ex)
                {
                    limitedLogger.LogError($"IsReadyForCheckEvent alive check error: {ex}");
                }
                return true;
            }
            catch (Exception ex)
            {
                limitedLogger.LogError($"IsReadyForCheckEvent error: {ex}");
            }
            return false;
        }

        public void Update()
        {
            try
            {
                float dtInSec = Time.deltaTime;

                // Runs before the readiness check, so system tasks run on every frame.
                systemScheduleManager.OnUpdate(dtInSec);

                SettingsManager.OnUpdate();

                if (IsReadyForCheckEvent())
                {
                    enemySpawner.OnUpdate(dtInSec);
                    scheduleManager.OnUpdate(dtInSec);
                    eventEmitter.TriggerOnUpdateEvent(this, dtInSec);
                    // Viewer events are read only while a level is ready, so events that arrive in
                    // menus wait until a level is ready.
                    eventsReader.ReadAndProcessAllWithDelayOnFrame(dtInSec);

                    ChaosModNetwork.ProcessNetworkEvents(commandManager, commands);
                }
            }
            catch (Exception ex)
            {
                limitedLogger.LogError($"OnUpdate error: {ex}");
            }
        }

        /// <summary>
        /// Reloads commands at runtime. OnMenuLevel runs first so that timers from the old command
        /// instances are ended before the instances are replaced. The argument lists are reloaded
        /// before InitCommands builds the new commands.
        /// </summary>
        public void ReinitMod()
        {
            try
            {
                logger.LogInfo("ReinitMod starts");
                FlushLog();

                OnMenuLevel();

                commandListArgManager.LoadCommandsList();
                InitCommands(false);
                logger.LogInfo("ReinitMod ends");
            }
            catch (Exception ex)
            {
                logger.LogError($"ReinitMod error: {ex}");
            }
            FlushLog();
        }
    }
}
