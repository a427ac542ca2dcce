/*
 * Starts the mod and drives it from the game's tick loop. The constructor sets up logging, sorts
 * vehicle models and registers shared services with the ServiceProvider singleton. Each tick then
 * advances every updatable service by the elapsed seconds and processes incoming WebSocket events.
 * Events are mapped to console commands through commands.data. A config-changed handler only
 * raises a flag, and ResetGameModeTimer acts on it later from the tick by stopping and restarting
 * the game mode (road, teleport, finish, entities, car rain).
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.UI;
using GardaTec.Data;
using GardaTec.Services;
using GardaTec.Tools;
using WebSocketIO;

namespace GardaTec
{
    public partial class MainMod : Script
    {
        /// <summary>
        /// Assigned in the constructor, so other code can reach the running instance without it
        /// being passed around.
        /// </summary>
        public static MainMod inst;
        private readonly ServiceProvider serviceProvider = ServiceProvider.inst;
        private readonly BufferedLogger logger;
        private ScheduleManager scheduleManager;
        private EventEmitter eventEmitter;
        private AlertService alertService;
        private SettingsService settingsService;
        private CommandArgsReader commandArgsReader;
        private ICommandManager commandManager;
        public UtilityConsole console;

        private ContainerSpawner containerSpawner;
        private TeleportationService teleportationService;
        private FinishService finishService;
        private CarRainSpawner carRainSpawner;
        private EntityService entityService;
        private WinCounterService winCounterService;

        private WebSocketEventsReader<Settings> eventsReader;
        private IEventsDataParser eventsParser;

        private readonly bool isLoaded;
        /// <summary>
        /// Stays true until the first ResetGameModeTimer call finds no pending startup delay, so
        /// only a config change that arrives before then gets the 3-second wait.
        /// </summary>
        private bool isFirstStart = true;
        private DateTime lastTime;

        private bool isAppConnected;

        private const float WEATHER_CHECK_TIME_IN_SEC = 60f;
        /// <summary>
        /// Seconds accumulated toward the next weather check; it is reset to zero on each check, so
        /// any overshoot past 60 is dropped.
        /// </summary>
        private float currentTime;

        // GameMode Timer and Resetter
        private bool needResetGameMode;
        /// <summary>
        /// Counts down only while isFirstStart is true, and is set to 3 by the config handler on
        /// first start.
        /// </summary>
        private float resetTimerInSec;

        /// <summary>
        /// The event handlers are attached first, but OnTick returns early until isLoaded is set at
        /// the very end of this constructor.
        /// </summary>
        public MainMod()
        {
            inst = this;

            Tick += OnTick;
            KeyDown += MainMod_KeyDown;
            Aborted += MainMod_Aborted;

            logger = new BufferedLogger(BaseDirectory, "latest_log.txt", false, 50);
            var assName = Assembly.GetExecutingAssembly().GetName();
            // The log file is cleared before the first entry, so each session starts with a fresh
            // latest_log.txt.
            logger.LogClear();
            logger.LogInfo("Logger initiated. Dll " + assName.FullName);
            logger.LogInfo($"Game version {Game.FileVersion}");

            console = new UtilityConsole(logger);

            HelperVehicles.Init();

            InitServices();

            InitEventReaders();

            // Taken last, so the first tick's delta measures time since construction finished.
            lastTime = DateTime.Now;

            isLoaded = true;
        }

        /// <summary>
        /// The order matters: the emitter must exist before SettingsService, which receives it, and
        /// each service is registered before later steps read it back through serviceProvider.
        /// </summary>
        private void InitServices()
        {
            // init logger
            serviceProvider.RegisterLog(logger);
            // init EventEmitter
            eventEmitter = new EventEmitter();
            serviceProvider.RegisterEventEmitter(eventEmitter);
            // init ScheduleManager
            scheduleManager = new ScheduleManager(logger);
            // Registered before the flush task is queued on it; the task calls FlushLog every 5
            // seconds and once more as its finish action.
            serviceProvider.RegisterScheduleManager(scheduleManager);
            // schedule periodic log flush
            scheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                periodicAction = FlushLog,
                finishAction = FlushLog,
                periodInSec = 5f
            });
            // init alert service
            alertService = new AlertService(BaseDirectory);
            serviceProvider.RegisterAlertService(alertService);
            // init SettingsService
            settingsService = new SettingsService(eventEmitter);
            serviceProvider.RegisterSettingsService(settingsService);
            // init command args reader
            commandArgsReader = new CommandArgsReader(logger);
            serviceProvider.RegisterCommandArgsReader(commandArgsReader);

            // Show notification
            serviceProvider.alertService.ShowMessageAtStarting();

            // init containerSpawner
            containerSpawner = new ContainerSpawner();
            serviceProvider.RegisterContainerSpawner(containerSpawner);

            // MathHelper receives the same spawner instance that was just registered, so both read
            // the same road data.
            MathHelper.Init(containerSpawner);

            // init EntityService
            entityService = new EntityService();
            serviceProvider.RegisterEntityService(entityService);

            // init carRainSpawner
            carRainSpawner = new CarRainSpawner();

            // Subscribe to config changed event
            eventEmitter.ReplaceOrAddOnConfigChanged_ThreadSafeHandler("reset_game_mode", (sender, settings) =>
            {
                // Several config changes before the next tick collapse into a single pending
                // reset.
                if (needResetGameMode)
                {
                    return;
                }

                if (isFirstStart)
                {
                    // Example: at 60 ticks per second, 3 seconds is about 180 ticks of countdown
                    // in ResetGameModeTimer before the first StartGameMode.
                    resetTimerInSec = 3f;
                }

                needResetGameMode = true;
            });
        }
        
        /// <summary>
        /// Console commands are registered before the command file is read, so that validation can
        /// check each line against the known commands.
        /// </summary>
        public void InitCommands(bool isNeedValidate)
        {
            console.RegisterCommand(new Events.ShuffleKeys());
            console.RegisterCommand(new Events.SuperJumps());
            console.RegisterCommand(new Events.SuperSpeed());
            console.RegisterCommand(new Events.Meteors());
            console.RegisterCommand(new Events.SpawnVeh());
            console.RegisterCommand(new Events.SpawnRandomVeh());
            console.RegisterCommand(new Events.RandomClothing());
            console.RegisterCommand(new Events.TeleportToStart());
            console.RegisterCommand(new Events.ViewFromTop());
            console.RegisterCommand(new Events.Ragdoll());
            console.RegisterCommand(new Events.Drugs());

            commandManager = new HelperCommandManagerFormatted(logger);
            commandManager.InitFromFile(GetRelativeModFilePath("commands.data"));

            if (!isNeedValidate)
            {
                return;
            }
            
            logger.LogInfo("init HelperCommandManager");

            // Invalid lines are only logged and are not removed; the log shows the untrimmed line.
            foreach (var command in commandManager.GetCommands())
            {
                var line = command?.Trim();

                if (!console.IsValidCommandLine(line))
                {
                    logger.LogError($"Command line '{command}' invalid");
                }
            }
        }

        /// <summary>
        /// Looks up the command text mapped to the event ID and runs it with the event data. The
        /// alert is shown only when RunCommand reports success.
        /// </summary>
        private void ProcessEvent(IEventsData data)
        {
            var id = data.EventID;
            if (string.IsNullOrEmpty(id))
            {
                logger.LogError($"ProcessEvent eventID is null or empty");
                return;
            }

            logger.LogInfo($"Try to execute event: '{id}'");

            // The null-conditional keeps an unknown ID from throwing here; the null command is
            // then passed on to RunCommand.
            var command = commandManager.GetCommandData(id)?.Trim();

            try
            {
                logger.LogInfo($"Command: {command}");

                if (console.RunCommand(command, data))
                {
                    logger.LogInfo($"Event '{data.EventID}' executing is completed");
                    alertService.NotifyEvent(data);
                }
                else
                {
                    logger.LogDebugError($"Event '{data.EventID}' executing is failed");
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so it does not propagate to the
                // caller.
                logger.LogError($"ProcessCommands '{data.EventID}' unexpected error: {e}");
            }
        }

        private void FlushLog()
        {
            logger.Flush(true);
        }

        // Event
        private void MainMod_Aborted(object sender, EventArgs e)
        {
            FlushLog();

            StopGameMode();
        }

        /// <summary>
        /// The null checks are needed because the first reset calls this before StartGameMode has
        /// ever created the teleportation and finish services.
        /// </summary>
        private void StopGameMode()
        {
            // destroy
            containerSpawner?.DeleteRoad();

            // stop teleportationService
            if (teleportationService != null)
            {
                teleportationService.isActivated = false;
            }

            // stop finishService
            if (finishService != null)
            {
                finishService.isActivated = false;
            }

            // stop entity service
            entityService?.Stop();

            // stop carRainSpawner
            carRainSpawner?.Stop();
        }

        /// <summary>
        /// SpawnRoad has to run before TeleportationService is built, because its constructor reads
        /// the road's middle and start height. A new teleportation, finish and win-counter service
        /// is created on every start and registered again with the provider.
        /// </summary>
        private void StartGameMode()
        {
            GameScriptService.DisableScripts();

            // init road
            containerSpawner.SpawnRoad();

            // init teleportation
            teleportationService =
                new TeleportationService(containerSpawner.GetMiddleOfRoad(), containerSpawner.StartPosition.Z);
            teleportationService.InitCheckFallingTask();
            teleportationService.isActivated = true;
            teleportationService.CharacterStartPosition();
            serviceProvider.RegisterTeleportationService(teleportationService);

            // init FinishService
            finishService = new FinishService();
            finishService.InitCheckFinishTask();
            finishService.isActivated = true;
            serviceProvider.RegisterFinishService(finishService);

            // init weather
            World.Weather = (Weather) serviceProvider.settingsService.Settings.Weather;

            // make player strong
            GameScriptService.MakePlayerStrong();

            // start entity service
            entityService.Start();

            // start carRainSpawner
            carRainSpawner.Start();

            // init winCounter
            winCounterService = new WinCounterService();
            serviceProvider.RegisterWinCounterService(winCounterService);
        }

        public string GetRelativeModFilePath(string fname)
        {
            return GetRelativeFilePath(fname);
        }
        
        /// <summary>
        /// Example: with the 3-second delay set, each tick subtracts its dt until the timer is ≤ 0.
        /// On that tick isFirstStart flips, and the pending reset runs in the same call.
        /// </summary>
        private void ResetGameModeTimer(float dtInSec)
        {
            if (isFirstStart)
            {
                if (resetTimerInSec > 0f)
                {
                    resetTimerInSec -= dtInSec;
                    return;
                }
                
                isFirstStart = false;
            }
            
            if (needResetGameMode)
            {
                needResetGameMode = false;
                ResetGameMode();
            }
        }
        
        /// <summary>
        /// Stopping first removes the previous road and deactivates the old services before new
        /// ones are created.
        /// </summary>
        private void ResetGameMode()
        {
            StopGameMode();
            StartGameMode();
        }

        private void MainMod_KeyDown(object sender, KeyEventArgs e)
        {
            eventEmitter.TriggerKeyDownEvent(this, e.KeyCode);
        }

        // Tick
        private void OnTick(object sender, EventArgs e)
        {
            if (!isLoaded)
            {
                return;
            }

            // Measured from the last tick that completed; because the early returns skip the
            // update of lastTime, the next delta includes any loading or cutscene time.
            var dtInSec = (float) (DateTime.Now - lastTime).TotalSeconds;

            if (Game.IsLoading || Game.IsCutsceneActive)
            {
                return;
            }

            GameScriptService.Update(dtInSec);

            eventEmitter.TriggerOnUpdateEvent(this, dtInSec);
            settingsService.OnUpdate(dtInSec);
            scheduleManager.OnUpdate(dtInSec);
            alertService.OnUpdate(dtInSec);

            eventsReader.ReadAndProcessAllWithDelayOnFrame(dtInSec);

            CheckWeather(dtInSec);

            ResetGameModeTimer(dtInSec);
            
            // Updated only after all services have run, so skipped ticks are not counted here.
            lastTime = DateTime.Now;
        }

        /// <summary>
        /// Reapplies the weather from settings once a minute, but only while isAppConnected is
        /// true. Example: at dt 0.5 the check fires on the 121st tick, at 60.5 seconds.
        /// </summary>
        private void CheckWeather(float dtInSec)
        {
            if (!isAppConnected)
            {
                return;
            }

            currentTime += dtInSec;
            if (currentTime > WEATHER_CHECK_TIME_IN_SEC)
            {
                currentTime = 0f;

                var weather = (Weather) serviceProvider.settingsService.Settings.Weather;
                if (World.Weather != weather)
                {
                    World.Weather = weather;
                }
            }
        }
    }
}
