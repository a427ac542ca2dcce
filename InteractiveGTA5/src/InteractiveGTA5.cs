/*
 * The script entry point: its constructor hooks the game's tick, key and abort events, builds
 * shared services, opens a WebSocket event reader and registers, by reflection, every console
 * command class found. An incoming event id is turned into a command line by the command manager
 * and run on the console; success shows a notification and a particle effect on the player. Each
 * tick computes the frame delta. It force-stops running events on death, loading or screen
 * fade-out, as the settings allow. While the player is alive and the game is not loading, it pumps
 * the reader, notifications, scheduled tasks and update handlers. The ] key stops events, [
 * deletes spawns, and holding B shows the timers panel.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using InteractiveGTA5.Events;
using WebSocketIO;
using System.Collections.Generic;
using System.Linq;
using EventsIO;

namespace InteractiveGTA5
{
    public class InteractiveGTA5 : Script
    {
        /// <summary>
        /// End time of the previous tick; OnTick subtracts it from now to get dt.
        /// </summary>
        DateTime lastTime;

        private const string MOD_VERSION = "1.3.1";

        // helper services
        private readonly HelperServices helperServices = HelperServices.inst;
        private ICommandManager commandManager;
        private WebSocketEventsReader<SettingsData> eventsReader;
        private IEventsDataParser eventsParser;

        public ModHelper.UtilityConsole console;
        private ModHelper.ScheduleManager scheduleManager;
        private HelperNotify helperNotify;
        private HelperTimersUI helperTimersUI;
        private EventEmitter eventEmitter;
        private ModHelper.CommandArgsReader commandArgsReader;

        // event support
        private readonly List<IForceEnd> forceEndEvents = new List<IForceEnd>();
        private readonly List<IDuration> durationEvents = new List<IDuration>();

        /// <summary>
        /// Language of the last successfully executed event; the timers UI is drawn in it.
        /// </summary>
        private string lastUsedLang = "en";
        /// <summary>
        /// Set only when the whole constructor init succeeds; OnTick does nothing while it is
        /// false.
        /// </summary>
        private readonly bool isLoaded;
        private bool needShowVersion = true;
        /// <summary>
        /// Latch that makes StopEvents run once per death or loading episode instead of on every
        /// tick.
        /// </summary>
        private bool isEventsStopped;
        /// <summary>
        /// True only while B is held down, set in KeyDown and cleared in KeyUp.
        /// </summary>
        private bool showTimersUI;

        public InteractiveGTA5()
        {
            Tick += OnTick;
            KeyDown += InteractiveGTA5_KeyDown;
            KeyUp += InteractiveGTA5_KeyUp;
            Aborted += InteractiveGTA5_Aborted;

            lastTime = DateTime.Now;

            Tools.InitTools();
            Tools.LogClear();
            Tools.LogInfo($"mod version {MOD_VERSION}");

            // Any failure here leaves isLoaded false and is only logged; the log is still flushed
            // below.
            try
            {
                console = new ModHelper.UtilityConsole(Tools.logger);

                InitServices();
                InitEventReaders();

                isLoaded = true;

                Tools.LogInfo("init InteractiveGTA5 ends");
            }
            catch (Exception e)
            {
                Tools.LogError($"init InteractiveGTA5 error: {e}");
            }

            FlushLog();
        }

        private void InitServices()
        {
            // Installs NewtonProxy as the JSON backend before the other services are created.
            ModHelper.UtilityJson.RegisterCustomGenerator(() => new NewtonProxy());

            eventEmitter = new EventEmitter();
            helperServices.RegisterEventEmitter(eventEmitter);

            scheduleManager = new ModHelper.ScheduleManager(Tools.logger);
            helperServices.RegisterScheduleManager(scheduleManager);
            // Flushes the log every 5 seconds and once more on finish. ScheduleManager.OnUpdate is
            // driven from OnTick only while alive and not loading, so periodic flushing pauses
            // then.
            scheduleManager.NewPeriodicTask(new ModHelper.PeriodicTaskData()
            {
                periodicAction = FlushLog,
                finishAction = FlushLog,
                periodInSec = 5f
            }, false);

            helperNotify = new HelperNotify(BaseDirectory);
            helperServices.RegisterHelperNotify(helperNotify);
            helperTimersUI = new HelperTimersUI(helperNotify);

            commandArgsReader = new ModHelper.CommandArgsReader(Tools.logger);
            helperServices.RegisterCommandArgsReader(commandArgsReader);
        }

        private void InitEventReaders()
        {
            eventsParser = new EventsDataParser(Tools.LogInfo);
            eventsReader = new WebSocketEventsReader<SettingsData>(ProcessEvent, eventsParser, Tools.LogInfo, Tools.LogInfo, 0.5f, 1f, 0.5f);
            eventsReader.InitDefaultSocket(this.BaseDirectory, "garvivik_gta5", 13719);
            eventsReader.OnOpen = () => { };
            eventsReader.OnCloseOnlyAfterConnect = e => { };

            var defaultOnConfig = eventsReader.SocketHandler.OnConfigMessage;
            // Chains onto the existing config handler: the previous handler runs first, then
            // eventsReader.Settings is pushed into SettingsManager, which ignores null.
            eventsReader.SocketHandler.OnConfigMessage = (s) =>
            {
                defaultOnConfig?.Invoke(s);
                SettingsManager.UpdateSettings(eventsReader.Settings);
            };

            eventsReader.OpenSocket(true);

            InitCommands(true);
        }

        /// <summary>
        /// Scans every loaded assembly for concrete classes implementing IStoryModeConsoleCommand
        /// and creates each one with its parameterless constructor. Each command is registered with
        /// the console and stored in EventsHook by Id, where a later duplicate replaces the earlier
        /// one. It is also added to the force-end, duration and post-process lists that apply.
        /// forceEndEvents and durationEvents are not cleared here, so each call appends fresh
        /// instances.
        /// </summary>
        public void InitCommands(bool needValidate)
        {
            // init console commands
            var interfaceType = typeof(IStoryModeConsoleCommand);
            // The query is lazy, so Count() below and the foreach each enumerate the assemblies
            // again.
            var types = AppDomain.CurrentDomain.GetAssemblies()
               .SelectMany(s => s.GetTypes())
               .Where(p => interfaceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract)
               ;

            Tools.LogInfo($"found {types.Count()} commands");

            var eventsHook = new Dictionary<string, IStoryModeConsoleCommand>();
            // The dictionary is published before it is filled, so EventsSharedData.EventsHook
            // shows entries as they are added.
            EventsSharedData.EventsHook = eventsHook;

            foreach (var type in types)
            {
                var eventData = Activator.CreateInstance(type) as IStoryModeConsoleCommand;

                if (eventData != null)
                {
                    console.RegisterCommand(eventData);
                    if (eventsHook.ContainsKey(eventData.Id))
                    {
                        Tools.LogWarning($"repeated id command {eventData.Id}. The command will replace existed.");
                    }
                    eventsHook[eventData.Id] = eventData;

                    if (eventData is IForceEnd forceEnd)
                    {
                        forceEndEvents.Add(forceEnd);
                    }
                    if (eventData is IDuration duration)
                    {
                        durationEvents.Add(duration);
                    }
                    if (eventData is IPostProcessText postProcessEvent)
                    {
                        helperNotify.RegisterPostProcessEvent(eventData.Id, postProcessEvent);
                    }

                    Tools.LogInfo($"init event '" + eventData.Id + "' complete");
                    continue;
                }
                Tools.LogError($"init event '" + eventData.Id + "' failed");
            }

            Tools.LogInfo($"found {eventsHook.Count} console commands and {forceEndEvents.Count} timers");

            // init and validate comannds from data
            Tools.LogInfo("init HelperCommandManager");

            commandManager = new ModHelper.HelperCommandManagerFormatted(Tools.logger);
            commandManager.InitFromFile(this.GetRelativeFilePath(@"commands.data"));

            if (!needValidate) {
                return;
            }

            Tools.LogInfo("validate commands");
            // Validation only logs invalid lines; they stay in the command manager.
            foreach (var cmd in commandManager.GetCommands())
            {
                if (!console.IsValidCommandLine(cmd?.Trim()))
                {
                    Tools.LogError($"Command line '{cmd}' invalid");
                }
            }
            Tools.LogInfo("init HelperCommandManager ends");

        }

        private void FlushLog()
        {
            Tools.logger.Flush(true);
        }

        private void InteractiveGTA5_Aborted(object sender, EventArgs e)
        {
            Tools.LogInfo("InteractiveGTA5_Aborted");
            FlushLog();
            StopEvents();
            FlushLog();
            Tools.LogInfo("InteractiveGTA5_Aborted ends");
        }

        /// <summary>
        /// Maps the event id to a command line with commandManager.GetCommandData(eventID, true)
        /// and runs it with the event data. Only a successful run notifies, shows the banknote
        /// effect and updates lastUsedLang. Exceptions are logged, not rethrown.
        /// </summary>
        private void ProcessEvent(IEventsData data)
        {
            var eventID = data.EventID;
            if (string.IsNullOrEmpty(eventID))
            {
                Tools.LogError($"ProcessEvent eventID is null or empty");
                return;
            }

            Tools.LogInfo($"Try to execute event: '{eventID}'");
            var commandLine = commandManager.GetCommandData(eventID, true)?.Trim();

            try
            {
                Tools.LogInfo($"Command: {commandLine}");
                if (console.RunCommand(commandLine, data, null))
                {
                    Tools.LogInfo($"Event '{data.EventID}' executing is completed");
                    helperNotify.DefaultNotify(data);

                    HelperFX.CreatePTFX("core", "ent_brk_banknotes", Game.Player.Character, Vector3.Zero, Vector3.Zero, 1.5f);

                    lastUsedLang = data.Lang;
                }
                else
                {
                    Tools.LogError($"Event '{data.EventID}' executing is failed");
                }
            }
            catch (Exception e)
            {
                Tools.LogError($"ProcessCommands '{data.EventID}' unexpected error: {e}");
            }
        }

        private void InteractiveGTA5_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.OemCloseBrackets)
            {
                StopEvents();
            }
            else if (e.KeyCode == Keys.OemOpenBrackets)
            {
                DeleteSpawns();
            }
            else if (e.KeyCode == Keys.B)
            {
                showTimersUI = true;
            }
            // Registered key-down handlers get every key, including the three handled above.
            eventEmitter.TriggerKeyDownEvent(this, e.KeyCode);
        }

        private void InteractiveGTA5_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.B)
            {
                showTimersUI = false;
            }
        }

        private void OnTick(object o, EventArgs e)
        {
            if (!isLoaded)
            {
                return;
            }

            // Any gap over one second, such as 3 s after a freeze, is replaced by 0.016 s so
            // time-based logic does not jump.
            var dt = (float)(DateTime.Now - lastTime).TotalSeconds;
            if (dt > 1f)
            {
                // if the script is freeze then dt can be very big.
                dt = 0.016f;
            }

            try
            {
                var isLoading = Game.IsLoading;
                var isDead = Game.Player.IsDead;
                // Counts as faded out when the screen is not fully faded in and no cutscene is
                // playing.
                var isScreenFadedOut = !Function.Call<bool>(Hash.IS_SCREEN_FADED_IN) && !Game.IsCutsceneActive;
                var needStopEvents = (isLoading || isScreenFadedOut) && SettingsManager.Data.IsStopEventsOnFail;
                var isStopEventsBecauseOfDie = isDead && SettingsManager.Data.IsStopEventsOnDie;
                // Combined stop condition: death with IsStopEventsOnDie, or loading or fade-out
                // with IsStopEventsOnFail.
                isStopEventsBecauseOfDie |= needStopEvents;

                Tools.OnUpdate(dt);

                if (!isLoading)
                {
                    // AnyState handlers still run while the player is dead; only loading pauses
                    // them.
                    eventEmitter.TriggerOnUpdateAnyStateEvent(this, dt);
                }

                if (isDead || isLoading)
                {
                    Tools.SafeRemoveAll(TanksSurround.tanksListRemove);
                }

                // Clears the latch once the stop condition is gone, for example after respawn, so
                // the next death stops events again.
                if (isEventsStopped && !isStopEventsBecauseOfDie)
                {
                    isEventsStopped = false;
                }

                // While latched, the condition is masked so StopEvents is not repeated every tick.
                isStopEventsBecauseOfDie &= !isEventsStopped;
                if (isStopEventsBecauseOfDie && isDead)
                {
                    Tools.LogInfo("StopEvents triggered");
                    Tools.LogInfo($"restart screen: {needStopEvents}");
                    // On death the script blocks for 5 seconds before stopping events, and dt
                    // grows by 5 to account for the wait.
                    Script.Wait(5000);
                    dt += 5;
                    Tools.LogInfo("wait anim finished");
                }

                if (isStopEventsBecauseOfDie)
                {
                    isEventsStopped = true;
                    StopEvents();
                }

                // Reading new events, notifications, scheduled tasks and OnUpdate handlers all
                // pause while dead or loading.
                if (!isDead && !isLoading)
                {
                    eventsReader.ReadAndProcessAllWithDelayOnFrame(dt);

                    helperNotify.OnUpdate(dt);

                    scheduleManager.OnUpdate(dt);
                    eventEmitter.TriggerOnUpdateEvent(this, dt);
                    if (needShowVersion)
                    {
                        needShowVersion = false;
                        var version = $"Chaos Tricks story mod activated. Version {MOD_VERSION}";
                        Tools.LogInfo(version);
                        helperNotify.Notify(version, 4);
                    }
                }

                // Timers are drawn only when no notification is on screen, either while B is held
                // or when IsAlwaysShowTimers is set.
                if (!HelperNotify.IsShowNotify)
                {
                    if (showTimersUI | SettingsManager.Data.IsAlwaysShowTimers)
                    {
                        helperTimersUI.DrawUI(lastUsedLang, durationEvents, dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged through the limited logger; lastTime is still updated
                // afterwards.
                Tools.LimitedOnUpdateLogError("OnUpdate error " + ex.Message + ", trace: " + ex.StackTrace);
            }
            lastTime = DateTime.Now;
        }

        /// <summary>
        /// Calls ForceEnd only on active force-end events. A throwing event is logged and the loop
        /// continues, and its "forced to stop" line is still logged. Spawned vehicles and peds are
        /// deleted last.
        /// </summary>
        private void StopEvents()
        {
            Tools.LogInfo("ProcessStopEvents triggered");

            foreach (var forceEndEvent in forceEndEvents)
            {
                if (forceEndEvent.IsActive)
                {
                    var id = forceEndEvent.Id;
                    try
                    {
                        forceEndEvent.ForceEnd();
                    }
                    catch (Exception e)
                    {
                        Tools.LogError($"Forcing to stop event '{id}' error: {e}");
                    }
                    Tools.LogInfo("Event '" + id + "' is forced to stop");
                }
            }

            DeleteSpawns();
        }

        private void DeleteSpawns()
        {
            Tools.LogInfo("delete spawns triggered");
            Tools.SafeRemoveAllVehiclesAndPeds();
        }
    }
}
