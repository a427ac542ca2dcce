/*
 * Bridges a socket event reader and plugins into the alert system. Socket custom messages and
 * plugin alert subtasks are queued as type/data pairs, and Update takes at most one from each
 * queue per frame and routes it. Alert data goes to AlertController, alert commands stop alerts or
 * log echoes, and control types pause, resume or cancel alerts; events can also be passed on to
 * plugins. Config messages only set a flag, so settings are applied later inside Update. The
 * static Instance set in Awake gives other components the volume factor.
 */
using EventsIO;
using EventsIO.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnitySharedTools.Data;
using WebSocketIO.Data;

public class SocketController : MonoBehaviour
{
    /// <summary>
    /// Assigned in each Awake, so a later instance replaces an earlier one.
    /// </summary>
    public static SocketController Instance { get; private set; }
    private JumpscareEventsReader eventsReader;
    private IEventsDataParser eventsParser;
    private AlertController alertController;

    private class SocketEvent
    {
        public string type;
        public string data;
    }

    /// <summary>
    /// Filled from the socket's custom-message callback. A concurrent queue lets that callback
    /// enqueue while Update dequeues.
    /// </summary>
    readonly ConcurrentQueue<SocketEvent> storedSocketEvents = new ConcurrentQueue<SocketEvent>();
    /// <summary>
    /// Filled by AddPluginAlertMessage, which ProcessPluginTasks calls from Update.
    /// </summary>
    readonly Queue<SocketEvent> storedPluginSocketEvents = new Queue<SocketEvent>();

    public float GetVolume()
    {
        // The settings volume is a percentage, and with no reader or settings it falls back to 50.
        // Example: Volume 80 gives 0.8.
        return (float)(eventsReader?.Settings?.Volume ?? 50) / 100f;
    }

    private bool isFirstConnectFinished;
    private bool isNeedTriggerOnFirstConnect = true;
    private bool isSettingsUpdated;
    public AlertController AlertController => alertController;

    private void ProcessCustomMessage(string msgType, string msgData)
    {
        DefaultLibLoggerFactory.Logger.Log($"got {msgType} {msgData}");
        storedSocketEvents.Enqueue(new SocketEvent() { type = msgType, data = msgData });
    }

    public void AddPluginAlertMessage(string msgType, string msgData)
    {
        DefaultLibLoggerFactory.Logger.LogDebug($"got custom alert {msgType} {msgData}");
        storedPluginSocketEvents.Enqueue(new SocketEvent() { type = msgType, data = msgData });
    }

    private void ProcessPluginTasks()
    {
        if (PluginManager.Instance == null)
        {
            return;
        }
        // Non-alert subtasks from all source plugins are gathered into one list, which is handed
        // to every receiver plugin.
        List<jalterix.Subtask> tasksFromPlugins = new List<jalterix.Subtask>();
        foreach (var plugin in PluginManager.Instance.subtaskSourcePluginList)
        {
            try
            {
                var subtasks = plugin.GetPreparedSubtasks();
                if (subtasks != null && subtasks.Count() > 0)
                {
                    var subtasksGeneral = subtasks.Where(item => item.type != jalterix.SubtaskType.Alert);
                    var subtasksAlert = subtasks.Where(item => item.type == jalterix.SubtaskType.Alert);
                    tasksFromPlugins.AddRange(subtasksGeneral);
                    foreach (var alertSubtask in subtasksAlert)
                    {
                        if (alertSubtask.args?.Count() >= 1)
                        {
                            // The subtask id becomes the event type and its first argument the
                            // data. Such an event reaches AlertController only when the id is
                            // "alert_data" or "alert_command"; any other id goes to the event
                            // plugins.
                            AddPluginAlertMessage(alertSubtask.id, alertSubtask.args.First());
                        } else
                        {
                            Debug.LogWarning($"ProcessSocketEvent subtasks source plugin {plugin.Id} has unexpected args count for alert {alertSubtask.id}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing plugin is logged and the remaining plugins still run.
                Debug.LogError($"ProcessSocketEvent subtasks source plugin {plugin.Id} error: {ex}");
            }
        }
        
        if (tasksFromPlugins.Count == 0)
        {
            return;
        }
        foreach (var plugin in PluginManager.Instance.subtaskReceiverPluginList)
        {
            try
            {
                plugin.ProcessSubtasks("SocketController", tasksFromPlugins);
            }
            catch (Exception ex)
            {
                Debug.LogError($"ProcessSocketEvent subtasks receiver plugin {plugin.Id} error: {ex}");
            }
        }
    }

    private void ProcessSocketEvent(SocketEvent socketEvent)
    {
        bool isPluginsLoaded = PluginManager.Instance != null;
        // alert_data - для обратной совместимости
        if (socketEvent.type == "alert_data")
        {
            // Example: {"Id":"a","QueueType":"q"} becomes one alert in queue "q". The JSON text
            // null gives a null AlertData, which AddAlert logs and drops.
            var alertData = JsonConvert.DeserializeObject<AlertData>(socketEvent.data);
            alertController.AddAlert(alertData);
        } else if (socketEvent.type == "alert_command")
        {
            ProcessAlertCommand(socketEvent.data);
        } else if (isPluginsLoaded)
        {
            // Pause, resume and cancel types are handled only when plugins are loaded. Without a
            // PluginManager, any type other than the two alert types is ignored.
            ProcessControlCommands(socketEvent.type);
            foreach (var plugin in PluginManager.Instance.eventsPluginList)
            {
                try
                {
                    plugin.OnEvent(socketEvent.type, socketEvent.data);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"ProcessSocketEvent->eventsPluginList plugin {plugin.Id} error: {ex}");
                }
            }
        }
        // Socket-event plugins see every event, including alert_data and alert_command ones
        // already handled above.
        if (isPluginsLoaded && PluginManager.Instance.socketEventsPluginList.Count > 0)
        {
            foreach (var plugin in PluginManager.Instance.socketEventsPluginList)
            {
                try
                {
                    plugin.OnEvent(socketEvent.type, socketEvent.data);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"ProcessSocketEvent->socketEventsPluginList plugin {plugin.Id} error: {ex}");
                }
            }
        }
    }

    /// <summary>
    /// Example: "echo" logs an empty echo, "echo hi" is logged, and "echoes" falls through to the
    /// warning. A null command throws at StartsWith and is logged by Update's catch.
    /// </summary>
    private void ProcessAlertCommand(string command)
    {
        if (command == "stop_alerts")
        {
            alertController.StopAlerts();
            return;
        }
        if (command.StartsWith("echo"))
        {
            if (command.Length == 4)
            {
                Debug.Log("ProcessAlertCommand got empty echo");
                return;
            }
            if (command[4] == ' ')
            {
                Debug.Log("ProcessAlertCommand: " + command);
                return;
            }
        }
        Debug.LogWarning("ProcessAlertCommand got unecpected command: " + command);
    }

    /// <summary>
    /// Each action has an alert-only and an all-events form that map to the same call.
    /// </summary>
    private void ProcessControlCommands(string type)
    {
        if (type == "app_pause_alert_events" || type == "app_pause_all_events")
        {
            alertController.PauseAlerts();
        } else if (type == "app_resume_alert_events" || type == "app_resume_all_events")
        {
            alertController.ResumeAlerts();
        } else if (type == "app_cancel_alert_events" || type == "app_cancel_all_events")
        {
            alertController.StopAlerts();
        }
    }

    private void Awake()
    {
        // The object survives scene loads, which keeps the socket reader and Instance alive.
        DontDestroyOnLoad(this.gameObject);
        Instance = this;
    }

    private void Start()
    {
        Debug.Log("SocketController Start");
        alertController = gameObject.GetComponent<AlertController>();
        eventsParser = new EventsDataParser(Debug.Log);
        eventsReader = new JumpscareEventsReader(eventsParser, Debug.Log, Debug.LogError, 1f, 1f, 0.5f);
        eventsReader.InitDefaultSocket(Application.dataPath, "garvivik_jumpscare", 13715, "127.0.0.1");
        // Custom messages are only queued here; they are handled later in Update.
        eventsReader.SocketHandler.OnCustomMessage = ProcessCustomMessage;
        // The reader's own config handler is kept and run first, and a flag then defers applying
        // the settings to Update.
        var onConfigMessageBase = eventsReader.SocketHandler.OnConfigMessage;
        eventsReader.SocketHandler.OnConfigMessage = (data) =>
        {
            onConfigMessageBase?.Invoke(data);
            isSettingsUpdated = true;
        };
        eventsReader.OnOpen = () =>
        {
            isFirstConnectFinished = true;
        };
        eventsReader.OpenSocket(true);
    }

    public void RequestPluginConfigs()
    {
        try
        {
            // Sends a plugin_configs request with an empty payload. Nothing is sent while there is
            // no socket, and send errors are only logged.
            eventsReader.Socket?.Send(new WebSocketMessage("plugin_configs", "").ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError($"RequestPluginConfig error: {ex}");
        }
    }

    private void UpdateSettings()
    {
        // Cleared first, so a config that arrives during the display change triggers another pass.
        isSettingsUpdated = false;
        var settings = eventsReader.Settings;
        if (settings != null)
        {
            Debug.Log($"new settings: vol {settings.Volume}, display {settings.SelectedDisplay}");
            // The window is made topmost again once the display change completes. Volume is not
            // applied here; SoundController reads it each time a sound starts.
            Utility.ChangeDisplay(settings.SelectedDisplay, () =>
            {
                Utility.SetTopmost();
            });
            
        }
        else
        {
            Debug.Log("settings is null");
        }
    }

    private void Update()
    {
        // Nothing runs until Start has created the reader and Init reports it is initiated.
        if (eventsReader == null || !Init.isInitiated) return;
        try
        {
            ScheduleManagerFactory.ScheduleManager.OnUpdate(Time.deltaTime);
            
            if (this.isFirstConnectFinished && this.isNeedTriggerOnFirstConnect)
            {
                this.isNeedTriggerOnFirstConnect = false;
                Debug.Log($"SocketController first connect finished");
            }
            // Reads socket input, which may fire the custom-message and config callbacks that feed
            // the queue and flag used below.
            eventsReader.ReadAndProcessAllWithDelayOnFrame(Time.deltaTime);
            ProcessPluginTasks();
            // At most one event per queue per frame, so a burst of ten socket messages takes ten
            // frames.
            if (storedSocketEvents.TryDequeue(out var socketEvent))
            {
                ProcessSocketEvent(socketEvent);
            }
            if (storedPluginSocketEvents.TryDequeue(out var pluginSocketEvent))
            {
                ProcessSocketEvent(pluginSocketEvent);
            }
        }
        catch (Exception ex)
        {
            DefaultLibLoggerFactory.Logger.LimitedLogError("alert", $"SocketController Update error: {ex}", 20);
        }

        // Outside the try, so settings still apply in a frame where processing threw.
        if (isSettingsUpdated)
        {
            UpdateSettings();
        }
    }
}
