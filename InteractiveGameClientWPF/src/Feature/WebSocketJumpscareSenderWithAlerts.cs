/*
 * Sends a notify plugin command for each event ahead of the event itself, unless alerts are turned
 * off through UpdateIsEventAlertsDisabledParameter.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature;

public class WebSocketJumpscareSenderWithAlerts(GameNames gameName, int port, string room = "/chaostricks")
    : WebSocketJumpscareSender(gameName, port, room)
{
    private bool isEventAlertsDisabled;

    public void UpdateIsEventAlertsDisabledParameter(bool isEventAlertsDisabled)
    {
        this.isEventAlertsDisabled = isEventAlertsDisabled;
    }

    protected override void OnBeforeEventSent(RawEventData data)
    {
        var eventId = data.eventId;
        // The parameter update and alert command ids never produce a notification.
        if (eventId == "command_update_parameters" || eventId == "alert_command") return;

        if (isEventAlertsDisabled) return;

        var command = new SocketPluginCommand()
        {
            eventId = "custom_notify",
            commands = $"notify {eventId} {data.username} {data.cost} {Lang.Instance.CurrentLangJsonKey};",
        };

        // A nonzero delay postpones the notify on a pool thread. The flag is checked again after
        // the wait, so turning alerts off in the meantime drops the notify.
        var delay = EventsDelayUtility.GetEventDelayInMs(eventId);
        var msg = GeneratePluginCommandMessage(JsonConvert.SerializeObject(command));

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
                    return;
                WebSocketManager.SendMessage(msg.ToString());
            });
        }
    }
}
