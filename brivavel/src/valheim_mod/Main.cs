/*
 * Runs the mod as a persistent Unity component. Awake installs patches and creates a shared
 * command console, and Start opens a WebSocket reader and a key-file reader that both feed events
 * into ProcessEvent. No event runs until Update finds the player ready in the "main" scene. The
 * first ready frame registers all console commands and loads the command, translation and
 * scheduler data. Each event ID is mapped to a command line and run on the shared console, and on
 * success a translated notice is queued on NotifyController. Connection callbacks only set flags,
 * and Update turns them into in-game messages once the player is ready.
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using valheim_mod.Commands;
using valheim_mod.Patchers;
using WebSocketIO;
using MT = valheim_mod.Commands.MeteorSpawner;

namespace valheim_mod
{
    /// <summary>
    /// Awake sets the static instance field and OnDestroy clears it. Static helpers such as
    /// ReinitMod reach instance state through it and skip the instance-specific work when it is
    /// null.
    /// </summary>
    public class InteractiveMod : MonoBehaviour
    {
        public InteractiveMod() { }

        public void Awake()
        {
            LoggerFactory.Logger.Log($"InteractiveMod Awake ({version})");

            Game.isModded = true;

            // Keeps this object alive across scene loads, so one component serves the menu and
            // every later game scene, and its Update keeps polling the whole time.
            DontDestroyOnLoad(gameObject);

            // The console starts empty here and gets its commands only from InitCommands on the
            // first ready frame.
            console = new ModHelper.UtilityConsole(LoggerFactory.Logger);

            MainPatcher.InitPatch();

            // Assigned last, so an exception in patching or console setup above leaves instance
            // null.
            instance = this;

        }

        public void Start()
        {
            eventsParser = new EventsIO.EventsDataParser(LoggerFactory.Logger.Log);
            // Both readers share this parser and the ProcessEvent callback, so socket events and
            // key-file events take the same command path.
            eventsReader = new WebSocketEventsReader<SettingsData>(ProcessEvent, eventsParser, LoggerFactory.Logger.Log, LoggerFactory.Logger.LogError);
            // The port is read from the settings in the base folder, or a default is used when
            // none is found.
            eventsReader.InitDefaultSocket(UtilitySettings.BaseFolder, "garvivik_valheim", eventsReader.GetPortFromSettingsOrDefault(UtilitySettings.BaseFolder));
            // The handlers are assigned before OpenSocket, so they are already in place when the
            // connection opens.
            eventsReader.OnOpen = OnWebSocketOpen;
            eventsReader.OnCloseOnlyAfterConnect = OnWebSocketClose;
            eventsReader.OpenSocket();

            // The debug key reader reads its events from this file when Left Ctrl + Num 5 is
            // pressed in Update.
            keyEventsPath = Path.Combine(UtilitySettings.BaseFolder, "events_key.txt");
            eventsReaderByKey = new EventsIO.EventsReaderOnKey(ProcessEvent, eventsParser, LoggerFactory.Logger.Log);
        }

        public void OnDestroy()
        {
            instance = null;
            LoggerFactory.Logger.Log($"InteractiveMod destroy");
        }

        private readonly string version = "2.3.1";

        private WebSocketEventsReader<SettingsData> eventsReader;
        private IEventsReaderOnKey eventsReaderByKey;

        private IEventsDataParser eventsParser;

        private string keyEventsPath;

        /// <summary>
        /// Stays true until the first frame on which IsReadyForCheckEvent passes; that frame runs
        /// the one-time command and manager setup in Update.
        /// </summary>
        private bool isNeedTriggerOnFirstConnect = true;

        /// <summary>
        /// The socket callbacks set these flags and Update consumes them. Opening clears the
        /// disconnect flag and closing clears the connect flag, so only the latest state is
        /// announced. Example: a close and then a reopen before the player is ready shows only the
        /// connected message.
        /// </summary>
        private bool isNeedShowConnectMessage;
        private bool isNeedShowDisconnectMessage;

        /// <summary>
        /// Static so that IsAppConnected can be read without an instance; the same socket callbacks
        /// update it.
        /// </summary>
        private static bool isAppConnected;

        /// <summary>
        /// A shared budget for logged exceptions from IsReadyForCheckEvent and Update. After 50
        /// logged errors, further exceptions are still caught but no longer logged, until
        /// InitOthersManagers restores the budget.
        /// </summary>
        private const int isReadyForCheckEventErrorsLimitBase = 50;
        private int isReadyForCheckEventErrorsLimit = isReadyForCheckEventErrorsLimitBase;

        /// <summary>
        /// ProcessCommands passes this to console.RunCommand as the handler for standard commands.
        /// It logs the command text and forwards it to GameProxy.RunGameConsoleCommand.
        /// </summary>
        public static void ProcessStandardCommand(string command)
        {
            LoggerFactory.Logger.Log($"InteractiveMod add standard command '{command}' to queue");

            GameProxy.RunGameConsoleCommand(command);
        }

        public static InteractiveMod instance;

        public static bool IsAppConnected => isAppConnected;

        /// <summary>
        /// When there is no instance or reader yet, each call builds a fresh default SettingsData.
        /// Callers never get null, but changes made to that fallback object are lost.
        /// </summary>
        public static SettingsData Settings => instance?.eventsReader?.Settings ?? new SettingsData();

        /// <summary>
        /// Adds a task that flushes the logger every 5 seconds. If the logger is not a
        /// BufferedLogger, the cast gives null and the task does nothing.
        /// </summary>
        public void InitLogFlushTask()
        {
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                periodicAction = () => ((LoggerFactory.Logger as BufferedLogger))?.Flush(true),
                periodInSec = 5,
            }, false);
        }

        /// <summary>
        /// Runs after InitCommands on the first ready frame and again in ReinitMod. The flush task
        /// is added after ReinitScheduleManager, so it lands on the current scheduler, and the
        /// error-log budget is restored last.
        /// </summary>
        public void InitOthersManagers()
        {
            LoggerFactory.Logger.Log("init HelperLanguages");
            this.translationManager = new ModHelper.HelperLanguagesFormatted();
            this.translationManager.InitFromFile(Path.Combine(UtilitySettings.BaseFolder, "langs.data"));

            LoggerFactory.Logger.Log("init ScheduleManager");
            GameProxy.ReinitScheduleManager();
            InitLogFlushTask();

            this.isReadyForCheckEventErrorsLimit = InteractiveMod.isReadyForCheckEventErrorsLimitBase;
        }

        private ModHelper.Interfaces.ICommandManager commandManager;
        private ModHelper.Interfaces.ITranslation translationManager;

        /// <summary>
        /// These hold the two RainWeather commands registered in InitCommands so other code can
        /// reach them directly. Each InitCommands call replaces them with the new instances.
        /// </summary>
        public static RainWeather sharedMeteorRain;
        public static RainWeather sharedAcidRain;

        /// <summary>
        /// Registers every command on whatever console is currently static, then loads
        /// commands.data into a new command manager. With isNeedValidate true, each mapped command
        /// line is checked against the console, and invalid lines are only logged at debug level,
        /// not removed. ReinitMod calls this with false right after replacing the console.
        /// </summary>
        public void InitCommands(bool isNeedValidate)
        {
            InteractiveMod.console.RegisterCommand(new CustomSpawner());
            InteractiveMod.console.RegisterCommand(new ChangeModel());
            InteractiveMod.console.RegisterCommand(new EnemiesRemover());
            InteractiveMod.console.RegisterCommand(new GodMod());
            InteractiveMod.console.RegisterCommand(new StandardWeather());
            InteractiveMod.console.RegisterCommand(new StatusEffect());
            InteractiveMod.console.RegisterCommand(new PoisonStatusEffect());
            InteractiveMod.console.RegisterCommand(new BurningStatusEffect());
            InteractiveMod.console.RegisterCommand(new ProjectileSpawner());
            InteractiveMod.console.RegisterCommand(new MeteorSpawner());
            InteractiveMod.console.RegisterCommand(new ItemsRepairer());
            InteractiveMod.console.RegisterCommand(new GiveItem());
            InteractiveMod.console.RegisterCommand(new RoadSpawner());
            InteractiveMod.console.RegisterCommand(new DropInventory());

            var projectileRain = new RainWeather("acid_rain", "bonemass_throw_projectile", "oozebomb_explosion", "Bonemass", minDuration: 2);
            sharedAcidRain = projectileRain;
            InteractiveMod.console.RegisterCommand(projectileRain);

            // Unlike acid rain, this passes an empty third argument, and it fixes the meteor area
            // to 5 with physical damage 10–12 and elemental damage 10–15.
            var projectileRain2 = new RainWeather("meteor_rain", "projectile_meteor", "", "Ashlands_ashrain",
                projParams: new MT.MeteorProjectileParameters {
                    aoe = 5, damage = new DamageRanges { MinPhysicalDamage = 10, MaxPhysicalDamage = 12, MinElementalDamage = 10, MaxElementalDamage = 15 }
                }, minDuration: 2);
            sharedMeteorRain = projectileRain2;
            InteractiveMod.console.RegisterCommand(projectileRain2);

            InteractiveMod.console.RegisterCommand(new GiveRandomItem());
            InteractiveMod.console.RegisterCommand(new RootsWeather());
            InteractiveMod.console.RegisterCommand(new FxEffectSpawner());
            InteractiveMod.console.RegisterCommand(new SingleFxEffectSpawner());
            InteractiveMod.console.RegisterCommand(new TestDamageFxEffectSpawner());
            InteractiveMod.console.RegisterCommand(new Restoring());
            InteractiveMod.console.RegisterCommand(new WaterEnemiesSpawner());
            InteractiveMod.console.RegisterCommand(new ClearStatus());
            InteractiveMod.console.RegisterCommand(new Recall());
            InteractiveMod.console.RegisterCommand(new RemoveDrops());
            InteractiveMod.console.RegisterCommand(new RaiseSkill());
            InteractiveMod.console.RegisterCommand(new ChangeSpeed());
            InteractiveMod.console.RegisterCommand(new GiveItemInv());
            InteractiveMod.console.RegisterCommand(new ItemsRain());
            InteractiveMod.console.RegisterCommand(new SkipTime());
            InteractiveMod.console.RegisterCommand(new CustomSpawnerAnimal());
            InteractiveMod.console.RegisterCommand(new DaSpawner("da_spawn", DaSpawnMode.Land));
            InteractiveMod.console.RegisterCommand(new DaSpawner("da_spawn_water", DaSpawnMode.Water));
            InteractiveMod.console.RegisterCommand(new DaSpawner("da_spawn_animal", DaSpawnMode.Animals));
            InteractiveMod.console.RegisterCommand(new DaSpawnerDebugArmor());

            // The manager is rebuilt before the validation check, so the event-to-command map is
            // reloaded even when validation is skipped.
            this.commandManager = new ModHelper.HelperCommandManagerFormatted(LoggerFactory.Logger);
            this.commandManager.InitFromFile(Path.Combine(UtilitySettings.BaseFolder, "commands.data"));

            if (!isNeedValidate)
            {
                return;
            }

            LoggerFactory.Logger.Log("init HelperCommandManager");

            foreach (var commandLine in this.commandManager.GetCommands())
            {
                if (!InteractiveMod.console.IsValidCommandLine(commandLine?.Trim()))
                {
                    LoggerFactory.Logger.LogDebugInfo($"command line '{commandLine}' invalid");
                }
            }
        }

        /// <summary>
        /// An event with an empty ID is dropped. Otherwise the ID is looked up in the loaded
        /// command map, and the trimmed line, or null if the lookup gives null, goes on to
        /// ProcessCommands.
        /// </summary>
        private void ProcessEvent(IEventsData data)
        {
            var ev = data.EventID;
            if (string.IsNullOrEmpty(ev))
            {
                return;
            }

            LoggerFactory.Logger.Log($"try to execute event: '{ev}'");

            var commandLine = commandManager.GetCommandData(ev, true)?.Trim();

            ProcessCommands(commandLine, data);
        }

        /// <summary>
        /// The notification is sent only when RunCommand reports success. The translation for the
        /// event ID in the event's language has %name% replaced by the username and is queued for
        /// display. Example: "%name% sent wolves" with username viewer1 becomes "viewer1 sent
        /// wolves".
        /// </summary>
        private void ProcessCommands(string commandLine, IEventsData data)
        {
            LoggerFactory.Logger.Log($"command: {commandLine}");

            if (InteractiveMod.console.RunCommand(commandLine, data, InteractiveMod.ProcessStandardCommand))
            {
                LoggerFactory.Logger.Log($"event '{data.EventID}' executing is completed");

                var notifyMessage = this.translationManager.GetTrans(data.EventID, data.Lang);
                notifyMessage = notifyMessage.Replace("%name%", data.Username);
                NotifyController.instance.AddNotifyToQueue(notifyMessage);
            }
            else
            {
                LoggerFactory.Logger.Log($"event '{data.EventID}' executing is failed");
            }
        }

        public static ModHelper.UtilityConsole console;

        /// <summary>
        /// Ready means the active scene is "main", a local player exists and is not dead,
        /// teleporting, in a cutscene or sleeping, and the ZNet, ObjectDB and ZNetScene singletons
        /// exist. Any exception counts as not ready and uses up the shared error-log budget.
        /// </summary>
        public bool IsReadyForCheckEvent()
        {
            try
            {
                // player scene must be initialized to receive events
                var isGameScene = SceneManager.GetActiveScene().name == "main";
                if (!isGameScene)
                {
                    return false;
                }

                var p = GameProxy.CurrentPlayer;
                return
                    p != null &&
                    !p.IsDead() &&
                    !p.IsTeleporting() &&
                    !p.InCutscene() &&
                    !p.IsSleeping() &&
                    ZNet.instance != null &&
                    ObjectDB.instance != null &&
                    ZNetScene.instance != null
                    ;
            }
            catch (Exception ex)
            {
                if (this.isReadyForCheckEventErrorsLimit > 0)
                {
                    LoggerFactory.Logger.Log($"IsReadyForCheckEvent error: {ex}");

                    this.isReadyForCheckEventErrorsLimit--;
                }

                return false;
            }
        }

        /// <summary>
        /// The ready-gated work (first-time setup, connection messages, events, debug keys and
        /// pending spawns) runs only while IsReadyForCheckEvent holds. The console, notification,
        /// summon and scheduler updates below run every frame. An exception in the gated part skips
        /// those per-frame updates for that frame.
        /// </summary>
        public void Update()
        {
            try
            {
                bool isReady = IsReadyForCheckEvent();

                if (isReady)
                {
                    if (this.isNeedTriggerOnFirstConnect)
                    {
                        InitCommands(true);
                        InitOthersManagers();
                        GameProxy.RunGameConsoleCommand("s Waiting until an integration will be started in the PC application Chaos Tricks");
                        this.isNeedTriggerOnFirstConnect = false;
                    }

                    if (this.isNeedShowConnectMessage)
                    {
                        this.isNeedShowConnectMessage = false;
                        GameProxy.RunGameConsoleCommand("s Chaos Tricks connected!");
                    }

                    if (this.isNeedShowDisconnectMessage)
                    {
                        this.isNeedShowDisconnectMessage = false;
                        GameProxy.RunGameConsoleCommand("s Chaos Tricks disconnected!");
                        GameProxy.RunGameConsoleCommand("nonono");
                    }

                    // Events are processed only here, on Unity's main-thread Update, and only
                    // while the player is ready. The frame delta is handed to the reader.
                    this.eventsReader.ReadAndProcessAllWithDelayOnFrame(Time.deltaTime);

                    if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Keypad5))
                    {
                        // Debug started by pressing Left Ctrl and Num 5
                        this.eventsReaderByKey.ReadAndProcessAllOnKey(keyEventsPath, false);
                    }

                    // Spawns queued by DaSpawner are carried out here, so they also wait for a
                    // ready player.
                    DaSpawner.SpawnPending();
                    DebugHotkeysOnUpdate();
                }

                // consoles
                StandardConsoleManager.instance.Update();

                NotifyController.instance.Update();

                SummonController.instance.OnUpdate(Time.deltaTime);

                GameProxy.ScheduleManager.OnUpdate(Time.deltaTime);
            }
            catch (Exception ex)
            {
                if (this.isReadyForCheckEventErrorsLimit > 0)
                {
                    LoggerFactory.Logger.Log($"onUpdate error: {ex}");

                    this.isReadyForCheckEventErrorsLimit--;
                }
            }
        }

        /// <summary>
        /// Clears summoned enemies and queued notifications and replaces the static console. When
        /// an instance exists, it re-registers the commands without validation and reloads the
        /// managers. Finally it replaces StandardConsoleManager, which drops any queued game
        /// console commands.
        /// </summary>
        public static void ReinitMod()
        {
            LoggerFactory.Logger.Log($"ReinitMod");

            SummonController.instance?.ClearEnemies();
            NotifyController.instance?.ClearQueue();

            InteractiveMod.console = new ModHelper.UtilityConsole(LoggerFactory.Logger);

            if (InteractiveMod.instance != null)
            {
                InteractiveMod.instance.InitCommands(false);
                InteractiveMod.instance.InitOthersManagers();
            }

            StandardConsoleManager.instance = new StandardConsoleManager();
        }

        #region debug section

        /// <summary>
        /// Active only in debug mode. Home reinitialises the mod, and Num 9 kills all enemies with
        /// or without Ctrl. With Left Ctrl held, Num 4, Num 7 and Num 8 dump information, and the
        /// returns let only one of these dumps run per frame.
        /// </summary>
        public void DebugHotkeysOnUpdate()
        {
            if (!GameProxy.IsDebugMode())
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Home))
            {
                // reinit the mod and clear the enemy list hotkey in the debug mode
                InteractiveMod.ReinitMod();
            }

            if (Input.GetKeyDown(KeyCode.Keypad9))
            {
                EnemiesRemover.KillAll();
            }

            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.Keypad4))
                {
                    DebugInfo();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Keypad7))
                {
                    DebugInfoItemPrefabs();
                    DebugInfoObjectPrefabs();
                    DebugInfoStatusEffects();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Keypad8))
                {
                    DebugPosInfo();
                }
            }
        }

        public void DebugInfo()
        {
            var buff = new StringBuilder();
            foreach (var env in EnvMan.instance.m_environments)
            {
                buff.Append(env.m_name + "\n");
            }

            LoggerFactory.Logger.Log($"env list:\n{buff}");
        }

        public void DebugPosInfo()
        {
            // Logs whether the local player is within distance 30 of the other target players.
            var isClose = GameProxy.IsPlayerCloseToOthers(GameProxy.CurrentPlayer, GameProxy.TargetPlayers, 30f);
            LoggerFactory.Logger.Log($"Close to others: {isClose}");
        }

        public void DebugInfoItemPrefabs()
        {
            var buff = new StringBuilder();
            foreach (var item in ObjectDB.instance.m_items)
            {
                buff.Append(item.name + "\n");
            }

            LoggerFactory.Logger.Log($"\n\nprefab names list:\n{buff}");
        }

        /// <summary>
        /// Logs every network prefab name in ordinal order. Prefabs with a Character component and
        /// no Player component also get a stats row. Invariant culture keeps decimals with a dot,
        /// so a row such as wolf;80;20.5;False always splits into four fields at the semicolons.
        /// </summary>
        public void DebugInfoObjectPrefabs()
        {
            var prefabObjectNames = ZNetScene.instance.GetPrefabNames();

            prefabObjectNames.Sort(StringComparer.Ordinal);

            var buff = new StringBuilder();
            var stats = new StringBuilder();

            foreach (var netName in prefabObjectNames)
            {
                buff.Append(netName + "\n");

                var go = ZNetScene.instance.GetPrefab(netName);
                if (go != null && go.GetComponent<Character>() != null && go.GetComponent<Player>() == null)
                {
                    var health = MobStats.GetBaseHealth(go).ToString(CultureInfo.InvariantCulture);
                    var dmg = MobStats.GetBaseDamage(go).ToString(CultureInfo.InvariantCulture);
                    var passive = MobStats.IsPassive(go);

                    stats.Append($"{netName};{health};{dmg};{passive}\n");
                }
            }

            LoggerFactory.Logger.Log($"\n\nnet prefab names list:\n{buff}");

            LoggerFactory.Logger.Log($"\n\ncreature stats list (name;health;damage;passive):\n{stats}");
        }

        public void DebugInfoStatusEffects()
        {
            var statuses = ObjectDB.instance.m_StatusEffects;
            
            var buff = new StringBuilder();

            foreach (var status in statuses)
            {
                // A null entry gives a null name, which appends as an empty line instead of
                // throwing.
                string name = status?.name;
                buff.Append(name + "\n");
            }

            LoggerFactory.Logger.Log($"\n\nnet status effect names list:\n{buff}");
        }
        #endregion

        /// <summary>
        /// Static defaults that match the corresponding SettingsData fields.
        /// </summary>
        public static bool networkIsKillSpawnsAfterPlayerDeath = true; 
        public static bool networkIsEnableSpawnDeathTimer = true;
        public static int networkSpawnDeathTimerDuration = 150;

        private void OnWebSocketOpen()
        {
            this.isNeedShowConnectMessage = true;
            this.isNeedShowDisconnectMessage = false;

            isAppConnected = true;
        }

        /// <summary>
        /// The close arguments are not read, so every reported close sets the disconnect state the
        /// same way.
        /// </summary>
        private void OnWebSocketClose(WebSocketSharp.CloseEventArgs e)
        {
            this.isNeedShowDisconnectMessage = true;
            this.isNeedShowConnectMessage = false;

            isAppConnected = false;
        }
    }

    /// <summary>
    /// Field defaults used both by the socket reader's settings and by the fallback that Settings
    /// returns when no reader exists.
    /// </summary>
    public class SettingsData
    {
        public bool isAllPlayers = true;

        public int hitpointsModifier = 100;
        public int spawnDamageModifier = 100; // Full damage = 100%

        public int buildingDamageModifier = 25;

        public bool isKillSpawnsAfterPlayerDeath = true;
        public bool isEnableSpawnDeathTimer = true;
        public int spawnDeathTimerDuration = 150;

        public bool isSpawnsHaveDrop;
    }

}
