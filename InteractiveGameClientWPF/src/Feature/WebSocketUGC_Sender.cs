/*
 * Sends events to a UGC game plugin over a websocket. Config-only event IDs go out as plugin
 * commands, alert data gets durations from the events config, and each sent event gets its own
 * notify message. An event that arrives while the captured window is inactive (and capture is not
 * disabled) is queued instead. A 100 ms background loop then pauses the plugin and shows a prompt;
 * once the window is active, it resumes events, hides the prompt and sends one queued event per
 * tick. The loop idles until the plugin has requested configs, and it reads one-shot hide/show
 * flags set by UpdateCaptureNotifyModeParameter. Start and stop of the loop run under a lock.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Feature.EventsConfig;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.WebSocket.Data;
using InteractiveGameClientWPF.Extension;
using StreamerConfigUtility.Interfaces;
using UnitySharedTools.Data;

namespace InteractiveGameClientWPF.Feature
{
  public class WebSocketUGC_Sender : WebSocketJumpscareSender, IAsyncEventSender
  {
    /// <summary>
    /// Holds both arguments needed to replay an event through the base send later.
    /// </summary>
    struct WaitingEvent
    {
      public RawEventData rawData;
      public string encodedEventData;
    }

    /// <summary>
    /// Static, so every sender shares one copy; filled lazily by InitConfigs.
    /// </summary>
    protected static IGameConfig averageJumpscarePreset;
    protected static IGameConfig averageUGC_Preset;

    private Task waitingWindowTask;
    private CancellationTokenSource tokenSource;

    /// <summary>
    /// Filled by SendEventAsync and drained in order by the waiting loop.
    /// </summary>
    private readonly ConcurrentQueue<WaitingEvent> waitingWindowFocusEvents = new ConcurrentQueue<WaitingEvent>();
    /// <summary>
    /// Guards the pairing of waitingWindowTask and tokenSource during start and stop.
    /// </summary>
    private readonly object locker = new object();

    /// <summary>
    /// Set when the plugin asks for configs; until then the loop does nothing on each tick.
    /// </summary>
    private bool isPluginRequestedConfigs;
    private bool isEventAlertsDisabled;
    private bool isCaptureWindowDisabled;
    private CaptureNotifyModeType captureNotifyMode;
    /// <summary>
    /// One-shot requests that the loop reads and clears on its next tick.
    /// </summary>
    private bool isForceHideNotifyInTask;
    private bool isForceShowNotifyInTask;

    public Action<bool> onIsEventsPausedChanged;

    public WebSocketUGC_Sender(int port, string room = "/chaostricks") : base(GameNames.ugc, port, room) { }

    public bool IsTargetWindowActive => CaptureWindowUtility.IsCapturedWindowActive();

    public void UpdateIsEventAlertsDisabledParameter(bool isEventAlertsDisabled)
    {
      this.isEventAlertsDisabled = isEventAlertsDisabled;
    }

    public void UpdateIsCaptureWindowDisabledParameter(bool isCaptureWindowDisabled)
    {
      this.isCaptureWindowDisabled = isCaptureWindowDisabled;
    }

    private bool IsEventsQueueHasOnlyConfigEvents()
    {
      // Also true when the queue is empty; ToList works on a snapshot of the concurrent queue.
      return waitingWindowFocusEvents.ToList().Where(item => item.rawData.eventId != "command_update_parameters").Count() == 0;
    }

    public void UpdateCaptureNotifyModeParameter(CaptureNotifyModeType captureNotifyMode)
    {
      this.captureNotifyMode = captureNotifyMode;
      switch (captureNotifyMode)
      {
        case CaptureNotifyModeType.all:
        isForceHideNotifyInTask = false;
        isForceShowNotifyInTask = true;
        HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(UpdateCaptureNotifyModeParameter)} {captureNotifyMode}");
        break;

        // Hides the prompt only when nothing but parameter updates is waiting and a window has
        // been captured; otherwise it asks for the prompt to show.
        case CaptureNotifyModeType.on_active:
        if (IsEventsQueueHasOnlyConfigEvents() && CaptureWindowUtility.IsAnyWindowWasCaptured())
        {
          isForceHideNotifyInTask = true;
          isForceShowNotifyInTask = false;
          HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(UpdateCaptureNotifyModeParameter)} {captureNotifyMode} for 0 events");
        }
        else
        {
          isForceHideNotifyInTask = false;
          isForceShowNotifyInTask = true;
          HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(UpdateCaptureNotifyModeParameter)} {captureNotifyMode}");
        }
        break;

        // If no window was ever captured, both flags are left as they were.
        case CaptureNotifyModeType.never:
        if (CaptureWindowUtility.IsAnyWindowWasCaptured())
        {
          isForceHideNotifyInTask = true;
          isForceShowNotifyInTask = false;
          HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(UpdateCaptureNotifyModeParameter)} {captureNotifyMode}");
        }
        break;
      }
    }

    public void ResetPluginRequestedConfigsState()
    {
      isPluginRequestedConfigs = false;
    }

    protected bool IsCommandFromConfig(IGameConfig config, string id)
    {
      // A null config never matches.
      return config != null && config.GetEventCost(id) != -42;
    }

    protected static void InitConfigs()
    {
      // Returns early only when both presets are loaded; if either fetch failed, both are fetched
      // again on the next call.
      if (averageJumpscarePreset != null && averageUGC_Preset != null)
      {
        return;
      }

      try
      {
        var costPresetsService = ServiceProvider.GetInstance().GetCostsPresetService();

        averageJumpscarePreset = costPresetsService.GetGameAveragePreset(GameNames.jumpscare.ToString(), "").DeepClone();
        averageUGC_Preset = costPresetsService.GetGameAveragePreset(GameNames.ugc.ToString(), "").DeepClone();
      }
      catch (Exception err)
      {
        HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(InitConfigs)} error: {err}");
      }
    }

    protected override async Task<WebSocketMessage> CreateSocketMessage(string eventId)
    {
      InitConfigs();

      // Only IDs found in the UGC preset and not in the jumpscare preset go out as plugin
      // commands; all others take the jumpscare path.
      if (!IsCommandFromConfig(averageJumpscarePreset, eventId) && IsCommandFromConfig(averageUGC_Preset, eventId))
      {
        var pluginCommand = new SocketPluginCommand
        {
          eventId = eventId
        };

        return GeneratePluginCommandMessage(JsonConvert.SerializeObject(pluginCommand));
      }

      return await base.CreateSocketMessage(eventId);
    }

    private EventsConfigSchemaManager LoadScheme()
    {
      try
      {
        EventsConfigSchemaManager schemaManager = new EventsConfigSchemaManager();

        schemaManager.Load(gameName, EventsConfigManagerUGC.GetSchemePath(gameName));

        EventsConfigManagerUGC.instance.LoadConfig(EventsConfigManagerUGC.GetConfigPath(gameName));

        // Registering here lets later GenerateAlertDataMessage calls find the scheme and skip
        // reloading it.
        GameInfoProvider.GetInstance().RegisterEventsConfigScheme(gameName, schemaManager);

        return schemaManager;
      }
      catch (Exception err)
      {
        HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(LoadScheme)} {gameName} error: {err}");
      }

      return null;
    }

    protected override async Task<WebSocketMessage> GenerateAlertDataMessage(string eventID)
    {
      AlertData alertDataWithoutConfigDurations = (await ServiceProvider.GetInstance().GetWindowAlerts().GetAlertData(eventID)).ShallowCopy();

      EventsConfigSchemaManager schemaManager = GameInfoProvider.GetInstance().GetEventsConfigScheme(gameName, false) ?? LoadScheme();
      EventConfigSchemeItem eventConfigSchemeItem = schemaManager?.GetEventSchemeItem(gameName, eventID);
      string varName = eventConfigSchemeItem?.varName;

      // sets duration in the config scheme for an EventConfigItem instance.
      if (!string.IsNullOrEmpty(varName))
      {
        alertDataWithoutConfigDurations.DurationConfigVarInMs = varName;

        // Loads the config lazily if no load has happened yet.
        if (EventsConfigManagerUGC.instance.IsFirstLoadingTriggered == false)
        {
          EventsConfigManagerUGC.instance.LoadConfig(EventsConfigManagerUGC.GetConfigPath(gameName));
        }

        // A value in the user config wins; otherwise the scheme item's default is used.
        alertDataWithoutConfigDurations.Duration =
          EventsConfigManagerUGC.instance.IsEventVarExists(varName)
            ? EventsConfigManagerUGC.instance.GetEventDurationInMs(varName)
            : eventConfigSchemeItem.GetIntValueInMs();
      }

      return new WebSocketMessage
      {
        data = JsonConvert.SerializeObject(alertDataWithoutConfigDurations),
        type = "alert_data"
      };
    }

    protected override void OnBeforeEventSent(RawEventData data)
    {
      var eventId = data.eventId;
      // Parameter updates and alert commands get no notify message.
      if (eventId == "command_update_parameters"
        || eventId == "alert_command")
      {
        return;
      }

      if (isEventAlertsDisabled)
      {
        return;
      }

      var pluginCommand = new SocketPluginCommand
      {
        eventId = "custom_notify",
        commands = $"notify {eventId} {data.username} {data.cost} {Lang.Instance.CurrentLangJsonKey};",
      };

      var delay = EventsDelayUtility.GetEventDelayInMs(eventId);
      var msg = GeneratePluginCommandMessage(JsonConvert.SerializeObject(pluginCommand));

      // A delay of zero sends at once; otherwise a background task waits and checks the flag
      // again, so disabling alerts during the delay drops the message.
      if (delay == 0)
      {
        WebSocketManager.SendMessage(msg.ToString());
      }
      else
      {
        Task.Run(async () =>
        {
          await Task.Delay(delay);

          if (isEventAlertsDisabled)
          {
            return;
          }

          WebSocketManager.SendMessage(msg.ToString());
        });
      }
    }

    public void SendAlertAnimationChangedEvent(bool isAnimEnabled)
    {
      try
      {
        var pluginCommand = new SocketPluginCommand
        {
          eventId = "update_alert_animation_event",
          commands = $"update_alert_animation_config {isAnimEnabled};"
        };

        var msg = GeneratePluginCommandMessage(JsonConvert.SerializeObject(pluginCommand));
        WebSocketManager.SendMessage(msg.ToString());
      }
      catch (Exception err)
      {
        HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(SendAlertAnimationChangedEvent)} error: {err}");
      }
    }
    public void SendUpdateCommandConfig()
    {
      try
      {
        var configPath = EventsConfigManagerUGC.GetConfigPath(gameName);
        var pluginCommand = new SocketPluginCommand
        {
          eventId = "update_command_config",
          commands = $"update_command_config '{configPath}';"
        };

        var msg = GeneratePluginCommandMessage(JsonConvert.SerializeObject(pluginCommand));
        WebSocketManager.SendMessage(msg.ToString());
      }
      catch (Exception err)
      {
        HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(SendUpdateCommandConfig)} error: {err}");
      }
    }

    protected override void OnRequestPluginConfigsReceived(string data)
    {
      // Unblocks the waiting loop, which skips every tick until this is set.
      isPluginRequestedConfigs = true;

      ParametersModelUGC parameters = GameInfoProvider.GetInstance().GetGameParameters<ParametersModelUGC>(GameNames.ugc);
      if (parameters != null)
      {
        SendAlertAnimationChangedEvent(parameters.IsEnabledAlertAnimation);
        SendUpdateCommandConfig();
      }
    }

    public void SendCustomAppCommand(string commands, string commandType)
    {
      try
      {
        var pluginCommand = new SocketPluginCommand
        {
          eventId = $"custom_app_event_{DateTime.Now.Ticks}",
          commands = commands,
        };

        var msg = new WebSocketMessage
        {
          data = JsonConvert.SerializeObject(pluginCommand),
          type = commandType
        };

        WebSocketManager.SendMessage(msg.ToString());
      }
      catch (Exception err)
      {
        HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(SendCustomAppCommand)} error: {err}");
      }
    }

    public void StartWaitingWindowTask()
    {
      lock (locker)
      {
        // Only one loop runs at a time; StopWaitingWindowTask clears the task so a later call can
        // start a new one.
        if (waitingWindowTask != null)
        {
          return;
        }

        Tools.SafeCancelToken(tokenSource);

        tokenSource = new CancellationTokenSource();
        CancellationToken token = tokenSource.Token;

        waitingWindowTask = Task.Run(async () =>
        {
          IGameInfo gameInfo = GameInfoProvider.GetInstance().GetGameInfo(GameNames.ugc);
          bool isWindowNotifyShown = false;
          bool isEventsPaused = false;

          // Flags set before the loop starts are discarded here.
          isForceHideNotifyInTask = false;
          isForceShowNotifyInTask = false;

          while (token.IsCancellationRequested == false)
          {
            // The delay takes the token, so cancelling ends the loop during the wait.
            await Task.Delay(100, token);

            if (isPluginRequestedConfigs == false)
            {
              continue;
            }

            // Hide wins over show when both are requested in the same tick.
            if (isForceHideNotifyInTask)
            {
              isForceHideNotifyInTask = false;
              HideWindowNotify();
            }
            else if (isForceShowNotifyInTask)
            {
              isForceShowNotifyInTask = false;

              if (isCaptureWindowDisabled == false)
              {
                isWindowNotifyShown = ShowWindowNotify();
              }
            }

            // Both this branch and SendEventAsync treat the window as ready when capture is
            // disabled or the captured window is active.
            if (isCaptureWindowDisabled || CaptureWindowUtility.IsCapturedWindowActive())
            {
              if (isWindowNotifyShown)
              {
                isWindowNotifyShown = false;
                HideWindowNotify();
                HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(StartWaitingWindowTask)}->{nameof(HideWindowNotify)}");
              }

              if (isEventsPaused)
              {
                isEventsPaused = false;
                SendResumeEventsCommand();
                HelperLog.LogWithConsole($"{nameof(WebSocketUGC_Sender)}->{nameof(StartWaitingWindowTask)}->{nameof(SendResumeEventsCommand)}");
                onIsEventsPausedChanged?.Invoke(false);
              }

              // Only one event is sent per 100 ms tick, so ten queued events take at least about
              // one second.
              if (waitingWindowFocusEvents.TryDequeue(out var item))
              {
                // Calls the base directly, so the event skips this class's queueing check.
                await base.SendEventAsync(item.rawData, item.encodedEventData, gameInfo)
                  .FireAndForgetSafeAsync(HelperLog.LogWithConsole, $"{nameof(WebSocketUGC_Sender)}->{nameof(StartWaitingWindowTask)}->{nameof(SendEventAsync)}");
              }
            }
            else if (isWindowNotifyShown == false)
            {
              // If ShowWindowNotify returns false, this branch runs again on the next tick and
              // sends the pause command again.
              SendPauseEventsCommand();

              if (isEventsPaused == false)
              {
                isEventsPaused = true;
                onIsEventsPausedChanged?.Invoke(true);
              }

              isWindowNotifyShown = ShowWindowNotify();
            }
          }
        }, token).FireAndForgetSafeAsync(HelperLog.LogWithConsole, $"{nameof(WebSocketUGC_Sender)}->{nameof(StartWaitingWindowTask)}");
      }
    }

    private bool ShowWindowNotify()
    {
      // A captured window gets the wait-for-focus prompt; with no capture yet, the first-capture
      // prompt is shown, whatever the mode.
      if (CaptureWindowUtility.IsAnyWindowWasCaptured())
      {
        if (captureNotifyMode == CaptureNotifyModeType.never)
        {
          return false;
        }

        if (captureNotifyMode == CaptureNotifyModeType.on_active && IsEventsQueueHasOnlyConfigEvents())
        {
          return false;
        }

        var lang = Lang.Instance.CurrentLangJsonKey;
        var commands = $"notify_capture_window undefined notify_capture_window_wait_focus {lang};";
        SendCustomAppCommand(commands, "plugin_manager_command");
      }
      else
      {
        var lang = Lang.Instance.CurrentLangJsonKey;
        var commands = $"notify_capture_window undefined notify_capture_window_first {lang};";
        SendCustomAppCommand(commands, "plugin_manager_command");
      }

      return true;
    }

    private void HideWindowNotify()
    {
      var commands = $"notify_capture_window undefined hide_with_animation undefined;";
      SendCustomAppCommand(commands, "plugin_manager_command");
    }

    private void SendPauseEventsCommand()
    {
      SendCustomAppCommand("", "app_pause_all_events");
    }

    private void SendResumeEventsCommand()
    {
      SendCustomAppCommand("", "app_resume_all_events");
    }

    public void SendCancelAllEventsCommand()
    {
      SendCustomAppCommand("", "app_cancel_all_events");
    }

    private void InternalStopWaitingWindowTask()
    {
      // Does not wait for the loop to finish; the old loop ends through its cancelled token.
      Tools.SafeCancelToken(tokenSource);
      tokenSource = null;
      waitingWindowTask = null;
    }

    public void StopWaitingWindowTask()
    {
      lock (locker)
      {
        InternalStopWaitingWindowTask();
      }
    }

    public override async Task SendEventAsync(RawEventData rawData, string encodedEventData, IGameInfo model)
    {
      if (isCaptureWindowDisabled || CaptureWindowUtility.IsCapturedWindowActive())
      {
        await base.SendEventAsync(rawData, encodedEventData, model);
      }
      else
      {
        waitingWindowFocusEvents.Enqueue(new WaitingEvent
        {
          rawData = rawData,
          encodedEventData = encodedEventData
        });

        // Checked without the lock; StartWaitingWindowTask checks again under the lock.
        if (waitingWindowTask == null)
        {
          StartWaitingWindowTask();
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Stops the loop without taking the lock, then lets the base dispose.
      InternalStopWaitingWindowTask();
      base.Dispose(disposing);
    }
  }
}
