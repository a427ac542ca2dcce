/*
 * Drives WebSocketEventsReader against a local websocket-sharp server and checks the config, event
 * parsing, custom messages, the pacing of events and reconnecting. The Room behavior records every
 * message it receives. When a message contains "config", Room replies with settings, two events
 * and a notify message. The test picks a free port, starts the server and opens the reader, then
 * ticks the reader by hand so it hands on the queued events. Finally it stops and restarts the
 * server and ticks until the reader has connected again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EventsIO;
using WebSocketIO;
using WebSocketIO.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace ModHelper.Tests
{
    public class WebSocketIOTests
    {
        /// <summary>
        /// The reader parses the config reply into this type; its field names match the keys in
        /// Room's JSON.
        /// </summary>
        public class RoomSettings
        {
            public string room;
            public float delay;
        }

        /// <summary>
        /// The client's part: answers a config request with the settings, then sends two event
        /// lines and one message of another type.
        /// </summary>
        class Room : WebSocketBehavior
        {
            /// <summary>
            /// This list is static because websocket-sharp creates one Room per session, so it
            /// collects messages across both connections. The lock is needed because messages
            /// arrive on the server's threads.
            /// </summary>
            public static readonly List<string> received = new List<string>();

            protected override void OnMessage(MessageEventArgs e)
            {
                lock (received)
                    received.Add(e.Data);
                // Other messages are only recorded; only a config request gets replies.
                if (!e.Data.Contains("\"config\""))
                    return;
                Send(new WebSocketMessage("config", "{\"room\": \"garvivik_test\", \"delay\": 1.5}").ToString());
                Send(new WebSocketMessage("event", "UserName=first&Cost=10&EventID=gift&Lang=ru&ExtraInfo=").ToString());
                Send(new WebSocketMessage("event", "UserName=second&Cost=20&EventID=gift&Lang=en&ExtraInfo=").ToString());
                Send(new WebSocketMessage("notify", "hello").ToString());
            }
        }

        static WebSocketServer StartServer(int port)
        {
            // ReuseAddress lets the restarted server bind the same port right after the first one
            // stops.
            var server = new WebSocketServer($"ws://127.0.0.1:{port}") { ReuseAddress = true };
            server.AddWebSocketService<Room>("/garvivik_test");
            server.Start();
            return server;
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s, then asserts once more so that a timeout fails the
        /// test.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(20);
            Assert.True(condition());
        }

        [Fact]
        public void ReaderTakesConfigAndEventsAndReconnects()
        {
            // Port 0 makes the operating system choose a free port. The listener is stopped so
            // that the server can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var server = StartServer(port);
            var users = new List<string>();
            string custom = null;
            int opened = 0, closed = 0;
            var errors = new List<string>();
            // The reader waits 1 s between events. Errors are collected and must stay empty.
            using (var reader = new WebSocketEventsReader<RoomSettings>(e => users.Add(e.Username), new EventsDataParser(),
                null, errors.Add, checkPeriod: 0.5f, delay: 1f, initDelay: 0.5f))
            {
                reader.InitDefaultSocket(ModHelperTests.TempDir(), "garvivik_test", port);
                reader.SocketHandler.OnCustomMessage = (type, data) => custom = $"{type}:{data}";
                reader.OnOpen = () => Interlocked.Increment(ref opened);
                // Counts only closes that follow a successful connection.
                reader.OnCloseOnlyAfterConnect = e => Interlocked.Increment(ref closed);
                reader.OpenSocket();

                // notify is sent last, so once it has arrived, the config and both events were
                // sent before it.
                WaitFor(() => custom != null);
                Assert.Equal("notify:hello", custom);
                Assert.Equal("garvivik_test", reader.Settings.room);
                Assert.Equal(1.5f, reader.Settings.delay);

                // The events are handed on one by one as frames tick.
                reader.ReadAndProcessAllWithDelayOnFrame(0.5f);
                Assert.Equal(new[] { "first" }, users);
                reader.ReadAndProcessAllWithDelayOnFrame(0.5f);
                Assert.Equal(new[] { "first" }, users);
                reader.ReadAndProcessAllWithDelayOnFrame(0.5f);
                Assert.Equal(new[] { "first", "second" }, users);

                // A dropped server closes the socket; the frame ticks connect again once it is back.
                server.Stop();
                WaitFor(() => closed == 1);
                server = StartServer(port);
                // A shorter reconnect period makes the ticks try to connect again sooner.
                reader.autoConnectOnReadPeriod = 0.1f;
                WaitFor(() =>
                {
                    reader.ReadAndProcessAllWithDelayOnFrame(0.2f);
                    return opened == 2;
                });
                // Two messages have been received in total across the first connection and the
                // second.
                WaitFor(() => { lock (Room.received) return Room.received.Count == 2; });
                Assert.Empty(errors);
            }
            // The restarted server is stopped after the reader has been disposed.
            server.Stop();
        }
    }
}
