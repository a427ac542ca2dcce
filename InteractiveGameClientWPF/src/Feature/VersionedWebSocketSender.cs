/*
 * Links the app to a game mod over a local WebSocket, speaking a versioned JSON protocol. Text
 * from a client reaches OnTextMessageReceived through handlers built by the WebSocketManager's
 * server. It is parsed into a VersionedMessage, and request types get an answer built from mod
 * data storage, game parameters or translated event names. Outgoing events, config updates and
 * mode start or stop packets are serialised VersionedMessages. Every message, answer or push, is
 * queued on the WebSocketManager, whose background thread sends it once a client is connected. The
 * version of the last request is remembered so that data can later be pushed again without a
 * request.
 */
using HelperIO;
using InteractiveGameClientWPF.Service;
using System;
using System.Diagnostics;
using WebSocketSharp;
using System.Threading.Tasks;
using InteractiveGameClientWPF.Feature.EventSender.Data;

namespace InteractiveGameClientWPF.Feature
{

    public class VersionedWebSocketSender : IEventSender, ISenderStarter
    {
        /// <summary>
        /// Every message this sender builds carries this API version. The version on an incoming
        /// request only selects which stored data to return.
        /// </summary>
        public const int TYPE_APP_API_VERSION = 1;

        /// <summary>
        /// When we want to send event to the mod
        /// </summary>
        public const string TYPE_SEND_EVENT = "event";
        /// <summary>
        /// Message type for pushing config to games whose model does not support modes.
        /// </summary>
        public const string TYPE_SEND_CONFIG = "mod_parameters";
        /// <summary>
        /// When we want to know the events
        /// </summary>
        public const string TYPE_EVENTS_REQUEST = "request_event_list";
        public const string TYPE_CONFIG_REQUEST = "request_mod_parameters";
        public const string TYPE_TRANSLATION_REQUEST = "request_trans_list";
        public const string TYPE_EVENT_TEXTS_REQUEST = "request_event_texts";

        public const string TYPE_SEND_CONSTRUCT_EVENT = "construct_direct_event";

        public const string TYPE_MODE_START = "mode_start";
        public const string TYPE_MODE_STOP = "mode_stop";
        public const string TYPE_MODE_UPDATE_CONFIG = "mode_update_config";

        public const string TYPE_RECEIVE_MODES_INFO = "modes_info";

        protected readonly GameNames gameName;

        protected readonly ModDataFileStorage modDataStorage;


        public WebSocketManager WebSocketManager { get; protected set; }

        /// <summary>
        /// Version taken from the most recent incoming message. It stays 0 until the first message
        /// arrives and is reused by ForceSendEventsAndTransData.
        /// </summary>
        private int testLastUsedVersion = 0;

        public VersionedWebSocketSender(ModDataFileStorage modDataStorage, GameNames gameName, int port, string room) {

            Trace.Assert(modDataStorage != null, string.Format("VersionedWebSocketSender null storage for {0}", gameName));

            this.gameName = gameName;
            this.modDataStorage = modDataStorage;
            // The factory gives each handler the server creates this instance's
            // OnTextMessageReceived, so every client message is answered here.
            this.WebSocketManager = new WebSocketManager(() =>
            {
                return new WebSocketServerHandler()
                {
                    OnTextMessageReceived = OnTextMessageReceived
                };
            }, port, room: room);
        }

        /// <summary>
        /// Input that is null, has no data, or fails to parse is logged and dropped. Otherwise any
        /// non-null answer is queued for sending.
        /// </summary>
        public virtual void OnTextMessageReceived(MessageEventArgs messageData) {

            if (messageData?.Data == null) {
                HelperLog.LogWithConsole("VersionedWebSocketSender->OnTextMessageReceived warning: invalid message data");
                return;
            }

            var message = VersionedMessage.FromJson(messageData.Data);
            if (message == null) {
                HelperLog.LogWithConsole("VersionedWebSocketSender->OnTextMessageReceived warning: invalid parsed message");
                return;
            }


            // Null means no reply is due, as for modes_info and unknown types.
            var answerData = GetAnswerOrNull(message);
            if (answerData != null) {
                WebSocketManager.SendMessage(answerData.ToString());
            }
        }

        /// <summary>
        /// Pushes events, translations and event texts without waiting for a request, using the
        /// last seen version (0 if none). The three messages are queued in this order.
        /// </summary>
        public void ForceSendEventsAndTransData() {
            WebSocketManager.SendMessage(GetEventsRequestAnswer(testLastUsedVersion).ToString());
            WebSocketManager.SendMessage(GetTransRequestAnswer(testLastUsedVersion).ToString());
            WebSocketManager.SendMessage(GetEventTextsRequestAnswer(testLastUsedVersion).ToString());
        }

        protected virtual VersionedMessage GetAnswerOrNull(VersionedMessage message) {
            // The version is stored before the switch, so even unknown or informational types
            // update it.
            testLastUsedVersion = message.version;
            switch (message.type) {
                case TYPE_CONFIG_REQUEST:
                    return GetConfigRequestAnswer();
                case TYPE_EVENTS_REQUEST:
                    return GetEventsRequestAnswer(message.version);
                case TYPE_TRANSLATION_REQUEST:
                    return GetTransRequestAnswer(message.version);
                case TYPE_EVENT_TEXTS_REQUEST:
                    return GetEventTextsRequestAnswer(message.version);
                // Mode information is only logged and gets no reply.
                case TYPE_RECEIVE_MODES_INFO:
                    HelperLog.LogWithConsole($"got available modes: {message.data} from {message.targetMode} {message.version}");
                    break;
                default:
                    HelperLog.LogWithConsole("VersionedWebSocketSender->GetAnswer warning: unknown message type " + message.type);
                    break;
            }
            return null;
        }

        protected virtual VersionedMessage GetConfigRequestAnswer() {
            // Replies use an empty target mode. The data is the current game parameters JSON.
            return new VersionedMessage(TYPE_APP_API_VERSION, TYPE_CONFIG_REQUEST, GameInfoProvider.GetInstance().GetGameParametersJSON(gameName), "");
        }
        protected virtual VersionedMessage GetEventsRequestAnswer(int apiVersion) {
            // Stored events are looked up by game, selected mod version and the client's API
            // version. For example, a request carrying version 2 receives the events stored for
            // apiVersion 2.
            return new VersionedMessage(TYPE_APP_API_VERSION, TYPE_EVENTS_REQUEST, modDataStorage.GetEventsOrNull(gameName, GetModVersion(), apiVersion), "");
        }

        protected virtual VersionedMessage GetTransRequestAnswer(int apiVersion) {
            return new VersionedMessage(TYPE_APP_API_VERSION, TYPE_TRANSLATION_REQUEST, modDataStorage.GetTransOrNull(gameName, GetModVersion(), apiVersion), "");
        }
        protected virtual VersionedMessage GetEventTextsRequestAnswer(int apiVersion) {

            // Event texts come from the language tables, so the requested API version plays no
            // part in this answer.
            return new VersionedMessage(TYPE_APP_API_VERSION, TYPE_EVENT_TEXTS_REQUEST, GetEventTextsJSON(), "");

        }
        /// <summary>
        /// If serialising throws, the error is logged and an empty string is returned, so a reply
        /// with empty data is still sent.
        /// </summary>
        private string GetEventTextsJSON() {
            try {
                return Newtonsoft.Json.JsonConvert.SerializeObject(HelperUI.Lang.Instance.GetGameEventNames(gameName.ToString()));
            } catch (Exception exc) {
                HelperLog.LogWithConsole($"VersionedWebSocketSender->getEventTextsJSON game {gameName} error: {exc}");
            }
            return "";
        }
        /// <summary>
        /// Read on every call, so a change of the selected mod version affects the next request.
        /// </summary>
        private string GetModVersion() {
            return GameInfoProvider.GetInstance()
                    .GetGameInfo(gameName).GetCommonGameSettings().SelectedModVersion;
        }

        /// <summary>
        /// Models that use construct events go straight to SendConstructEvent. Otherwise the id
        /// command_update_parameters sends the current config, and any other id sends the encoded
        /// event payload.
        /// </summary>
        public virtual void SendEvent(RawEventData eventData, string encodedEventData, IGameInfo model) {
            if (model.UseConstructEvents()) {
                // mode for direct sending game events to the game
                SendConstructEvent(eventData, model);
                return;
            }
            var message = eventData.eventId == "command_update_parameters" ? GetSendConfigMessage(model) : GetSendEventMessage(encodedEventData, model);
            WebSocketManager.SendMessage(message.ToString());
        }
        protected virtual VersionedMessage GetSendEventMessage(string eventData, IGameInfo model) {
            return new VersionedMessage(TYPE_APP_API_VERSION, TYPE_SEND_EVENT, eventData, "");
        }
        /// <summary>
        /// Games that support modes get mode_update_config aimed at the selected mode. Other games
        /// get mod_parameters.
        /// </summary>
        protected virtual VersionedMessage GetSendConfigMessage(IGameInfo model) {
            return new VersionedMessage(TYPE_APP_API_VERSION,
                                        model.SupportsModes() ? TYPE_MODE_UPDATE_CONFIG : TYPE_SEND_CONFIG,
                                        GameInfoProvider.GetInstance().GetGameParametersJSON(gameName),
                                        model.GetSelectedModeId());
        }

        /// <summary>
        /// Sends event directly to the event queue of the game
        /// </summary>
        /// <param name="eventData"></param>
        /// <param name="model"></param>
        public virtual void SendConstructEvent(RawEventData eventData, IGameInfo model) {
            VersionedMessage packetData;
            // The same id check as in SendEvent, so config updates bypass the construct-event
            // packet here too.
            if (eventData.eventId == "command_update_parameters") {
                packetData = GetSendConfigMessage(model);
            } else {
                // The payload is a ConstructEventData serialised by its ToString. It holds the
                // model's commands and notify text for the event id, plus the event's cost and
                // username.
                packetData = new VersionedMessage(
                //apiVersion
                VersionedWebSocketSender.TYPE_APP_API_VERSION,
                //type
                VersionedWebSocketSender.TYPE_SEND_CONSTRUCT_EVENT, new ConstructEventData() {
                    commands = model.GetEventCommands(eventData.eventId),
                    cost = eventData.cost,
                    eventId = eventData.eventId,
                    notifyText = model.GetEventNotifyText(eventData.eventId),
                    username = eventData.username
                }.ToString(),
                //targetMode
                model.GetSelectedModeId());
            }

            WebSocketManager.SendMessage(packetData.ToString());
        }

        /// <summary>
        /// The start packet wraps the current game parameters JSON in ModeMessage_StartData and
        /// targets the selected mode.
        /// </summary>
        public virtual void Mode_SendStart(IGameInfo model) {
            var packet = new VersionedMessage(
                VersionedWebSocketSender.TYPE_APP_API_VERSION,
                VersionedWebSocketSender.TYPE_MODE_START, new ModeMessage_StartData() {
                    modeConfig = GameInfoProvider.GetInstance().GetGameParametersJSON(gameName)
                }.ToString(),
                model.GetSelectedModeId());
            WebSocketManager.SendMessage(packet.ToString());
        }
        public virtual void Mode_SendStop(IGameInfo model) {
            // A stop packet carries empty data, only the target mode id.
            var packet = new VersionedMessage(
                VersionedWebSocketSender.TYPE_APP_API_VERSION,
                VersionedWebSocketSender.TYPE_MODE_STOP,
                "",
                model.GetSelectedModeId());
            WebSocketManager.SendMessage(packet.ToString());
        }

        /// <summary>
        /// Reports whether the server thread and server are running, which is not the same as
        /// having a client attached.
        /// </summary>
        public virtual Task<bool> IsConnected() {
            var server = WebSocketManager;
            return Task.FromResult(server != null && server.IsStarted());
        }

        public virtual bool IsConnected_Sync() {
            var server = WebSocketManager;
            return server != null && server.IsStarted();
        }

        /// <summary>
        /// With forceRestart false, a server that is already running is left alone.
        /// </summary>
        public void StartSender(bool forceRestart) {
            WebSocketManager.StartServer(forceRestart);
        }

        public void StopSender() {
            WebSocketManager.StopServer();
        }

        protected bool isDisposed = false;

        /// <summary>
        /// The isDisposed flag makes repeat calls do nothing. The finalizer passes false, so the
        /// managed WebSocketManager is only disposed on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            HelperLog.LogConsole($"{nameof(VersionedWebSocketSender)} try to Dispose {disposing}");
            if (!isDisposed) {
                isDisposed = true;
                if (disposing) {
                    WebSocketManager.Dispose();
                }
            }
            HelperLog.LogConsole($"{nameof(VersionedWebSocketSender)} Dispose end");
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~VersionedWebSocketSender() {
            Dispose(false);
        }
    }
}
