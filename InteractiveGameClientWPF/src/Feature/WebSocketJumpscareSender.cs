/*
 * Turns jumpscare event ids into typed WebSocket messages and sends them through WebSocketManager.
 * A parameter update id yields a config message, and the alert_command id yields a fixed custom
 * alert command. Every other id yields alert data fetched from the window alert service and
 * serialized to JSON. OnBeforeEventSent runs after the message is built and before it is sent,
 * which gives subclasses a hook for extra messages.
 */
using EventsIO.Interfaces;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.WebSocket.Data;
using Newtonsoft.Json;
using System.Threading.Tasks;
using UnitySharedTools.Data;

namespace InteractiveGameClientWPF.Feature;

public class WebSocketJumpscareSender(GameNames gameName, int port, string room = "/chaostricks")
    : WebSocketSender(gameName, port, room), IAsyncEventSender
{
    /// <summary>
    /// Newtonsoft.Json serializes these public fields under their own names, eventId and commands.
    /// </summary>
    protected class SocketPluginCommand
    {
        public string eventId;
        public string commands;
    }

    protected WebSocketMessage GeneratePluginCommandMessage(string commandData)
    {
        return new WebSocketMessage() { data = commandData, type = "plugin_manager_command" };
    }

    protected WebSocketMessage GenerateAlertCommandMessage(string command)
    {
        return new WebSocketMessage() { data = command, type = "alert_command" };
    }

    /// <summary>
    /// Building the message waits until the alert service returns data for the id.
    /// </summary>
    protected virtual async Task<WebSocketMessage> GenerateAlertDataMessage(string eventId)
    {
        AlertData data = await ServiceProvider.GetInstance().GetWindowAlerts().GetAlertData(eventId);
        return new WebSocketMessage() { data = JsonConvert.SerializeObject(data), type = "alert_data" };
    }

    protected virtual async Task<WebSocketMessage> CreateSocketMessage(string eventId)
    {
        return eventId switch
        {
            "command_update_parameters" => GenerateSendConfigMessage(),
            "alert_command" => GenerateAlertCommandMessage("alert_custom_command"),
            _ => await GenerateAlertDataMessage(eventId),
        };
    }

    public virtual async Task SendEventAsync(RawEventData rawData, string encodedEventData, IGameInfo model)
    {
        WebSocketMessage message = await CreateSocketMessage(rawData.eventId);
        // The hook runs before the send, so any message it sends at once goes out ahead of the
        // event message.
        OnBeforeEventSent(rawData);

        WebSocketManager.SendMessage(message.ToString());
    }

    protected virtual void OnBeforeEventSent(RawEventData data)
    {
    }

    public override void SendEvent(RawEventData rawData, string rawEventData, IGameInfo model)
    {
        // Starts the async send without awaiting it, so SendEvent returns before the message is
        // built.
        SendEventAsync(rawData, rawEventData, model).FireAndForgetSafeAsync();
    }

    public void SendCustomAlertCommand(string command)
    {
        // Sent directly, without calling OnBeforeEventSent.
        WebSocketMessage message = GenerateAlertCommandMessage(command);
        WebSocketManager.SendMessage(message.ToString());
    }
}
