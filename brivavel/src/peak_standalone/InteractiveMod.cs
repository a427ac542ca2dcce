/*
 * A Unity component that runs the mod. Awake sets up logging and patches, and Start builds the
 * services, readers and the command table. Update ticks the schedulers every frame. Once a
 * gameplay scene is loaded, it also reads incoming events and network requests. ProcessEvent
 * routes each event: non-host clients forward it to the host, and the host runs it locally and, in
 * multiplayer, relays it to the others when a command needs syncing. Scene loads control event
 * activation and the airport warning banner. ReinitMod ends running timed events and rebuilds the
 * commands and notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using ModHelper;
using UnityEngine;
using UnityEngine.SceneManagement;
using EventsIO;
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using ModHelper.Loggers;
using ModHelperUnity.TypedNotify;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using WebSocketIO;
using Zorro.Core.CLI;

namespace peak_standalone;

public sealed partial class InteractiveMod : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to this component.
    /// </summary>
    public static InteractiveMod inst;

    private const string MOD_VERSION = "1.3.3";

    // ---------------- initiation BEGIN ----------------

    private readonly ServiceProvider serviceProvider = ServiceProvider.inst;

    /// <summary>
    /// Holds the periodic log flush. It is ticked every frame even when events are gated off.
    /// </summary>
    private ScheduleManager systemScheduleManager;

    private ScheduleManager scheduleManager;

    private EventEmitter eventEmitter;

    private WebSocketEventsReader<Services.SettingsData> eventsReader;

    private TranslationManager translationManager = new(Utils.logger);

    private bool logLang = true;

    /// <summary>
    /// Starts at -1 so that the first UpdateWarningText call sees a change and sets the banner
    /// text.
    /// </summary>
    private LocalizedText.Language lastUsedLang = (LocalizedText.Language)(-1);

    private IEventsDataParser eventsParser;

    private CommandManager  commandManager;

    private TypedNotifyOnGUI notifyManager;

    private CommandConsole console = new(Utils.logger);

    /// <summary>
    /// Maps command Id to instance. When an Id repeats, the later registration replaces the earlier
    /// one.
    /// </summary>
    private Dictionary<string, IInternalStandaloneCommand> commands;

    private readonly List<IForceEnd> forceEndEvents = new();

    private readonly BufferedFileLogger logger = Utils.logger;

    private ModHelper.Interfaces.ILogger limitedLogger;

    private ModHelper.Interfaces.ILogger limitedSceneLogger;

    /// <summary>
    /// Set only by SceneLoaded. It is true for any scene other than Title and Airport.
    /// </summary>
    private bool readyToActivateEvents;

    // ---------------- initiation END ----------------

    public void Awake()
    {
        inst = this;
        // Trims the log file by size before anything new is written.
        logger.ClearLogBySize(200000, Debug.LogError);
        // Caps of 100 and 50 entries. limitedLogger is used in Update's catch so that an error
        // repeating every frame cannot flood the log.
        limitedLogger = new WrapperLimitedLog(Utils.logger, 100);
        limitedSceneLogger = new WrapperLimitedLog(Utils.logger, 50);
        logger.LogInfo("InteractiveMod Awake");
        logger.LogInfo($"mod version {MOD_VERSION}");
        FlushLog();
        Patchers.MainPatcher.InitPatch();
    }

    public void Start()
    {
        logger.LogInfo("InteractiveMod Start");
        // Any exception skips the remaining init steps. In that case Update's own catch absorbs
        // the null services.
        try
        {
            logger.LogInfo("init mod services");
            InitServices();
            logger.LogInfo("init mod readers");
            InitReaders();
            logger.LogInfo("init mod commands");
            InitCommands(false);
            logger.LogInfo("mod initiation ends");
        }
        catch (Exception e)
        {
            logger.LogError($"mod initiation error: {e}");
        }

        FlushLog();
    }

    public void OnDestroy()
    {
        logger.LogInfo("InteractiveMod OnDestroy");
        FlushLog();
        // Unsubscribes from the static sceneLoaded event so it no longer calls into a destroyed
        // component.
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    private void FlushLog()
    {
        logger.Flush(true);
    }

    private void InitServices()
    {
        // init event emitter
        eventEmitter = new EventEmitter();
        serviceProvider.RegisterEventEmitter(eventEmitter);

        // init schedule managers
        systemScheduleManager = new ScheduleManager(logger);
        serviceProvider.RegisterSystemScheduleManager(systemScheduleManager);
        // Flushes the log every 5 seconds, and once more when the task finishes.
        systemScheduleManager.NewPeriodicTask(
            new PeriodicTaskData
            {
                periodicAction = FlushLog, finishAction = FlushLog, periodInSec = 5f
            }
        );
        scheduleManager = new ScheduleManager(logger);
        serviceProvider.RegisterScheduleManager(scheduleManager);

        // init translation manager
        translationManager.InitFromFile(Utils.GetRelativeModFilePath("langs.data"), Utils.jsonReader);

        // init notify manager
        if (notifyManager == null)
        {
            // The notify component is added once. PostInit then loads its settings, and ReinitMod
            // calls PostInit again later.
            notifyManager = gameObject.AddComponent<TypedNotifyOnGUI>();
        }

        notifyManager.PostInit(Utils.jsonReader, "notify_settings.data", Utils.modFolder, Utils.logger);
        SceneManager.sceneLoaded += SceneLoaded;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        var name = scene.name;
        Utils.logger.LogInfo($"scene loaded: {name}");

        // For example, "Airport" gives events off and the banner on, "Title" gives both off, and
        // any other scene gives events on and the banner off.
        var isAirport = name == "Airport";
        readyToActivateEvents = !isAirport && name != "Title";
        CustomNotifyOnGUI.ShowNotify(isAirport);
    }

    public void InitCommands(bool needValidate)
    {
        // Cleared because the command instances are recreated below, and the old timers must not
        // stay in the list.
        forceEndEvents.Clear();

        var iType = typeof(IInternalStandaloneCommand);
        // Finds every concrete class in this assembly that implements the command interface. Each
        // one needs a parameterless constructor, or Activator throws and aborts the rest of
        // InitCommands.
        var types = Assembly.GetExecutingAssembly()
            .GetTypes()
            .Where(p => iType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        logger.LogInfo($"found {types.Count()} commands");
        commands = new Dictionary<string, IInternalStandaloneCommand>();
        foreach (var type in types)
        {
            var item = Activator.CreateInstance(type) as IInternalStandaloneCommand;
            if (item is not null)
            {
                // regular console commands
                console.RegisterCommand(item);

                // internal commands with timeout condition
                if (commands.ContainsKey(item.Id))
                {
                    logger.LogWarn($"repeated id command {item.Id}. The command will replace existed.");
                }

                // The console has already registered the duplicate, so only this dictionary keeps
                // the last instance.
                commands[item.Id] = item;

                // timers will processed by mod
                if (item is IForceEnd fe)
                {
                    // Commands that implement IForceEnd are collected here so CancelEvents can end
                    // them.
                    forceEndEvents.Add(fe);
                }

                logger.LogInfo($"init command '{item.Id}' complete");
            }
            else
            {
                logger.LogError($"init command '{item.Id}' failed");
            }
        }

        logger.LogInfo($"found {commands.Count} commands and {forceEndEvents.Count} timers");
        logger.LogInfo($"init HelperCommandManager");
        commandManager = new CommandManager(logger);
        commandManager.InitFromFile(Utils.GetRelativeModFilePath("commands.data"), Utils.jsonReader);
        var commCnt = commandManager.GetCommands().Length;
        logger.LogInfo($"found {commCnt} events");

        // Validation only logs command lines the console rejects. It does not remove them.
        if (!needValidate)
        {
            return;
        }

        logger.LogInfo($"validate commands");
        foreach (var comm in commandManager.GetCommands())
        {
            if (!console.IsValidCommandLine(comm?.Trim()))
            {
                logger.LogError($"Command line '{comm}' invalid");
            }
        }

        logger.LogInfo($"init HelperCommandManager ends");
    }

    private void ProcessEvent(IEventsData data)
    {
        if (string.IsNullOrEmpty(data.EventID))
        {
            logger.LogError($"ProcessEvent eventID is null or empty");
            return;
        }

        // A non-host client runs nothing itself. It sends the event to the host, tagged with its
        // own character's view ID.
        if (!PhotonNetwork.IsMasterClient)
        {
            var masterViewID = Character.localCharacter.photonView.ViewID;
            ChaosModNetwork.RequestEventRPC(RpcTarget.MasterClient, new ChaosModNetwork.DataSource(masterViewID, data));
            return;
        }

        ActivateEventLocally(data);

        // The host relays only when more than one character exists, and only if some parsed
        // command reports that it needs network sync.
        if (GameUtils.Players.Count() > 1)
        {
            var commandLine = commandManager.GetCommandData(data.EventID)?.Trim();
            if (string.IsNullOrEmpty(commandLine))
            {
                Utils.logger.LogWarn($"ProcessEvent can't find commands");
                return;
            }

            var commands = CommandConsole.ParseCommandLine(commandLine);

            if (!ChaosModNetwork.AnyCommandRequiresNetworkSync(commands, this.commands))
            {
                return;
            }

            // The fixed source ID -42 tags both the host-side effects and the relay to the other
            // clients.
            const int masterID = -42;
            ChaosModNetwork.ApplyCommandsHostEffects(commands, masterID, this.commands);
            ChaosModNetwork.RequestEventRPC(RpcTarget.Others, new ChaosModNetwork.DataSource(masterID, data));
        }
    }

    private void ActivateEventLocally(IEventsData data)
    {
        var eventId = data.EventID;
        if (string.IsNullOrEmpty(eventId))
        {
            logger.LogError($"ActivateEventLocally eventID is null or empty");
            return;
        }

        logger.LogInfo($"Try to execute event: '{eventId}'");
        var commandLine = commandManager.GetCommandData(eventId)?.Trim();
        try
        {
            logger.LogInfo($"Command: {commandLine}");
            // A notification is queued only when RunCommand reports success.
            if (console.RunCommand(commandLine, data))
            {
                logger.LogInfo($"Event '{data.EventID}' executing is completed");
                if (notifyManager != null)
                {
                    notifyManager.AddNotifyToQueue(data, translationManager);
                }
            }
            else
            {
                logger.LogError($"Event '{data.EventID}' executing is failed");
            }
        }
        catch (Exception e)
        {
            logger.LogError($"ActivateEventLocally '{data.EventID}' unexpected error: {e}");
        }
    }

    private void CancelEvents()
    {
        try
        {
            Utils.logger.LogInfo($"CancelEvents triggered");
            foreach (var e in forceEndEvents)
            {
                // Each ForceEnd runs in its own try, so one failing timer does not stop the others
                // from being ended.
                try
                {
                    e.ForceEnd();
                }
                catch (Exception er)
                {
                    Utils.logger.LogError($"CancelEvents force end for {e.Id} error: {er}");
                }
            }

            if (notifyManager != null)
            {
                // Clears the queue first, then stops the notification on screen, so nothing queued
                // replaces it.
                notifyManager.ClearNotifyQueue();
                notifyManager.StopCurrentNotify();
            }
        }
        catch (Exception e)
        {
            Utils.logger.LogError($"CancelEvents {e}");
        }
    }

    public void Update()
    {
        try
        {
            // The schedulers, settings and banner text update every frame. Everything after the
            // gate runs only in gameplay scenes.
            var dt = Time.deltaTime;
            systemScheduleManager.OnUpdate(dt);
            SettingsManager.OnUpdate();
            scheduleManager.OnUpdate(dt);
            UpdateWarningText();

            if (!readyToActivateEvents)
            {
                return;
            }

            eventEmitter.TriggerOnUpdateEvent(this, dt);
            eventsReader.ReadAndProcessAllWithDelayOnFrame(dt);
            // ActivateEventLocally is passed as the callback, so events arriving over the network
            // take the same execution path as events run by the host.
            ChaosModNetwork.ProcessNetworkEvents(commandManager, commands, ActivateEventLocally);
        }
        catch (Exception e)
        {
            limitedLogger.LogError($"OnUpdate error: {e}");
        }
    }

    private void UpdateWarningText()
    {
        // The banner text is rebuilt only when the game language changes, not every frame.
        if (lastUsedLang != LocalizedText.CURRENT_LANGUAGE)
        {
            lastUsedLang = LocalizedText.CURRENT_LANGUAGE;

            // Both Spanish variants map to "es", German maps to "ge", and any unlisted language
            // falls back to "en".
            var langRef = lastUsedLang switch
            {
                LocalizedText.Language.Ukrainian => "uk",
                LocalizedText.Language.Russian => "ru",
                LocalizedText.Language.SpanishSpain or LocalizedText.Language.SpanishLatam => "es",
                LocalizedText.Language.German => "ge",
                LocalizedText.Language.Japanese => "ja",
                LocalizedText.Language.Korean => "ko",
                _ => "en"
            };

            var text = translationManager.GetTrans("airplane_warning", langRef, "missed_text");
            // Only the first resolved language and text are logged.
            if (logLang)
            {
                logLang = false;
                Utils.logger.LogInfo($"first lang: {langRef}, warning text: {text}");
            }

            CustomNotifyOnGUI.SetNotifyText("Chaos Tricks", text);
        }
    }

    public void OnGUI()
    {
        // Forwards every GUI pass so the banner can draw itself.
        CustomNotifyOnGUI.OnGUI();
    }

    public void ReinitMod()
    {
        try
        {
            logger.LogInfo("ReinitMod starts");
            FlushLog();
            // Running timers are ended before InitCommands replaces the command instances that own
            // them.
            CancelEvents();
            // reinit all commands
            InitCommands(false);
            // reinit notify
            notifyManager.PostInit(Utils.jsonReader, "notify_settings.data", Utils.modFolder, Utils.logger);
            logger.LogInfo("ReinitMod ends");
        }
        catch (Exception e)
        {
            logger.LogError($"ReinitMod error: {e}");
        }

        FlushLog();
    }
}
