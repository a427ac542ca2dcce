/*
 * Runs a local WebSocket server through which external programs exchange JSON event messages with
 * this client. The server's handler parses incoming text messages and queues them.
 * ProcessReceivedMessages then drains the queue on the caller's side and awaits the handler
 * subscribed for each message type. Outgoing events are serialized and sent through the same
 * WebSocketManager. When the service is constructed as disabled, which is the constructor default,
 * no manager or collections are created and the public operations return at once.
 * ExternalEventsUtil turns special game IDs into real game names.
 */
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace InteractiveGameClientWPF.Service
{
    public static class ExternalEventsUtil
    {
        /// <summary>
        /// Null or empty becomes the is_empty game name, and "latest" or "last_session" becomes the
        /// latest session's game; any other ID is returned as given.
        /// </summary>
        public static string GetValidGameId(string gameId)
        {
            if (string.IsNullOrEmpty(gameId))
            {
                return GameNames.is_empty.ToString();
            }
            if (gameId == "latest" || gameId == "last_session")
            {
                return ServiceProvider.GetInstance().GetGameSessionService().LatestSessionGame.ToString();
            }
            return gameId;
        }
    }


    public class ExternalEventsService : IExternalEventsService, IDisposable
    {
        private bool isDisposed;
        private readonly bool isServiceDisabled;
        protected ChaosWebSocketServer server;
        protected CancellationTokenSource cancelTokenSource;
        protected int port;
        protected string ip;
        protected string room;
        protected ConcurrentQueue<ExternalWebSocketMessage> receiveCollection;
        protected ConcurrentDictionary<string, Func<string, Task>> subTriggerCollection;
        protected Action onConnected;

        public WebSocketManager WebSocketManager { get; protected set; }

        /// <summary>
        /// By default it listens on port 13716 on the loopback address at the /chaostricks/api
        /// path; port, ip and room are stored only when the service is enabled.
        /// </summary>
        public ExternalEventsService(string ip = "127.0.0.1", int port = 13716, 
            string room = "/chaostricks/api", bool isDisabled = true)
        {
            isServiceDisabled = isDisabled;
            if (isServiceDisabled)
            {
                return;
            }
            this.port = port;
            this.room = room;
            this.ip = ip;

            InitCollections();
            // The factory reads onConnected each time it creates a handler, so a callback set
            // through RegisterOnConnectedAction reaches only handlers created after that call.
            WebSocketManager = new WebSocketManager(() =>
            {
                return new WebSocketServerHandler()
                {
                    OnTextMessageReceived = OnTextMessageReceived,
                    OnConnected = onConnected
                };
            }, port, room, ip);
        }

        public void RegisterOnConnectedAction(Action onConnected)
        {
            this.onConnected = onConnected;
        }

        protected void InitCollections()
        {
            receiveCollection = new ConcurrentQueue<ExternalWebSocketMessage>();
            subTriggerCollection = new ConcurrentDictionary<string, Func<string, Task>>();
        }

        public void StartServer()
        {
            if (isServiceDisabled)
            {
                return;
            }
            HelperLog.LogWithConsole($"ExternalEventsService->StartServer for {ip}, {port}, {room}");
            WebSocketManager.StartServer(true);
        }

        public void StopServer()
        {
            if (isServiceDisabled)
            {
                return;
            }
            // Recreating the collections drops queued messages and every subscription, so handlers
            // must subscribe again after the server is restarted.
            InitCollections();
            WebSocketManager.StopServer();
        }

        /// <summary>
        /// Called from the socket handler. It only parses and queues, and needs no disabled check
        /// because a disabled service never creates a handler.
        /// </summary>
        public virtual void OnTextMessageReceived(MessageEventArgs messageData)
        {
            receiveCollection.Enqueue(ExternalWebSocketMessage.FromJson(messageData.Data));
        }

        public void SubscribeOnExternalEvent(string eventID, Func<string, Task> onTrigger)
        {
            if (isServiceDisabled)
            {
                return;
            }
            if (string.IsNullOrEmpty(eventID))
            {
                HelperLog.LogWithConsole($"ExternalEventsService->SubscribeOnExternalEvent warning: invalid eventID");
                return;
            }
            if (onTrigger == null)
            {
                HelperLog.LogWithConsole($"ExternalEventsService->SubscribeOnExternalEvent warning: invalid trigger");
                return;
            }
            // A second subscription for the same ID logs a warning and replaces the first.
            if (subTriggerCollection.ContainsKey(eventID))
            {
                HelperLog.LogWithConsole($"ExternalEventsService->SubscribeOnExternalEvent warning: {eventID} duplicate");
            }
            subTriggerCollection[eventID] = onTrigger;
        }

        public void SendExternalEvent(string eventID, IExternalEventDataToSend eventObj)
        {
            if (isServiceDisabled)
            {
                return;
            }
            try
            {
                string data = new ExternalWebSocketMessage(eventID, eventObj.ToJSON()).ToString();
                // Only these two event types are logged, cut to the first 120 characters plus an
                // ellipsis when longer.
                if ((eventID == "change_integration_status") || (eventID == "tiktok_overlay_triggers"))
                {
                    string data2 = ((data.Length < 120) ? data : (data.Substring(0, 120) + "..."));
                    HelperLog.LogWithConsole("ExternalEventsService->SendExternalEvent: " + data2);
                }
                WebSocketManager.SendMessage(data);
            }
            catch (Exception e)
            {
                // Serialization and send errors are logged and swallowed, so the caller gets no
                // signal that the message was not sent.
                HelperLog.LogWithConsole($"ExternalEventsService->SendExternalEvent error: {e}");
            }
        }

        public async Task ProcessReceivedMessages()
        {
            if (isServiceDisabled)
            {
                return;
            }
            try
            {
                ExternalWebSocketMessage res;
                // Drains until the queue is empty, including messages queued while earlier
                // triggers are awaited; each trigger finishes before the next message is handled.
                while (receiveCollection.TryDequeue(out res))
                {
                    var id = res.type;
                    var data = res.data;

                    // Messages whose type has no subscriber are dequeued and dropped.
                    if (subTriggerCollection.TryGetValue(id, out var func))
                    {
                        try
                        {
                            await func(data);
                        }
                        catch (Exception e)
                        {
                            // A failing trigger is logged, and processing continues with the next
                            // message.
                            HelperLog.LogWithConsole($"ExternalEventsService->ProcessReceivedMessages trigger {id}, error: {e} for data {data}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ExternalEventsService->ProcessReceivedMessages error: {e}");
            }
        }

        /// <summary>
        /// The server is stopped only on an explicit Dispose, and there is no finalizer. isDisposed
        /// makes later calls do nothing beyond the log line.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            HelperLog.LogWithConsole($"ExternalEventsService->Dispose test todo remove, {disposing}");
            if (!isDisposed)
            {
                isDisposed = true;
                if (disposing)
                {
                    StopServer();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
