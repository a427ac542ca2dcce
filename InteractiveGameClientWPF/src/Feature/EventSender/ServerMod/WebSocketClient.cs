/*
 * Maintains one WebSocket connection for a game on a background thread and sends queued strings
 * through it from that thread. StartWS cancels any previous worker and starts a new one. The
 * worker builds the socket from the DedicatedModsManager URL and session credentials, wires its
 * events to a handler from the generator and connects. It then polls ReadyState: it waits while
 * connecting or closing, drains the queue while open, and reconnects when closed. After three
 * failed reconnect attempts it stops the client and shows an error; StopWS and Dispose cancel the
 * worker and dispose the socket.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Authentication;
using System.Threading;
using HelperIO;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.DedicatedMods;
using WebSocketSharp;

namespace InteractiveGameClientWPF.Feature.EventSender.ServerMod
{
    public class WebSocketClient : IDisposable
    {
        protected WebSocket socket;
        protected Thread wsThread;
        /// <summary>
        /// Outgoing messages; ResetFields replaces this with a fresh queue on every StartWS and
        /// StopWS, so anything queued before those calls is discarded.
        /// </summary>
        protected ConcurrentQueue<string> messages;
        protected CancellationTokenSource cancelTokenSource;
        protected string gameId;
        /// <summary>
        /// Guards socket, wsThread and cancelTokenSource between callers and the worker thread.
        /// </summary>
        protected readonly object sync = new object();
        protected Func<WebSocketHandler> webSocketHandlerGenerator;
        protected int reconnectAttempts = 0;
        /// <summary>
        /// Set by the socket's OnOpen handler; TryReconnect waits on it to learn that a reconnect
        /// succeeded.
        /// </summary>
        protected AutoResetEvent reconnectEvent;

        protected bool isDisposed = false;

        public WebSocketClient(GameNames gameId, Func<WebSocketHandler> webSocketHandlerGenerator)
        {
            this.gameId = gameId.ToString();
            this.webSocketHandlerGenerator = webSocketHandlerGenerator;
            ResetFields();
            reconnectEvent = new AutoResetEvent(false);
        }

        public void StartWS(bool isForceRestart = true)
        {
            HelperLog.LogWithConsole("ServerMod WebSocketClient->StartWS " + gameId);
            lock (sync)
            {
                // With isForceRestart false, an existing socket means the running connection is
                // kept as it is.
                if (!isForceRestart && socket != null)
                {
                    HelperLog.LogConsole("ServerMod WebSocketClient->StartWS doesn't need restarting");
                    return;
                }
                ResetFields();
                TryCloseWebSocket();
                // Cancelling the previous token makes the old worker loop exit; the old socket has
                // just been disposed.
                HelperUI.Tools.SafeCancelToken(cancelTokenSource);
                
                cancelTokenSource = new CancellationTokenSource();
                CancellationToken token = cancelTokenSource.Token;
                
                // The worker receives the token by value, so a later StartWS that replaces
                // cancelTokenSource does not change which token this thread watches.
                wsThread = new Thread(() => ThreadStartTask(token))
                {
                    IsBackground = true
                };
                wsThread.Start();
            }
        }

        protected void ThreadStartTask(CancellationToken token)
        {
            try
            {
                WebSocketHandler handler;
                WebSocket ws;
                lock (sync)
                {
                    DedicatedModsManager dedicatedModsService = ServiceProvider.GetInstance().GetDedicatedModsService();
                    ws = new WebSocket(dedicatedModsService.GetWebSocketUrl(gameId));
                    ws.SetCredentials(dedicatedModsService.GetSessionId(), dedicatedModsService.GetSessionWriteToken(gameId), true);
                    socket = ws;

                    // A new handler is created for each socket, so handler state does not carry
                    // over between restarts.
                    handler = webSocketHandlerGenerator.Invoke();

                    socket.OnOpen += (sender, e) =>
                    {
                        handler.OnOpen();
                        reconnectEvent.Set();
                    };
                    socket.OnMessage += (sender, e) => { handler.OnMessage(e); };
                    socket.OnError += (sender, e) => { handler.OnError(e); };
                    socket.OnClose += (sender, e) => { handler.OnClose(e); };

                    ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls;
                    socket.Log.Level = (LogLevel)10;
                }
                // Connecting is not awaited; the loop below polls ReadyState instead.
                ws.ConnectAsync();

                while (!token.IsCancellationRequested)
                {
                    WebSocketState socketState = ws.ReadyState;
                    if (socketState == WebSocketState.Connecting || socketState == WebSocketState.Closing)
                    {
                        // Waiting on the token's handle returns early on cancellation, so StopWS
                        // ends the loop without waiting out the full 200 ms.
                        token.WaitHandle.WaitOne(200);
                        continue;
                    }
                    if (socketState == WebSocketState.Closed)
                    {
                        if (TryReconnect(ws, token))
                        {
                            HelperLog.LogWithConsole("ServerMod WebSocketClient is reconnected");
                        }
                        else
                        {
                            HelperLog.LogWithConsole("ServerMod WebSocketClient can't reconnect");
                            lock (sync)
                            {
                                // A cancelled token means StartWS or StopWS has already replaced
                                // or stopped this worker, so calling StopWS here could stop a
                                // connection started after this one.
                                if (token.IsCancellationRequested)
                                {
                                    return;
                                }
                                StopWS();
                            }
                            // Shown outside the lock, after the client has been stopped.
                            ErrorUI(HelperUI.Lang.Instance.DedicatedServerWsError.Trans);
                            return;
                        }
                    }
                    //sending
                    else
                    {
                        ProcessSendingWsMessages(ws);
                    }
                    //waiting 1 ms
                    token.WaitHandle.WaitOne(1);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"ServerMod WebSocketClient->ThreadStartTask unexpected error: {e}");
                StopWS();
            }
        }

        private void ErrorUI(string msg)
        {
            AppSettingsProvider.GetInstance().ComplexVM.ErrorUI(msg);
        }

        protected bool TryReconnect(WebSocket ws, CancellationToken token)
        {
            // Clears any signal left from an earlier open, so only an open during this reconnect
            // counts.
            reconnectEvent.Reset();
            while (CanReconnect() && !token.IsCancellationRequested)
            {
                // A socket that is already connecting or open is treated as reconnected, and the
                // attempt count is reset.
                if (ws.ReadyState == WebSocketState.Connecting || ws.ReadyState == WebSocketState.Open)
                {
                    HelperLog.LogWithConsole("ServerMod WebSocketClient is already connecting or connected. Wrong attempt to reconnect");
                    reconnectAttempts = 0;
                    reconnectEvent.Reset();
                    return true;
                }

                reconnectAttempts++;
                HelperLog.LogWithConsole($"ServerMod WebSocketClient reconnect attempt {reconnectAttempts}");
                ws.ConnectAsync();

                int i = 0;
                bool isSuccess = false;
                // Polls in 200 ms steps while i grows 0, 200, ..., 9800: at most 50 waits, about
                // 10 s per attempt, so three failed attempts take roughly 30 s before the client
                // gives up.
                while (!isSuccess && !token.IsCancellationRequested && i < 10_000)
                {
                    isSuccess = reconnectEvent.WaitOne(TimeSpan.FromMilliseconds(200));
                    i += 200;
                }

                if (isSuccess)
                {
                    // Resetting the count on success gives each later drop three fresh attempts.
                    reconnectAttempts = 0;
                    return true;
                }
            }
            return false;
        }

        protected bool CanReconnect()
        {
            return reconnectAttempts < 3;
        }

        protected void ProcessSendingWsMessages(WebSocket ws)
        {
            // Drains everything queued since the last pass; a message whose send throws is logged
            // and not requeued.
            while (messages.TryDequeue(out string message))
            {
                try
                {
                    ws.Send(message);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"ServerMod WebSocketClient->ProcessSendingWsMessages sending error: {e}");
                }
            }
        }
        
        protected void TryCloseWebSocket()
        {
            // Does nothing when socket is already null.
            if (socket is IDisposable disposableSocket)
            {
                try
                {
                    disposableSocket.Dispose();
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"ServerMod WebSocketClient close ws error: {e}");
                }
                socket = null;
            }
        }
        
        public void StopWS()
        {
            HelperLog.LogWithConsole("ServerMod WebSocketClient->StopWS " + gameId);
            lock (sync)
            {
                ResetFields();
                // The queue has already been replaced above, even when the client turns out to be
                // stopped already.
                if (socket == null && wsThread == null && cancelTokenSource == null)
                {
                    //already stopped
                    return;
                }
                
                HelperUI.Tools.SafeCancelToken(cancelTokenSource);
                wsThread = null;
                cancelTokenSource = null;
                TryCloseWebSocket();
            }
        }

        private void ResetFields()
        {
            messages = new ConcurrentQueue<string>();
        }

        public bool IsStarted()
        {
            lock (sync)
            {
                // True only once the worker has created its socket, not merely after StartWS
                // returns.
                return wsThread != null && socket != null;
            }
        }

        public void SendMessage(string data)
        {
            // Not locked; the concurrent queue allows enqueuing from any thread, and messages
            // queued while the socket is closed wait for a reconnect.
            messages.Enqueue(data);
        }

        protected virtual void Dispose(bool disposing)
        {
            HelperLog.LogConsole($"ServerMod WebSocketClient try to Dispose state {disposing}, id {gameId}");
            // Calls after the first do nothing; the finalizer passes false and so skips StopWS and
            // the release of reconnectEvent.
            if (!isDisposed)
            {
                isDisposed = true;
                if (disposing)
                {
                    StopWS();
                    
                    if (reconnectEvent != null)
                    {
                        reconnectEvent.Dispose();
                        reconnectEvent = null;
                    }
                }
            }
            HelperLog.LogConsole("ServerMod WebSocketClient Dispose end");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~WebSocketClient()
        {
            Dispose(false);
        }
    }
}
