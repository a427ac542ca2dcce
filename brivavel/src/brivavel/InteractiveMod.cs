/*
 * Unity component that runs the mod. Awake publishes the static instance, flushes the startup log,
 * installs patches and follows game language changes. Start builds the services, readers and
 * command table. ProcessEvent sends an event to the host through ChaosModNetwork when called on a
 * client. On the host it runs the event locally and passes it on to the other players. Each frame,
 * Update ticks both schedulers and the settings. After a scene has loaded, and while a local
 * player exists, it also reads queued events and network events. ReinitMod force-ends timed
 * commands and then rebuilds the command table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brivavel.Patchers;
using brivavel.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using ModHelper;
using EventsIO.Interfaces;
using ModHelper.Wrappers;
using brivavel.Commands.Interfaces;
using WebSocketIO;
using EventsIO;
using ModHelper.Interfaces;
using ModHelperUnity.Interfaces;
using ModHelperUnity.UtilityGUI;
using brivavel.Commands;
using System.Reflection;

namespace brivavel {
  public sealed partial class InteractiveMod : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recent Awake wins.
    /// </summary>
    public static InteractiveMod inst;
    readonly ServiceProvider serviceProvider = ServiceProvider.inst;
    private const string MOD_VERSION = "1.1.0";
    readonly BufferedLogger logger = Utils.logger;
    /// <summary>
    /// systemScheduleManager holds mod-internal tasks such as the periodic log flush, and
    /// scheduleManager is registered separately for other users. Update ticks the system one first.
    /// </summary>
    ScheduleManager systemScheduleManager;
    ScheduleManager scheduleManager;
    
    EventEmitter eventEmitter;
    WebSocketEventsReader<SettingsData> eventsReader;
    IEventsDataParser eventsParser;
    ICommandManager commandManager;
    IComponentTypedNotify notifyManager;
    CommandConsole console = new CommandConsole(Utils.logger);
    /// <summary>
    /// Keyed by command Id and rebuilt whole by InitCommands. It is passed to ChaosModNetwork
    /// together with commandManager.
    /// </summary>
    Dictionary<string, IInternalStandaloneCommand> commands;
    TranslationService translationService;

    /// <summary>
    /// Update routes its per-frame errors through limitedLogger rather than logger.
    /// </summary>
    LimitedLogWrapper limitedLogger;
    LimitedLogWrapper limitedSceneLogger;

    private const string DEFAULT_LANG = "en";
    /// <summary>
    /// Falls back to DEFAULT_LANG when the game's language can't be read. Refreshed in Start and on
    /// each language change.
    /// </summary>
    string lastUsedLang = DEFAULT_LANG;
    /// <summary>
    /// Holds the commands that implement IForceEnd, collected by InitCommands, so CancelEvents can
    /// stop them.
    /// </summary>
    readonly List<IForceEnd> forceEndEvents = new List<IForceEnd>();

    public void Awake() {
      inst = this;
      logger.ClearLogBySize(200_000, UnityEngine.Debug.LogError);
      limitedLogger = new LimitedLogWrapper(100, Utils.logger);
      limitedSceneLogger = new LimitedLogWrapper(50, Utils.logger);
      logger.LogInfo("TELVIDEX mod Awake");
      logger.LogInfo($"mod version {MOD_VERSION}");
      // Flushed before MainPatcher.InitPatch, so the version lines are already on disk if patching
      // throws.
      FlushLog();
      MainPatcher.InitPatch();
      // Paired with UnsubscribeOnLangChanged in OnDestroy.
      SubscribeOnLangChanged();
    }

    private void SubscribeOnLangChanged() {
      try {
        LocalizationManager.LanguageChanged += OnLangChanged;
      } catch (Exception ex) {
        logger.LogError($"mod lang subscribe error: {ex}");
      }
    }

    private void UnsubscribeOnLangChanged() {
      try {
        LocalizationManager.LanguageChanged -= OnLangChanged;
      } catch (Exception ex) {
        logger.LogError($"mod lang unsubscribe error: {ex}");
      }
    }

    private void OnLangChanged() {
      SetLangBasedOnGame();
      logger.LogInfo($"mod lang is changed to '{lastUsedLang}'");
    }

    /// <summary>
    /// On a read failure it resets to DEFAULT_LANG rather than keeping the previous value.
    /// </summary>
    private void SetLangBasedOnGame() {
      try {
        lastUsedLang = LocalizationManager.CurrentLanguage;
      } catch (Exception ex) {
        logger.LogError($"mod lang initiation error: {ex}");
        lastUsedLang = DEFAULT_LANG;
      }
    }

    public void Start() {
      logger.LogInfo("TELVIDEX mod Start");
      // An exception aborts the remaining init steps, but the log is still flushed and the
      // language still read afterwards.
      try {
        // Registers JsonParser as the generator behind JsonUtils before any service is built.
        JsonUtils.RegisterCustomGenerator(() => new JsonParser());
        logger.LogInfo("init mod services");
        InitServices();
        logger.LogInfo("init mod readers");
        InitReaders();
        logger.LogInfo("init mod commands");
        // false skips checking the lines in commands.data against the console.
        InitCommands(false);
        logger.LogInfo("mod initiation ends");
      } catch (Exception ex) {
        logger.LogError($"mod initiation error: {ex}");
      }
      FlushLog();
      SetLangBasedOnGame();
    }

    public void OnDestroy() {
      logger.LogInfo("TELVIDEX mod OnDestroy");
      FlushLog();
      // sceneLoaded is a static event, so without this it would keep a reference to this destroyed
      // component and call it.
      SceneManager.sceneLoaded -= SceneLoaded;
      UnsubscribeOnLangChanged();
      logger.LogInfo("TELVIDEX mod OnDestroy ends");
    }

    void FlushLog() {
      logger.Flush(true);
    }

    void InitServices() {
      eventEmitter = new EventEmitter();
      serviceProvider.RegisterEventEmitter(eventEmitter);
      systemScheduleManager = new ScheduleManager(logger);
      serviceProvider.RegisterSystemScheduleManager(systemScheduleManager);
      // Flushes the buffered log every 5 seconds and once more when the task finishes.
      systemScheduleManager.NewPeriodicTask(new PeriodicTaskData() {
          periodicAction = FlushLog,
          finishAction = FlushLog,
          periodInSec = 5 // each 5 sec
        }
      );
      
      scheduleManager = new ScheduleManager(logger);
      serviceProvider.RegisterScheduleManager(scheduleManager);

      translationService = new TranslationService();
      translationService.LoadData();
      serviceProvider.RegisterTranslationService(translationService);

      // Reuses an existing notifier, so a repeated call adds no second component.
      if (notifyManager == null) {
        notifyManager = gameObject.AddComponent<TypedNotifyOnGUI>();
      }
      // ReinitMod repeats ForcePostInit after the commands are rebuilt.
      notifyManager.ForcePostInit(Utils.modFolder, Utils.logger);

      SceneManager.sceneLoaded += this.SceneLoaded;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode) {
      Utils.logger.LogInfo($"scene loaded: {scene.name}");
      // Event handling in Update stays off until the first scene load. Later loads leave it on.
      readyToActivateEvents = true;
    }

    bool readyToActivateEvents = false;

    /// <summary>
    /// Creates every concrete class in this assembly that implements IInternalStandaloneCommand
    /// through its parameterless constructor. Each one is registered with the console and stored by
    /// Id, and a duplicate Id overwrites the earlier entry. It then loads the event-to-command-line
    /// map from commands.data. When needValidate is true, invalid lines are only logged.
    /// </summary>
    public void InitCommands(bool needValidate) {
      forceEndEvents.Clear();
      var tCommand = typeof(IInternalStandaloneCommand);
      // Excluding interfaces and abstract classes keeps Activator.CreateInstance from being asked
      // for types it can't instantiate.
      var types = Assembly.GetExecutingAssembly().GetTypes().Where(p => tCommand.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
      logger.LogInfo($"found {types.Count()} commands");
      commands = new Dictionary<string, IInternalStandaloneCommand>();
      foreach (var type in types) {
        if (Activator.CreateInstance(type) is IInternalStandaloneCommand command) {
          console.RegisterCommand(command);
          if (commands.ContainsKey(command.Id)) {
            logger.LogWarning($"repeated id command {command.Id}. The command will replace existed.");
          }
          commands[command.Id] = command;
          if (command is IForceEnd forceEnd) forceEndEvents.Add(forceEnd);
          logger.LogInfo($"init command '{command.Id}' complete");
        } else {
          logger.LogError($"init command '{type.Name}' failed");
        }
      }
      logger.LogInfo($"found {commands.Count} commands and {forceEndEvents.Count} timers");
      logger.LogInfo("init HelperCommandManager");
      // A fresh manager on each call, so a reinit picks up edits to commands.data.
      commandManager = new HelperCommandManagerFormatted(logger);
      commandManager.InitFromFile(Utils.GetRelativeModFilePath("commands.data"));
      var count = commandManager.GetCommands().Length;
      logger.LogInfo($"found {count} events");


      if (!needValidate) return;

      logger.LogInfo("validate commands");
      foreach (var commandLine in commandManager.GetCommands()) {
        // A null line stays null through ?. and is passed on to IsValidCommandLine as null.
        if (!console.IsValidCommandLine(commandLine?.Trim())) {
            logger.LogError($"Command line '{commandLine}' invalid");
        }
      }
      logger.LogInfo("init HelperCommandManager ends");
    }

    /// <summary>
    /// A client never runs the event itself. It forwards the event with its own GUID to the host.
    /// The host runs it locally, and when at least one non-spectating remote player exists, it
    /// hands the event to ChaosModNetwork with both command tables.
    /// </summary>
    void ProcessEvent(IEventsData data) {
      if (string.IsNullOrEmpty(data.EventID)) {
        logger.LogError("ProcessEvent eventID is null or empty");
        return;
      }

      if (!GameUtils.IsHost()) {
        ChaosModNetwork.ActivateEventOnHostSide(GameUtils.GetCurrentPlayerGUID(), data);
        return;
      }

      ActivateEventLocally(data);
      Utils.logger.LogDebugInfo($"network data, p count {GameUtils.Players.Count()}, all {SettingsManager.Data.applyEffectsToAll}");
      if (GameUtils.Players.Count() >= 1) {
        ChaosModNetwork.ActivateNetworkEventByHost(commandManager, commands, data);
      }
      
    }

    /// <summary>
    /// Looks up the command line mapped to the event ID and runs it through the console. A
    /// notification is queued only when RunCommand reports success. Update also passes this method
    /// as the callback for network events.
    /// </summary>
    void ActivateEventLocally(IEventsData data) {
      var eventID = data.EventID;
      if (string.IsNullOrEmpty(eventID)) {
        logger.LogError("ActivateEventLocally eventID is null or empty");
        return;
      }
      logger.LogInfo($"Try to execute event: '{eventID}'");
      // A missing mapping gives null here, and the null goes on to RunCommand.
      var command = commandManager.GetCommandData(eventID, true)?.Trim();
      try {
        logger.LogInfo($"Command: {command}");
        if (console.RunCommand(command, data, null)) {
          logger.LogInfo($"Event '{data.EventID}' executing is completed");
          if (notifyManager != null) {
            notifyManager.AddNotifyToQueue(data, translationService.translation, null);
          }
        } else {
          logger.LogDebugError($"Event '{data.EventID}' executing is failed");
        }
      } catch (Exception ex) {
        logger.LogError($"ActivateEventLocally '{data.EventID}' unexpected error: {ex}");
      }
    }

    /// <summary>
    /// Each ForceEnd has its own try, so one failing command doesn't stop the rest. Afterwards the
    /// queued and currently shown notifications are dropped.
    /// </summary>
    private void CancelEvents() {
      try {
        logger.LogInfo("CancelEvents triggered");
        foreach (var forceEvent in forceEndEvents) {
          try {
            forceEvent.ForceEnd();
          } catch (Exception ex) {
            logger.LogError($"CancelEvents force end for {forceEvent.Id} error: {ex}");
          }
        }
        if (notifyManager != null) {
          notifyManager.ClearNotifyQueue();
          notifyManager.StopCurrentNotify();
        }
      } catch (Exception ex) {
        logger.LogError($"CancelEvents {ex}");
      }
    }

    /// <summary>
    /// An exception skips the remaining steps for this frame only. Event reading waits for both a
    /// loaded scene and a local player.
    /// </summary>
    public void Update() {
      try {
        var deltaTime = Time.deltaTime;
        systemScheduleManager.OnUpdate(deltaTime);
        SettingsManager.OnUpdate();
        scheduleManager.OnUpdate(deltaTime);
        if (readyToActivateEvents && GameUtils.GetCurrentPlayer() != null) {
          eventEmitter.TriggerOnUpdateEvent(this, deltaTime);
          eventsReader.ReadAndProcessAllWithDelayOnFrame(deltaTime);
          ChaosModNetwork.ProcessNetworkEvents(commandManager, commands, ActivateEventLocally);
        }
      } catch (Exception ex) {
        limitedLogger.LogError($"OnUpdate error: {ex}");
      }
    }

    /// <summary>
    /// CancelEvents must run before InitCommands, because InitCommands clears forceEndEvents. After
    /// that the running timed commands could no longer be force-ended.
    /// </summary>
    public void ReinitMod() {
      try {
        logger.LogInfo("ReinitMod starts");
        FlushLog();  
        CancelEvents(); // force exec forced end event  
        InitCommands(false);
        notifyManager.ForcePostInit(Utils.modFolder, Utils.logger);
        logger.LogInfo("ReinitMod ends");
      } catch (Exception ex) {
        logger.LogError($"ReinitMod error: {ex}");
      }
      FlushLog();
    }
  }
}
