using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EventsIO;
using WebSocketIO.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

// The hosts run in real time on a shared machine, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valheim.Tests
{
    /// <summary>A game folder as BepInEx lays it out, with the mod in BepInEx/plugins, run by examples/BepInExHost.</summary>
    internal class Game
    {
        public readonly string Folder;
        public readonly string Plugin;

        public Game(string name, int roomPort)
        {
            // A new GUID folder per game, so a server and a client game in one test, and repeated
            // runs, do not share files.
            Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", name + "_" + Guid.NewGuid().ToString("N"), "game");
            Plugin = Path.Combine(Folder, "BepInEx", "plugins", "valheim_mod");
            Copy(Path.Combine(Folder, "valheim_Data", "Managed"), typeof(UnityEngine.Object), typeof(ZNet));
            Copy(Path.Combine(Folder, "BepInEx", "core"), typeof(BepInEx.BaseUnityPlugin));
            // The mod's folder gets the mod plus every assembly it loads beside it: ModHelper,
            // EventsIO, WebSocketIO, ModHelperUnity, websocket-sharp and Harmony.
            Copy(Plugin, typeof(valheim_mod.InteractiveMod), typeof(ModHelper.UtilityConsole), typeof(EventsData), typeof(WebSocketMessage),
                typeof(ModHelperUnity.MathUtility), typeof(WebSocket), typeof(HarmonyLib.Harmony));
            // Every .data file from the test output directory goes into the plugin folder. A test
            // may then overwrite one, as the commands.data test does.
            foreach (var data in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.data"))
                File.Copy(data, Path.Combine(Plugin, Path.GetFileName(data)));
            // The file holds the room port as plain decimal text, the same port the test's Client
            // listens on.
            File.WriteAllText(Path.Combine(Plugin, "ChaosWebSocketConfig.txt"), roomPort.ToString());
        }

        private static void Copy(string folder, params Type[] types)
        {
            Directory.CreateDirectory(folder);
            foreach (var type in types)
                File.Copy(type.Assembly.Location, Path.Combine(folder, Path.GetFileName(type.Assembly.Location)));
        }

        public string Log => File.ReadAllText(Path.Combine(Plugin, "interactive_mod_log.txt"));

        /// <summary>Starts the host from the game folder: the world scene, run for the given seconds.</summary>
        public Process Start(string player, int seconds, params string[] args)
        {
            var host = Path.Combine(Folder, "..", "BepInExHost.exe");
            File.Copy(typeof(BepInExHost.Program).Assembly.Location, host, true);
            // The run length is given in frames at 60 per second, so 3 seconds become 180 frames.
            // Extra arguments, such as --listen or --connect, are appended after the player name.
            var arguments = new[] { host, "--game", "Valheim.StandIn.World.Build", "--scenes", "main", "--frames", (seconds * 60).ToString(), "--player", player }.Concat(args);
            // Every argument is quoted, so a path containing spaces stays a single argument.
            var start = new ProcessStartInfo("mono", string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Returns while the host is still running; callers wait with WaitForExit before
            // reading Output.
            var process = Process.Start(start);
            // The data handlers fire on other threads, so each addition takes the list's lock. A
            // null line marks the end of a stream, which is why readers skip nulls.
            process.OutputDataReceived += (s, e) => { lock (Output) Output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (Output) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public readonly List<string> Output = new List<string>();

        public string[] Lines(string prefix)
        {
            // Copies the matching lines under the lock, so the caller gets a snapshot that later
            // output cannot change.
            lock (Output) return Output.Where(l => l != null && l.StartsWith(prefix)).ToArray();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back and released
            // for the caller to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>The client's part: the room /garvivik_valheim answers a config request with the settings
    /// and then sends its events, each an EventsIO line in an "event" message.</summary>
    internal class Client : IDisposable
    {
        /// <summary>
        /// A single JSON object, sent as the "config" message's payload.
        /// </summary>
        public static readonly string[] Config = { "{\"isAllPlayers\": true, \"hitpointsModifier\": 100, \"spawnDamageModifier\": 100, " +
            "\"buildingDamageModifier\": 25, \"isSpawnsHaveDrop\": false, \"isKillSpawnsAfterPlayerDeath\": true, " +
            "\"isEnableSpawnDeathTimer\": true, \"spawnDeathTimerDuration\": 150}" };
        private readonly WebSocketServer server;
        public readonly List<string> Received = new List<string>();

        public Client(int port, string user, params string[] events)
        {
            server = new WebSocketServer($"ws://127.0.0.1:{port}") { ReuseAddress = true };
            // Each connection gets its own Room. The event lines are built in that connection's
            // factory call, all for the one user.
            server.AddWebSocketService("/garvivik_valheim", () => new Room(this, events.Select(e => Line(user, e)).ToArray()));
            server.Start();
        }

        /// <summary>
        /// Builds one EventsIO line for the given user and event, with a fixed cost of "100" and
        /// language "en".
        /// </summary>
        private static string Line(string user, string eventId)
        {
            var generator = new EventsGenerator();
            generator.SetUsername(user);
            generator.SetEventID(eventId);
            generator.SetCost("100");
            generator.SetLang("en");
            return generator.Generate();
        }

        private class Room : WebSocketBehavior
        {
            private readonly Client client;
            private readonly string[] lines;

            public Room(Client client, string[] lines)
            {
                this.client = client;
                this.lines = lines;
            }

            /// <summary>
            /// Every message is recorded, under a lock because the server handles it on its own
            /// thread. Only a message containing "config" gets a reply: the settings first, then
            /// each event line in the order given. A repeated config request sends the events
            /// again.
            /// </summary>
            protected override void OnMessage(MessageEventArgs e)
            {
                lock (client.Received) client.Received.Add(e.Data);
                if (!e.Data.Contains("\"config\"")) return;
                Send(new WebSocketMessage("config", Config[0]).ToString());
                foreach (var line in lines) Send(new WebSocketMessage("event", line).ToString());
            }
        }

        /// <summary>
        /// Stops the room's server; the tests create the Client in a using block, so the room stops
        /// before the host's output is checked.
        /// </summary>
        public void Dispose() => server.Stop();
    }
}
