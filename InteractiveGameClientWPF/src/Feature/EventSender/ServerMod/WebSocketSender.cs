/*
 * Sends game events to the server over a WebSocket and resends them until the server confirms
 * them. SendEvent wraps each encoded event in a ServerModMessage with a fresh id, records it in
 * messagesToCheck and sends it. A loop started by OnConnected scans that table about once a
 * second: it resends entries last sent over ten seconds ago and drops entries created over two
 * minutes ago. A processed_message reply whose data equals an id removes that entry, and OnClosed
 * cancels the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using WebSocketSharp;
using CloseEventArgs = WebSocketSharp.CloseEventArgs;

namespace InteractiveGameClientWPF.Feature.EventSender.ServerMod
{
    public class WebSocketSender : IEventSender, ISenderStarter, IDisposable
    {
        public const int TYPE_APP_API_VERSION = 1;
        public const string TYPE_SEND_EVENT = "event";
        public const string TYPE_PROCESSED_MESSAGE = "processed_message";

        public WebSocketClient WebSocketManager { get; protected set; }
        protected readonly GameNames gameName;

        /// <summary>
        /// Holds pending messages keyed by message id. SendEvent adds to it, while acknowledgements
        /// on the socket side and the timeout scan on the loop's thread remove from it.
        /// </summary>
        protected readonly ConcurrentDictionary<string, CheckMessage> messagesToCheck;
        /// <summary>
        /// Guards resendMessagesTask and its token source, so OnConnected and OnClosed never change
        /// them at the same time.
        /// </summary>
        protected object resendMessagesTaskLocker = new object();
        protected Task resendMessagesTask;
        protected CancellationTokenSource resendMessagesTaskTokenSource;

        public WebSocketSender(GameNames gameName)
        {
            this.gameName = gameName;
            this.messagesToCheck = new ConcurrentDictionary<string, CheckMessage>();

            // Each handler the factory builds routes open, close and text events back to this
            // sender; onErrorHappened is left unset.
            WebSocketManager = new WebSocketClient(gameName, () =>
            {
                return new WebSocketHandler()
                {
                    onConnected = OnConnected,
                    onClosed = OnClosed,
                    onTextMessageReceived = OnTextMessageReceived,
                };
            });
        }

        public void OnConnected()
        {
            lock (this.resendMessagesTaskLocker)
            {
                // While a loop is running, a repeated connect event does not start a second one.
                // OnClosed clears this field, so the next connect starts a fresh loop.
                if (this.resendMessagesTask != null)
                    return;
                this.resendMessagesTaskTokenSource.SafeCancelToken();
                this.resendMessagesTaskTokenSource = new CancellationTokenSource();
                var token = this.resendMessagesTaskTokenSource.Token;

                this.resendMessagesTask = Task.Run(async () =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        // If the token is cancelled during the delay, Task.Delay throws and the
                        // task ends. The loop condition covers cancellation between ticks.
                        await Task.Delay(1000, token);
                        ProcessCheckMessages(token);
                    }
                }, token);
            }
        }

        private void ProcessCheckMessages(CancellationToken token)
        {
            // Enumerating a ConcurrentDictionary does not throw when entries are added or removed
            // meanwhile, so acknowledgements can arrive mid-scan.
            foreach (var kvp in this.messagesToCheck)
            {
                if (token.IsCancellationRequested)
                    break;

                var id = kvp.Key;
                var message = kvp.Value;
                // The age check runs before the resend check, so a message older than 120 seconds
                // is dropped rather than sent again.
                if (message.NeedDelete())
                {
                    // TryRemove returns false if an acknowledgement removed the entry first, and
                    // then nothing is logged.
                    if (this.messagesToCheck.TryRemove(id, out _))
                        HelperLog.LogWithConsole("ServerMod WebSocketSender event " + id +
                                                 " was deleted by timeout");
                    continue;
                }

                // Example: a message sent at t=0 with no reply passes NeedResend only after more
                // than 10 seconds, so with one-second ticks it is resent around t=11.
                // UpdateSendTime then restarts the 10-second wait, while createdAt stays fixed.
                if (message.NeedResend())
                {
                    HelperLog.LogWithConsole("ServerMod WebSocketSender resending event " + id);
                    message.UpdateSendTime();
                    this.WebSocketManager.SendMessage(message.wsMessage);
                }
            }
        }

        public void OnClosed(CloseEventArgs args)
        {
            lock (this.resendMessagesTaskLocker)
            {
                this.resendMessagesTaskTokenSource.SafeCancelToken();
                this.resendMessagesTask = null;
            }
        }

        public void OnTextMessageReceived(WebSocketSharp.MessageEventArgs messageData)
        {
            var data = messageData?.Data;
            if (data == null)
            {
                HelperLog.LogWithConsole("ServerMod WebSocketSender->OnTextMessageReceived warning: invalid message data");
                return;
            }

            var eventDataJson = ServerModMessage.FromJson(data);
            if (eventDataJson == null) 
            {
                HelperLog.LogWithConsole("ServerMod WebSocketSender->OnTextMessageReceived warning: invalid parsed message");
                return;
            }

            // Only a processed_message reply clears a pending entry, and its data carries the id
            // of the sent message. Other message types are ignored.
            if (eventDataJson.type == TYPE_PROCESSED_MESSAGE && 
                eventDataJson.data != null && 
                this.messagesToCheck.TryRemove(eventDataJson.data, out _)) 
            {
                HelperLog.LogWithConsole("ServerMod WebSocketSender event " + eventDataJson.data +
                                         " was successfully processed");
            }
        }

        public void SendEvent(RawEventData rawData, string encodedEventData, IGameInfo model)
        {
            // Events with this id are neither recorded nor sent.
            if (rawData.eventId == "command_update_parameters")
                return;

            var message = GetSendEventMessage(encodedEventData, model);
            var wsMessage = message.ToString();
            // The entry is registered before sending, so a fast acknowledgement finds it to
            // remove.
            this.messagesToCheck.TryAdd(message.id, new CheckMessage(wsMessage));
            HelperLog.LogWithConsole("ServerMod WebSocketSender sending event " + message.id);
            this.WebSocketManager.SendMessage(wsMessage);
        }

        protected ServerModMessage GetSendEventMessage(string eventData, IGameInfo model)
        {
            return new ServerModMessage(TYPE_APP_API_VERSION, TYPE_SEND_EVENT, eventData);
        }

        public Task<bool> IsConnected()
        {
            var client = this.WebSocketManager;
            return Task.FromResult(client != null && client.IsStarted());
        }

        public bool IsConnected_Sync()
        {
            var client = this.WebSocketManager;
            return client != null && client.IsStarted();
        }

        public void StartSender(bool forceRestart)
        {
            this.WebSocketManager.StartWS(forceRestart);
        }

        public void StopSender()
        {
            this.WebSocketManager.StopWS();
        }

        protected bool isDisposed = false;

        protected virtual void Dispose(bool disposing)
        {
            HelperLog.LogConsole($"ServerMod WebSocketSender try to Dispose {disposing}");
            // isDisposed makes repeated calls do nothing. The finalizer path passes false and only
            // logs, leaving the client and token source untouched.
            if (!isDisposed)
            {
                isDisposed = true;
                if (disposing)
                {
                    this.WebSocketManager.Dispose();
                    this.resendMessagesTaskTokenSource.SafeCancelToken();
                }
            }
            HelperLog.LogConsole("ServerMod WebSocketSender Dispose end");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~WebSocketSender()
        {
            Dispose(false);
        }

        /// <summary>
        /// Tracks one pending message's serialized text, its creation time for the 120-second drop
        /// and its last send time for the 10-second resend, all in UTC.
        /// </summary>
        protected class CheckMessage
        {
            public readonly string wsMessage;
            private readonly DateTime createdAt;
            private DateTime sendAt;

            public CheckMessage(string wsMessage)
            {
                this.wsMessage = wsMessage;
                this.createdAt = DateTime.UtcNow;
                this.sendAt = createdAt;
            }

            public void UpdateSendTime()
            {
                this.sendAt = DateTime.UtcNow;
            }

            public bool NeedResend()
            {
                return (DateTime.UtcNow - this.sendAt).TotalSeconds > 10;
            }

            public bool NeedDelete()
            {
                return (DateTime.UtcNow - this.createdAt).TotalSeconds > 120;
            }
        }
    }
}
