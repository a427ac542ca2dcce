/*
 * Speaks the unversioned WebSocket protocol with a game mod. Incoming text is parsed into a
 * WebSocketMessage and dispatched by its type string to overridable hooks, and any reply is queued
 * on the WebSocketManager. Outgoing events and config pushes are WebSocketMessage JSON strings
 * sent through the same queue. Subclasses customise the behaviour by overriding the hooks, which
 * here do nothing or return null.
 */
using HelperIO;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.WebSocket.Data;
using System;
using WebSocketSharp;
using System.Threading.Tasks;
using InteractiveGameClientWPF.Feature.EventSender.Data;

namespace InteractiveGameClientWPF.Feature
{
    public class WebSocketSender : IEventSender, ISenderStarter
    {
        protected readonly GameNames gameName;

        public WebSocketManager WebSocketManager { get; protected set; }

        /// <summary>
        /// The room defaults to the same path as WebSocketManager's own default.
        /// </summary>
        public WebSocketSender(GameNames gameName, int port, string room = "/chaostricks") {
            this.gameName = gameName;
            this.WebSocketManager = new WebSocketManager(() =>
            {
                return new WebSocketServerHandler()
                {
                    OnTextMessageReceived = OnTextMessageReceived
                };
            }, port, room: room);
        }

        /// <summary>
        /// The config message carries the current game parameters JSON under type "config".
        /// </summary>
        protected virtual WebSocketMessage GenerateSendConfigMessage() {
            return new WebSocketMessage()
            {
                data = GameInfoProvider.GetInstance().GetGameParametersJSON(gameName),
                type = "config",
            };
        }

        /// <summary>
        /// By default the request data is ignored and the current config is sent back.
        /// </summary>
        protected virtual WebSocketMessage GetConfigMessageAnswer(string messageData) {
            return GenerateSendConfigMessage();
        }
        /// <summary>
        /// Returning null means no reply is sent.
        /// </summary>
        protected virtual WebSocketMessage GetDefaultMessageAnswer(string messageData) {
            return null;
        }
        /// <summary>
        /// Empty hook for subclasses to handle incoming config data.
        /// </summary>
        protected virtual void OnRequestConfigReceived(string data) {

        }
        protected virtual void OnRequestPluginConfigsReceived(string data) {

        }

        /// <summary>
        /// Exceptions from a hook are logged and swallowed, so the answer is still built. A config
        /// request gets config back, while plugin_configs and unknown types get the default answer,
        /// which is null here and so sends nothing.
        /// </summary>
        public virtual void OnTextMessageReceived(MessageEventArgs messageData) {
            WebSocketMessage answerData;
            var message = WebSocketMessage.FromJson(messageData.Data);
            switch (message.type) {
                case "config":
                    try {
                        OnRequestConfigReceived(message.data);
                    } catch (Exception exc) {
                        HelperLog.LogWithConsole($"WebSocketSender->OnTextMessageReceived->OnRequestConfigReceived error: {exc}");
                    }
                    answerData = GetConfigMessageAnswer(message.data);
                    break;
                case "plugin_configs":
                    try {
                        OnRequestPluginConfigsReceived(message.data);
                    } catch (Exception exc) {
                        HelperLog.LogWithConsole($"WebSocketSender->OnTextMessageReceived->OnRequestPluginConfigsReceived error: {exc}");
                    }

                    answerData = GetDefaultMessageAnswer(message.data);
                    break;
                default:
                    answerData = GetDefaultMessageAnswer(message.data);
                    break;
            }

            if (answerData != null) {
                WebSocketManager.SendMessage(answerData.ToString());
            }
        }


        /// <summary>
        /// The already encoded event string is sent unchanged under type "event". The model is not
        /// used here.
        /// </summary>
        protected virtual WebSocketMessage GenerateSendEventMessage(string eventData, IGameInfo model) {
            return new WebSocketMessage()
            {
                data = eventData,
                type = "event",
            };
        }
        /// <summary>
        /// The id command_update_parameters sends the current config instead of the event payload.
        /// </summary>
        public virtual void SendEvent(RawEventData rawData, string encodedEventData, IGameInfo model) {
            var answerData = rawData.eventId == "command_update_parameters" ? GenerateSendConfigMessage() : GenerateSendEventMessage(encodedEventData, model);
            WebSocketManager.SendMessage(answerData.ToString());
        }

        /// <summary>
        /// Connected means the server is running, whether or not a client is attached.
        /// </summary>
        public Task<bool> IsConnected() {
            var server = WebSocketManager;
            return Task.FromResult(server != null && server.IsStarted());
        }

        public virtual bool IsConnected_Sync() {
            var server = WebSocketManager;
            return server != null && server.IsStarted();
        }

        public void StartSender(bool forceRestart) {
            WebSocketManager.StartServer(forceRestart);
        }

        public void StopSender() {
            WebSocketManager.StopServer();
        }

        protected bool isDisposed = false;

        /// <summary>
        /// The isDisposed flag makes repeat calls do nothing. Only an explicit Dispose disposes the
        /// WebSocketManager; the finalizer skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            HelperLog.LogConsole(nameof(WebSocketSender) + $" try to Dispose {disposing}");
            if (!isDisposed) {
                isDisposed = true;
                if (disposing) {
                    WebSocketManager.Dispose();
                }
            }
            HelperLog.LogConsole(nameof(WebSocketSender) + " Dispose end");
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~WebSocketSender() {
            Dispose(false);
        }
    }
}
