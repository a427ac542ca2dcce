/*
 * Runs a WebSocket server on its own background thread and delivers outgoing text through a
 * concurrent queue that this thread drains. The queue is drained only while a client is connected;
 * until then, messages wait. The sync lock guards the server, thread and token fields, which both
 * callers and the server thread touch. Each StartServer closes the previous server, cancels its
 * token and starts a new thread with a fresh token. StopServer cancels and closes without starting
 * anything.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace InteractiveGameClientWPF.Feature
{
    public class WebSocketManager : IDisposable
    {
        protected int port;

        protected string ip;

        protected string room;

        protected readonly object sync = new object();

        /// <summary>
        /// SendMessage only enqueues, so callers never wait on the network. Neither StartServer nor
        /// StopServer clears this queue, so pending messages outlive a restart.
        /// </summary>
        protected ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

        protected ChaosWebSocketServer server;

        protected Thread serverThread;

        protected CancellationTokenSource cancelTokenSource;

        protected Func<WebSocketServerHandler> WebSocketHandlerGenerator { get; set; }

        public WebSocketManager(Func<WebSocketServerHandler> webSocketHandlerGenerator, int port, string room = "/chaostricks", string ip = "127.0.0.1") {
            this.port = port;
            this.ip = ip;
            this.room = room;
            WebSocketHandlerGenerator = webSocketHandlerGenerator;
        }
        /// <summary>
        /// Body of the server thread. It creates and starts the server under the lock, then polls
        /// about every millisecond until cancelled.
        /// </summary>
        protected void ThreadStartServer(CancellationToken token) {

            ChaosWebSocketServer ownServer = null;
            try {
                lock (sync) {
                    server = new ChaosWebSocketServer(this.port, ip, room)
                    {
                        WebSocketHandlerGenerator = WebSocketHandlerGenerator
                    };
                    // The thread keeps its own reference so that the finally block closes the
                    // server this thread made, even after a restart has replaced the field.
                    ownServer = server;
                    server.Start(true);
                }

                while (!token.IsCancellationRequested) {
                    // With no client, nothing is dequeued and messages keep waiting.
                    if (server.HasClient()) {
                        while (messages.TryDequeue(out var data)) {
                            try {
                                // A failed send is logged and that message is lost. Draining
                                // continues with the next message.
                                server.SendMessage(data);
                            } catch (Exception exc) {
                                HelperLog.LogWithConsole($"WebSocketServer->ThreadStartServer sending error: {exc}");
                            }

                        }
                    }
                    // Sleeps up to 1 ms but wakes at once on cancellation, so the loop ends soon
                    // after the token is cancelled.
                    token.WaitHandle.WaitOne(1);
                }
            } catch (Exception exc) {
                HelperLog.LogWithConsole($"WebSocketServer->ThreadStartServer unexpected error: {exc}");
            }finally {
                ownServer?.Close();
            }
        }

        public void StartServer(bool isForceRestart = true) {

            HelperLog.LogConsole("Thread WebSocketServer StartServer");

            lock (sync)
            {
                // Without a forced restart, a server that is already running is kept.
                if (!isForceRestart && server != null && server.IsStarted()) {
                    HelperLog.LogConsole("Thread WebSocketServer server doesn't need restarting");
                    return;
                }
                // The old server is closed and the old thread's token cancelled, so its loop exits
                // before a replacement thread starts.
                server?.Close();
                Tools.SafeCancelToken(cancelTokenSource);
                cancelTokenSource = new CancellationTokenSource();
                var token = cancelTokenSource.Token;
                // Each thread captures its own token, so cancelling an old thread does not stop
                // the new one.
                serverThread = new Thread(() => {
                    ThreadStartServer(token);
                })
                {
                    // As a background thread, the server does not keep the process alive on exit.
                    IsBackground = true
                };
                serverThread.Start();
            }
        }

        public void StopServer() {
            HelperLog.LogConsole("Thread WebSocketServer StopServer");
            lock (sync) {
                // Already stopped, or never started.
                if (server == null && serverThread == null && cancelTokenSource == null) {
                    return;
                }
                Tools.SafeCancelToken(cancelTokenSource);
                serverThread = null;
                cancelTokenSource = null;
                server?.Close();
                server = null;
            }
        }

        public bool IsStarted() {
            lock (sync) {
                // True only when a thread exists and its server reports itself started.
                return serverThread != null && server != null && server.IsStarted();
            }
        }

        public void SendMessage(string data) {
            messages.Enqueue(data);
        }

        protected bool isDisposed = false;
        /// <summary>
        /// Only an explicit Dispose stops the server. The finalizer path skips StopServer.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            HelperLog.LogConsole(nameof(WebSocketManager) + $" try to Dispose {disposing}");
            if (!isDisposed) {
                isDisposed = true;
                if (disposing) {
                    StopServer();
                }
            }
            HelperLog.LogConsole(nameof(WebSocketManager) + " Dispose end");
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~WebSocketManager() {
            Dispose(false);
        }
    }
}
