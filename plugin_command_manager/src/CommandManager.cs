/*
 * Parses command text into CommandBlock instances, keyed by event id in activeEvents, and advances
 * them every frame from OnUpdate. A block is dropped once it completes or throws. Command text
 * comes from an event payload, or from dictionaries loaded from plugin_subtasks.ugc and
 * plugin_events.ugc under the directory given to SetPluginBaseDirectory; server subtasks are
 * looked up the same way. AddScript attaches the Unity components and loads notification and
 * translation resources from that same directory, so it depends on the base directory already
 * being set. Pause and cancel messages set flags that OnUpdate reads, and alert subtasks gathered
 * by the parser are handed out once through GetPreparedSubtasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using jalterix;
using utility_plugin;


using plugin_command_manager.Commands;
using plugin_command_manager.Commands.Services;
using plugin_command_manager.Translation;
using plugin_command_manager.NotifyManager;

namespace plugin_command_manager
{
    public class CommandManager : IPluginManager, IScriptPlugin, IEventsPlugin, ISubtaskReceiverPlugin, ISubtaskSourcePlugin, IConfigurableDirPath
    {
        private const string name = "bft_command_manager";
        public string Id { get; } = name;


        #region Plugin management
        /// <summary>
        /// Maps each command id to the plugin that declared it; when two plugins declare the same
        /// id, the one added later replaces the earlier one.
        /// </summary>
        internal readonly Dictionary<string, ICommandPlugin> commands = new Dictionary<string, ICommandPlugin>();
        /// <summary>
        /// Keeps every command plugin in the order added, including plugins whose ids were all
        /// taken over by later ones.
        /// </summary>
        internal readonly List<ICommandPlugin> commandPluginList = new List<ICommandPlugin>();

        private readonly CommandParser commandParser;


        public CommandManager()
        {
            // The logger is built first because the parser, frame task manager and config manager
            // all receive it.
            logger = new PluginLogger(name) { isDebug = PluginSettingsManager.instance.isDebug };

            // The getter reads commands at call time, so plugins added by AddLoadedPlugins after
            // construction are still resolved; an unknown id yields null.
            commandParser = new CommandParser(logger, PluginSettingsManager.instance.isDebug)
            {
                PluginGetter = (string commandId) =>
                {
                    if (commands.ContainsKey(commandId))
                        return commands[commandId];

                    return null;
                }
            };

            // This field is static, so constructing another CommandManager replaces the instance
            // returned by the static FrameCommandTaskManager property.
            frameCommandTaskManager = new FrameCommandTaskManager(logger);

            commandConfigManager = new CommandConfigManager(logger);
        }


        /// <summary>
        /// Plugins that are not ICommandPlugin are ignored; calling this twice with the same plugin
        /// adds it to commandPluginList twice.
        /// </summary>
        public void AddLoadedPlugins(List<IBasePlugin> plugins)
        {
            foreach (var p in plugins)
            {
                if (p is ICommandPlugin commandPlugin)
                {
                    commandPluginList.Add(commandPlugin);
                    var cmdIdList = commandPlugin.GetCommandIdList();
                    foreach(var cmd in cmdIdList)
                    {
                        commands[cmd] = commandPlugin;
                    }
                }
            }
        }
        #endregion


        #region Script management
        private CommandManagerScript commandManagerScript = null;

        /// <summary>
        /// These statics are shared by all instances, stay null until AddScript creates them, and
        /// are read through the class rather than an instance.
        /// </summary>
        internal static TypedNotifyOnGUI notifyManager = null;
        internal static WindowCaptureNotify windowCaptureNotifyManager = null;
        internal static CommandConfigManager commandConfigManager = null;
        internal static ITranslation translation = null;

        public void AddScript(GameObject gameObject)
        {
            if (gameObject == null)
                return;

            // When the component is already present, the existing one is used, otherwise a new
            // one is added.
            commandManagerScript = gameObject.GetComponent<CommandManagerScript>();
            if (commandManagerScript == null)
                commandManagerScript = gameObject.AddComponent<CommandManagerScript>();

            // OnEvent refuses to run until this component reference has been set here.
            commandManagerScript.commandManager = this;


            // A component is created and initialised only when absent; if one already exists, the
            // static field keeps whatever value it had before.
            if (gameObject.GetComponent<TypedNotifyOnGUI>() == null)
            {
                notifyManager = gameObject.AddComponent<TypedNotifyOnGUI>();
                if (notifyManager == null)
                    logger.LogError("can't create notify component");
                else
                    notifyManager.InitResources(logger, pluginBaseDir, "notify_settings.json");
            }

            if (gameObject.GetComponent<WindowCaptureNotify>() == null)
            {
                windowCaptureNotifyManager = gameObject.AddComponent<WindowCaptureNotify>();
                if (windowCaptureNotifyManager == null)
                    logger.LogError("can't create window capture notify component");
                else
                    windowCaptureNotifyManager.InitResources(logger, pluginBaseDir, "window_capture_notify_settings.json");
            }

            // The translation table is rebuilt on every AddScript call from lang.json in the base
            // directory.
            translation = new TranslationManager(logger);
            translation.InitFromFile(pluginBaseDir, "lang.json");
        }
        #endregion

        #region Event manager
        /// <summary>
        /// At most one running block per event id; a new block for an id replaces the one still
        /// running under it.
        /// </summary>
        private readonly Dictionary<string, CommandBlock> activeEvents = new Dictionary<string, CommandBlock>();
        /// <summary>
        /// Returns null for an unknown id, and that null is passed on to the parser by the callers.
        /// </summary>
        private string GetEventCommands(string eventId)
        {
            if (!eventCommands.TryGetValue(eventId, out var eventCommandText))
            {
                logger.LogWarning($"can't find commands for event {eventId}");
                return null;
            }

            return eventCommandText;
        }

        /// <summary>
        /// Message types not listed below are ignored.
        /// </summary>
        public void OnEvent(string messageType, string data)
        {
            if (commandManagerScript == null)
            {
                logger.LogError("can't find command manager script");
                return;
            }

            switch (messageType)
            {
                case "plugin_manager_command":
                    {
                        ProcessPluginCommand(data);
                        return;
                    }
                // Pausing alerts only stops frame command tasks; command blocks keep running.
                case "app_pause_alert_events":
                    {
                        isAlertsPaused = true;
                        return;
                    }
                case "app_resume_alert_events":
                    {
                        isAlertsPaused = false;
                        return;
                    }
                case "app_cancel_alert_events":
                    {
                        ProcessCancelAlertsCommand();
                        return;
                    }
                case "app_cancel_all_events":
                    {
                        ProcessCancelAllCommands();
                        return;
                    }
                // Pausing all stops frame tasks and every block except those whose id starts with
                // custom_app_event.
                case "app_pause_all_events":
                    {
                        isAllPaused = true;
                        return;
                    }
                // Resuming all clears both flags, while app_resume_alert_events clears only the
                // alert flag, so it cannot undo a pause-all.
                case "app_resume_all_events":
                    {
                        isAllPaused = false;
                        isAlertsPaused = false;
                        return;
                    }
            }
        }

        /// <summary>
        /// JSON payload of plugin_manager_command, e.g. {"eventId":"x","commands":"..."}; commands
        /// may be absent.
        /// </summary>
        class SocketData
        {
            public string eventId;
            public string commands;
        }

        /// <summary>
        /// Drops every running block, custom ones included, then clears alert state as well.
        /// </summary>
        private void ProcessCancelAllCommands()
        {
            activeEvents.Clear();
            completedEvents = null;
            ProcessCancelAlertsCommand();
        }

        /// <summary>
        /// Clears queued frame tasks, pending custom alerts and the three shared resume counters;
        /// running command blocks are left alone.
        /// </summary>
        private void ProcessCancelAlertsCommand()
        {
            frameCommandTaskManager.RemoveAllTasks();
            commandParser.commandCustomAlerts.Clear();
            MoveAlertResumeCounter.sharedCounter.ResetAll();
            ResumeVideoCounter.sharedCounter.ResetAll();
            ResumeSoundCounter.sharedCounter.ResetAll();
        }

        private void ProcessPluginCommand(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var socketData = JsonConvert.DeserializeObject<SocketData>(data);
            if (socketData == null)
            {
                logger.LogError($"can't deserialize socket data: {data}");
                return;
            }

            if (socketData.eventId == null)
            {
                logger.LogError($"event id is null for plugin event: {data}");
                return;
            }

            // Commands sent in the payload take precedence; e.g. {"eventId":"follow"} with no
            // commands runs the script loaded for "follow" from plugin_events.ugc.
            var commands = socketData.commands ?? GetEventCommands(socketData.eventId);
            var commandBlock = commandParser.ParseCommands(commands, socketData.eventId);
            if (commandBlock == null)
            {
                logger.LogError($"OnEvent, parsed command block for event {socketData.eventId} is null");
                return;
            }

            // Replaces any block already running under the same event id.
            activeEvents[socketData.eventId] = commandBlock;
        }

        /// <summary>
        /// Ids of finished blocks are collected and removed after the loop, because removing from a
        /// Dictionary while enumerating it throws InvalidOperationException.
        /// </summary>
        public void OnUpdate(float dt)
        {
            foreach (var pair in activeEvents)
            {
                // Paused blocks are skipped without being advanced, so their timing resumes where
                // it stopped.
                if (isAllPaused && !pair.Key.StartsWith("custom_app_event"))
                    continue;

                var commandBlock = pair.Value;
                try
                {
                    commandBlock.OnUpdate(dt);
                }
                catch (Exception e)
                {
                    logger.LogError($"block {commandBlock.BlockEventId} onUpdate error: {e}");
                    // A block that throws is treated as completed so it is removed instead of
                    // failing on every frame.
                    commandBlock.isCompleted = true;
                }

                if (commandBlock.isCompleted)
                {
                    if (completedEvents == null)
                        completedEvents = new Stack<string>();

                    completedEvents.Push(pair.Key);
                }
            }

            if (completedEvents != null)
            {
                foreach (var item in completedEvents)
                {
                    activeEvents.Remove(item);
                }

                completedEvents = null;
            }

            // Frame tasks advance only when neither pause flag is set.
            if (!isAlertsPaused && !isAllPaused)
                frameCommandTaskManager.OnUpdate(dt);

            // debugReadTimer starts at 0, so the first debug poll runs immediately; after that it
            // runs when a full second of dt has accumulated, e.g. about 60 frames at dt 0.0167.
            if (isDebug)
            {
                debugReadTimer -= dt;
                if (debugReadTimer > 0f)
                    return;

                debugReadTimer = 1f;
                ReadDebugCommands();
                ReadDebugEvents();
            }
        }

        /// <summary>
        /// The whole file is one command script run under the id "debug_event"; emptying the file
        /// makes each content run once.
        /// </summary>
        private void ReadDebugCommands()
        {
            var debugCommandsFile = Path.Combine(pluginBaseDir, "test_commands.txt");
            if (!File.Exists(debugCommandsFile))
            {
                return;
            }

            var debugCommands = File.ReadAllText(debugCommandsFile);
            if (string.IsNullOrEmpty(debugCommands))
            {
                return;
            }

            File.WriteAllText(debugCommandsFile, ""); //clear handled file
            // Reloads both .ugc files so edits to them apply to the debug run.
            LoadTasks();

            var commandBlock = commandParser.ParseCommands(debugCommands, "debug_event");
            if (commandBlock == null)
            {
                logger.LogWarning("ReadDebugCommands, parsed command block for event debug_event is null");
                return;
            }

            logger.Log($"parsed test commands:{Environment.NewLine}{commandBlock}");
            activeEvents["debug_event"] = commandBlock;
        }

        private string GetPathToPluginFile(string fname)
        {
            return Path.Combine(pluginBaseDir, fname);
        }

        private void ReadDebugEvents()
        {
            var eventsFile = GetPathToPluginFile("test_events.txt");
            if (!File.Exists(eventsFile))
            {
                return;
            }

            // Splits on newlines and spaces, so "a\r\nb c" yields the three event ids a, b and c.
            var events = File.ReadAllText(eventsFile).Split(new char[] { '\n', '\r', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (events == null || events.Length == 0)
            {
                return;
            }

            File.WriteAllText(eventsFile, ""); //clear handled file
            LoadTasks();


            logger.LogWarning($"ReadDebugEvents found {events.Length} events");
            foreach (var item in events)
            {
                logger.Log($"parsed test event {item}");
                // Each id is looked up in the freshly reloaded event scripts.
                var testCommands = GetEventCommands(item);
                logger.LogDebug(item + " commands string: " + testCommands);

                var commandBlock = commandParser.ParseCommands(testCommands, item);
                if (commandBlock == null)
                {
                    logger.LogWarning($"ReadDebugEvents, parsed command block for event {item} is null");
                    continue;
                }

                logger.Log($"test block content{Environment.NewLine}{commandBlock}");
                activeEvents[item] = commandBlock;
            }
        }
        #endregion Event manager


        #region Subtask manager
        /// <summary>
        /// Set by SetPluginBaseDirectory; every plugin file path is built from it.
        /// </summary>
        private string pluginBaseDir;
        private readonly Dictionary<string, string> subtaskCommands = new Dictionary<string, string>();
        private readonly Dictionary<string, string> eventCommands = new Dictionary<string, string>();
        /// <summary>
        /// Static so the static LoadCustomTask can register scripts; shared by all instances and
        /// not cleared when the .ugc files are reloaded.
        /// </summary>
        private static readonly Dictionary<string, string> customSubtaskCommands = new Dictionary<string, string>();

        /// <summary>
        /// Decides both whether SetPluginBaseDirectory triggers the first load and whether that
        /// load logs its contents.
        /// </summary>
        private bool isTasksLoaded;
        private bool isAllPaused;
        private bool isAlertsPaused;

        /// <summary>
        /// Null whenever no completions are pending; created only when a block finishes.
        /// </summary>
        private Stack<string> completedEvents;

        /// <summary>
        /// Clears storage first, so entries removed from the file disappear and a missing file
        /// leaves storage empty. Entries with a null id are skipped, a null arg is stored as "",
        /// and a repeated id keeps the last value. Exceptions are logged, and storage may then be
        /// partly filled.
        /// </summary>
        private void LoadCommands(Dictionary<string, string> storage, string path, bool isNeedLog)
        {
            try
            {
                storage.Clear();
                if (File.Exists(path))
                {
                    var jsonTask = File.ReadAllText(path);
                    var commands = commandParser.ParseSubtasks(jsonTask);
                    foreach(var cmd in commands)
                    {
                        if (cmd == null || cmd.id == null)
                            continue;

                        var cmdFixedArg = cmd.arg ?? "";
                        storage[cmd.id] = cmdFixedArg; //add or update data
                    }
                }

                if (isNeedLog && logger.isDebug)
                {
                    var messageBuilder = new StringBuilder("found commands:\n\r");
                    foreach (var item in storage)
                    {
                        messageBuilder.AppendLine("--> item id: " + item.Key);
                        messageBuilder.AppendLine("--> item script: " + item.Value);
                        messageBuilder.AppendLine("------------------------------------");
                    }
                    logger.Log(messageBuilder.ToString());
                }
            }
            catch (Exception e)
            {
                logger.LogError($"CommandManager LoadCommands {e}");
            }
        }

        /// <summary>
        /// Returns id on success, or "" when id or commands are null or empty; registering an
        /// existing id overwrites its script.
        /// </summary>
        public static string LoadCustomTask(string id, string taskCommands)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(taskCommands))
            {
                customSubtaskCommands[id] = taskCommands;
                return id;
            }

            return "";
        }

        //load from subtasks
        private void LoadTasks()
        {
            // Only the first load logs the parsed scripts; later reloads from the debug files are
            // silent.
            var isNeedLogPluginTaskArgs = !isTasksLoaded;
            isTasksLoaded = true;

            logger.Log("CommandManager load subtask commands");
            var path = GetPathToPluginFile("plugin_subtasks.ugc");
            LoadCommands(subtaskCommands, path, isNeedLogPluginTaskArgs);

            logger.Log("CommandManager load event commands");
            var eventsPath = GetPathToPluginFile("plugin_events.ugc");
            LoadCommands(eventCommands, eventsPath, isNeedLogPluginTaskArgs);
        }

        //load from source when server run subtask
        private void AddTaskCommandsToQueue(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                logger.LogWarning("CommandManager process subtask with null or empty id");
                return;
            }

            logger.TimedLog("CommandManager process subtask " + id, 5);

            if (!subtaskCommands.TryGetValue(id, out var taskCommands))
            {
                if (!customSubtaskCommands.TryGetValue(id, out taskCommands))
                {
                    logger.LogWarning("can't find commands for subtask " + id);
                    return;
                }
            }

            // E.g. subtask id "42" runs as event "subtask_42"; running the same subtask again
            // replaces its active block.
            var eventId = "subtask_" + id;
            var commandBlock = commandParser.ParseCommands(taskCommands, eventId);
            if (commandBlock == null)
            {
                logger.LogError($"AddTaskCommandsToQueue, parsed command block for subtask {id} is null");
                return;
            }

            activeEvents[eventId] = commandBlock;
        }


        public void ProcessSubtasks(string sourceId, IEnumerable<Subtask> tasks)
        {
            if (tasks == null)
                return;

            foreach (var task in tasks)
            {
                // Only subtasks of type 1 are acted on; all others are ignored.
                if (task != null && task.type == 1) //event from server
                {
                    AddTaskCommandsToQueue(task.id);
                }
            }
        }


        /// <summary>
        /// Debug mode is derived from the directory. Only the first call loads the .ugc files;
        /// later calls change the directory without reloading.
        /// </summary>
        public void SetPluginBaseDirectory(string dirPath)
        {
            pluginBaseDir = dirPath;
            logger.Log("set base path to " + pluginBaseDir);
            isDebug = utility_plugin.Utils.IsDebug(dirPath);
            if (!isTasksLoaded)
                LoadTasks();
        }

        #endregion
        #region custom subtasks
        internal readonly PluginLogger logger;
        /// <summary>
        /// Drains the queue: each alert is returned once as an array and then cleared. Returns null
        /// rather than an empty sequence when nothing is pending.
        /// </summary>
        public IEnumerable<Subtask> GetPreparedSubtasks()
        {
            try
            {
                if (commandParser.commandCustomAlerts.Count == 0)
                    return null;

                var result = commandParser.commandCustomAlerts.ToArray();
                commandParser.commandCustomAlerts.Clear();

                return result;
            }
            catch(Exception e)
            {
                logger.LogError($"GetPreparedSubtasks: {e}");
                return null;
            }
        }
        #endregion Custom Subtasks

        #region frames timer
        /// <summary>
        /// Static so commands can queue frame tasks through the static property without a manager
        /// reference.
        /// </summary>
        private static FrameCommandTaskManager frameCommandTaskManager;
        internal static FrameCommandTaskManager FrameCommandTaskManager
        {
            get { return frameCommandTaskManager; }
        }
        #endregion Frames Timer

        #region debug_dirs
        private bool isDebug;
        private float debugReadTimer;
        #endregion Debug Dirs
    }

    public class ErrorThrower
    {
        /// <summary>
        /// Always throws; the string return type lets it sit in expressions such as value ??
        /// ErrorThrower.NullArgument("value").
        /// </summary>
        public static string NullArgument(string text)
        {
            throw new ArgumentNullException(text);
        }
    }

    class Utils
    {
        /// <summary>
        /// Seeded from the millisecond part of the clock, so only 1000 distinct seeds are possible.
        /// </summary>
        public static System.Random random = new System.Random(DateTime.Now.Millisecond);
        public static PluginConfig pluginConfigInstance = new PluginConfig();

        /// <summary>
        /// Numbers lines from 1, e.g. ["a","b"] gives "arg 1: a" and "arg 2: b" on separate lines;
        /// null or empty input gives "empty args".
        /// </summary>
        public static string ArgsToPrintString(IEnumerable<string> args)
        {
            if (args == null || args.Count() == 0)
                return "empty args";

            var messageBuilder = new StringBuilder();
            int index = 0;
            foreach (var item in args)
            {
                index++;
                messageBuilder.AppendLine($"arg {index}: {item}");
            }

            return messageBuilder.ToString();
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, so this is true for every nonzero value,
        /// including infinities, and false only for ±0 and NaN.
        /// </summary>
        public static bool IsNotZeroFloat(float val)
        {
            return val >= float.Epsilon || val <= -float.Epsilon;
        }

        internal class PluginConfig
        {
            public const bool DEFAULT_IS_ENABLED_ALERT_ANIMATION = true;
            public bool isEnabledAlertAnimation = DEFAULT_IS_ENABLED_ALERT_ANIMATION;
        }
    }
}
