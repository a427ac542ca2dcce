using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using EventsIO;
using WebSocketIO.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Golf.Tests
{
    /// <summary>
    /// The mod runs as the game runs it: examples/DoorstopHost starts 016's Doorstop entry in a made-up game
    /// folder, the game stand-in builds the menu and then the course, and a websocket-sharp server on
    /// 127.0.0.1 does the client's part on the room /garvivik_sbgolf.
    /// </summary>
    public class ModTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string[] GameFiles = { "UnityEngine.CoreModule", "Assembly-CSharp", "Mirror", "Unity.InputSystem" };
        private static readonly string[] ModFiles = { "InteractiveMod", "ModLoader", "ModHelperUnity", "ModHelper", "EventsIO", "WebSocketIO", "websocket-sharp", "0Harmony", "Newtonsoft.Json", "Mono.Cecil" };
        private const string Player2 = "76561198000000002";

        /// <summary>The client's part: answers the config request, then sends the event lines.</summary>
        private class ClientRoom : WebSocketBehavior
        {
            public static string[] events = new string[0];

            protected override void OnMessage(MessageEventArgs e)
            {
                if (!e.Data.Contains("\"config\""))
                    return;
                Send(new WebSocketMessage("config", "{\"applyEffectsToAll\": true}").ToString());
                foreach (var id in events)
                {
                    var generator = new EventsGenerator();
                    generator.SetEventID(id);
                    generator.SetUsername("viewer_" + id);
                    generator.SetLang("en");
                    Send(new WebSocketMessage("event", generator.Generate()).ToString());
                }
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Game.exe, Game_Data/Managed (engine, game, Mirror, input system), mods/ (016, the mod and its data) reading events on port.</summary>
        private static string MakeGame(string name, int port, string commands = null, string langs = null)
        {
            var game = Path.Combine(Bin, "scratch", name + "_" + Guid.NewGuid().ToString("N"));
            var managed = Path.Combine(game, "Game_Data", "Managed");
            var mods = Path.Combine(game, "mods");
            Directory.CreateDirectory(managed);
            Directory.CreateDirectory(mods);
            File.WriteAllBytes(Path.Combine(game, "Game.exe"), new byte[0]);
            foreach (var f in GameFiles) File.Copy(Path.Combine(Bin, f + ".dll"), Path.Combine(managed, f + ".dll"));
            foreach (var f in ModFiles) File.Copy(Path.Combine(Bin, f + ".dll"), Path.Combine(mods, f + ".dll"));
            foreach (var f in Directory.GetFiles(Bin, "*.data")) File.Copy(f, Path.Combine(mods, Path.GetFileName(f)));
            if (commands != null) File.WriteAllText(Path.Combine(mods, "commands.data"), commands);
            if (langs != null) File.WriteAllText(Path.Combine(mods, "langs.data"), langs);
            File.WriteAllText(Path.Combine(mods, "ChaosWebSocketConfig.txt"), port.ToString());
            return game;
        }

        /// <summary>The menu, where 016 attaches the mod after 5 s, then the course; frames (at least 360) for each.</summary>
        private static Process Start(string game, int frames, string session = null, int player = 1)
        {
            // The host runs alone beside the game: the engine and the game's code must come from the game.
            var host = Path.Combine(game, "..", Path.GetFileName(game) + "_host", "DoorstopHost.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(host));
            File.Copy(Path.Combine(Bin, "DoorstopHost.exe"), host, true);
            var start = new ProcessStartInfo("mono", $"\"{host}\" mods/ModLoader.dll --game \"StandInGame.Build, Assembly-CSharp\" --scenes menu,course --frames {frames}")
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (session != null)
            {
                start.EnvironmentVariables["MIRROR_SESSION"] = session;
                start.EnvironmentVariables["MIRROR_PLAYER"] = player.ToString();
                start.EnvironmentVariables["MIRROR_PLAYERS"] = "2";
            }
            return Process.Start(start);
        }

        /// <summary>Waits for the run's end; gives the game's output and the mod's log.</summary>
        private static (string output, string log) Finish(Process process, string game)
        {
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return (output + errors.Result, File.ReadAllText(Path.Combine(game, "mods", "latest_log.txt")));
        }

        private static WebSocketServer Room(int port, params string[] events)
        {
            ClientRoom.events = events;
            var server = new WebSocketServer($"ws://127.0.0.1:{port}") { ReuseAddress = true };
            server.AddWebSocketService<ClientRoom>("/garvivik_sbgolf");
            server.Start();
            return server;
        }

        /// <summary>One host run with the client's server sending these events.</summary>
        private static (string output, string log) Run(string name, int frames, string[] events, string commands = null, string langs = null)
        {
            int port = FreePort();
            var server = Room(port, events);
            try
            {
                var game = MakeGame(name, port, commands, langs);
                return Finish(Start(game, frames), game);
            }
            finally
            {
                server.Stop();
            }
        }

        private static int Index(string text, string line, int from = 0)
        {
            int i = text.IndexOf(line, from, StringComparison.Ordinal);
            Assert.True(i >= 0, $"missing '{line}' in:\n{text}");
            return i;
        }

        [Fact]
        public void StartOpensTheReaderRegistersEveryCommandAndAppliesTheChatPatch()
        {
            var (output, log) = Run("start", 360, new string[0]);

            Assert.Contains(" connected", log);
            var ids = typeof(brivavel.InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(brivavel.Commands.Interfaces.IInternalStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => ((ModHelper.Interfaces.IConsoleCommand)Activator.CreateInstance(t)).Id).OrderBy(s => s).ToArray();
            var registered = Regex.Matches(log, "init command '([a-z_]+)' complete").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
            Assert.Equal(26, ids.Length);
            Assert.Equal(ids, registered);
            Assert.Contains("found 26 commands and 9 timers", log);
            Assert.Contains("found 26 events", log);
            Assert.Contains("MainPatcher init", log);
            Assert.DoesNotContain("MainPatcher error", log);
            Index(log, "scene loaded: course");
            Assert.DoesNotContain("Exception", output + log);
        }

        [Fact]
        public void HostRunsEventsOnTheCourseAndTheHostSidePartsForTheOtherPlayer()
        {
            var (output, log) = Run("host", 1200, new[] { "lock_camera", "speed_boost", "jump_power", "give_item", "laser_strike",
                "mines_surround", "teleport_shuffle_players", "knock_out", "head_scale_up" });

            int locked = Index(output, "[game] camera input disabled");
            Index(output, "[game] camera input enabled", locked);
            Index(output, "[game] Player 1 speed boost for 10 s");
            int jump = Index(output, "[game] jump speed 16");
            Index(output, "[game] spring boots jump speed 40");
            Index(output, "[game] jump speed 8", jump);
            Index(output, "[game] Player 1 got ");
            Index(output, "[game] Player 2 got ");
            Assert.Equal(3, Regex.Matches(output, @"\[game\] orbital laser at .* by Player 1").Count);
            Assert.Equal(3, Regex.Matches(output, @"\[game\] orbital laser at .* by Player 2").Count);
            Assert.Equal(5, Regex.Matches(output, @"\[game\] landmine \(StandardLandmineRearm\) at \(.*, 0\.00, .*\) by Player 1").Count);
            Assert.Equal(5, Regex.Matches(output, @"\[game\] landmine .* by Player 2").Count);
            int cart = Index(output, "[game] Player 1 left the golf cart");
            Index(output, "[game] Player 1 teleported to (4.00, 0.00, 0.00)", cart);
            Index(output, "[game] Player 2 teleported to (0.00, 0.00, 0.00)", cart);
            int knocked = Index(output, "[game] Player 1 knockout state Knockout");
            Index(output, "[game] Player 1 knockout state None", knocked);
            int head = Index(output, "[game] Player 1 head scale (1.50, 1.50, 1.50)");
            Index(output, "[game] Player 1 head scale (1.00, 1.00, 1.00)", head);
            // The mod's own chat messages to the other players never reach the game's chat.
            Assert.DoesNotContain("[game] chat", output);
            Index(log, "Event 'head_scale_up' executing is completed");
            Assert.DoesNotContain("Exception", output + log);
            Assert.DoesNotContain("[ERROR]", log);
        }

        [Fact]
        public void ClientSendsItsEventAsAChatMessageWhichTheHostSwallowsQueuesAndRuns()
        {
            int port = FreePort();
            var server = Room(port, "give_item");
            try
            {
                // Two players in one Mirror session: the host (player 1) has no events, the client (player 2) gets them.
                var hostGame = MakeGame("session_host", FreePort());
                var clientGame = MakeGame("session_client", port);
                var session = Path.Combine(hostGame, "..", Path.GetFileName(hostGame) + "_session");
                var hostRun = Start(hostGame, 600, session, 1);
                var clientRun = Start(clientGame, 600, session, 2);
                var (clientOutput, clientLog) = Finish(clientRun, clientGame);
                var (hostOutput, hostLog) = Finish(hostRun, hostGame);

                Index(clientLog, $"ChaosModNetwork->ActivateEventOnHostSide triggered for {Player2} give_item");
                Index(hostLog, "ChaosModNetwork->ActivateHostEvent_ChatCallback triggered");
                Index(hostLog, $"ChaosModNetwork->ProcessNetworkEvents_OnHostSide event id give_item for {Player2}");
                Index(hostOutput, "[game] Player 1 got ");
                Index(hostOutput, "[game] Player 2 got ");
                Index(clientLog, "ChaosModNetwork->ProcessNetworkEvents_OnClientSide event id give_item for 18446744073709551615");
                Index(clientLog, "Event 'give_item' executing is completed");
                // Items are the host's to give.
                Assert.DoesNotContain(" got ", clientOutput);
                Assert.DoesNotContain("[game] chat", hostOutput + clientOutput);
                Assert.DoesNotContain("Exception", clientOutput + clientLog + hostOutput + hostLog);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void EveryOtherCommandRunsOnceWithoutAnException()
        {
            var shipped = File.ReadAllText(Path.Combine(Bin, "commands.data"));
            var lines = Regex.Matches(shipped, "\"([a-z_]+)\": \"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            var tried = new[] { "lock_camera", "speed_boost", "jump_power", "give_item", "laser_strike", "mines_surround", "teleport_shuffle_players", "knock_out", "head_scale_up" };
            var others = lines.Keys.Except(tried).ToArray();
            Assert.Equal(17, others.Length);
            var commands = "{\"others\": \"" + string.Join(";", others.Select(id => lines[id])) + "\"}";

            var (output, log) = Run("others", 900, new[] { "others" }, commands, "{\"others\": {\"en\": \"Others\"}}");

            foreach (var id in others)
                Index(log, "UtilityConsole.RunCommand: process command " + id);
            Index(log, "Event 'others' executing is completed");
            Assert.DoesNotContain("Exception", output + log);
            Assert.DoesNotContain("[ERROR]", log);
        }
    }
}
