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

namespace REPO.Tests
{
    /// <summary>
    /// The mod runs as the game runs it: examples/DoorstopHost starts 018's preloader in a made-up
    /// REPO folder, the game stand-in builds the level, and a websocket-sharp server on 127.0.0.1
    /// does the client's part on the room /garvivik_repo.
    /// </summary>
    public class ModTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string[] GameFiles = { "UnityEngine.CoreModule", "Assembly-CSharp", "PhotonUnityNetworking", "Unity.InputSystem" };
        private static readonly string[] ModFiles = { "InteractiveMod", "ModHelperUnity", "ModHelper", "EventsIO", "WebSocketIO", "websocket-sharp", "0Harmony", "Newtonsoft.Json", "Mono.Cecil" };

        /// <summary>The client's part: answers the config request, then sends the event lines.</summary>
        private class ClientRoom : WebSocketBehavior
        {
            public static string[] events = new string[0];

            protected override void OnMessage(MessageEventArgs e)
            {
                if (!e.Data.Contains("\"config\""))
                    return;
                Send(new WebSocketMessage("config", "{\"ApplySpawnEventsForAll\": true, \"ApplyEffectEventsForAll\": true}").ToString());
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

        /// <summary>REPO.exe, REPO_Data/Managed (engine, game, Photon, input system), mods/ (018, the mod and its data) reading events on port.</summary>
        internal static string MakeGame(string name, int port, string commands = null, string langs = null)
        {
            var game = Path.Combine(Bin, "scratch", name + "_" + Guid.NewGuid().ToString("N"));
            var managed = Path.Combine(game, "REPO_Data", "Managed");
            var mods = Path.Combine(game, "mods");
            Directory.CreateDirectory(managed);
            Directory.CreateDirectory(mods);
            File.WriteAllBytes(Path.Combine(game, "REPO.exe"), new byte[0]);
            foreach (var f in GameFiles) File.Copy(Path.Combine(Bin, f + ".dll"), Path.Combine(managed, f + ".dll"));
            foreach (var f in ModFiles) File.Copy(Path.Combine(Bin, f + ".dll"), Path.Combine(mods, f + ".dll"));
            foreach (var f in Directory.GetFiles(Bin, "*.data")) File.Copy(f, Path.Combine(mods, Path.GetFileName(f)));
            if (commands != null) File.WriteAllText(Path.Combine(mods, "commands.data"), commands);
            if (langs != null) File.WriteAllText(Path.Combine(mods, "langs.data"), langs);
            File.WriteAllText(Path.Combine(mods, "ChaosWebSocketConfig.txt"), port.ToString());
            return game;
        }

        internal static Process Start(string game, int frames, string room = null, int actor = 1)
        {
            // The host runs alone beside the game: the engine and the game's code must come from the game.
            var host = Path.Combine(game, "..", Path.GetFileName(game) + "_host", "DoorstopHost.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(host));
            File.Copy(Path.Combine(Bin, "DoorstopHost.exe"), host, true);
            var start = new ProcessStartInfo("mono", $"\"{host}\" mods/ModHelperUnity.dll --entry ModHelperUnity.Preloader.Main --game \"StandInGame.Build, Assembly-CSharp\" --scenes Level --frames {frames}")
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (room != null)
            {
                start.EnvironmentVariables["PHOTON_ROOM"] = room;
                start.EnvironmentVariables["PHOTON_ACTOR"] = actor.ToString();
                start.EnvironmentVariables["PHOTON_PLAYERS"] = "2";
            }
            return Process.Start(start);
        }

        /// <summary>Waits for the run's end; gives the game's output and the mod's log.</summary>
        internal static (string output, string log) Finish(Process process, string game)
        {
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return (output + errors.Result, File.ReadAllText(Path.Combine(game, "mods", "latest_log.txt")));
        }

        /// <summary>One run with the client's server sending these events.</summary>
        private static (string output, string log) Run(string name, int frames, string[] events, string commands = null, string langs = null)
        {
            int port = FreePort();
            ClientRoom.events = events;
            var server = new WebSocketServer($"ws://127.0.0.1:{port}") { ReuseAddress = true };
            server.AddWebSocketService<ClientRoom>("/garvivik_repo");
            server.Start();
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

        private static int Index(string text, string line)
        {
            int i = text.IndexOf(line, StringComparison.Ordinal);
            Assert.True(i >= 0, $"missing '{line}' in:\n{text}");
            return i;
        }

        [Fact]
        public void StartMakesServicesOpensTheReaderRegistersEveryCommandAndPatches()
        {
            var (output, log) = Run("start", 120, new string[0]);

            Assert.Contains("init mod services", log);
            Assert.Contains(" connected", log);
            var ids = typeof(REPO_standalone.InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(REPO_standalone.Commands.Interfaces.IRepoStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => ((ModHelper.Interfaces.IConsoleCommand)Activator.CreateInstance(t)).Id).OrderBy(s => s).ToArray();
            var registered = Regex.Matches(log, "init command '([a-z_]+)' complete").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
            Assert.Equal(ids, registered);
            Assert.Contains($"found {ids.Length} commands and 14 timers", log);
            Assert.Contains("mod initiation ends", log);
            Assert.DoesNotContain("MainPatcher error", log);
            Assert.DoesNotContain("[ERROR]", log);
        }
    
        [Fact]
        public void HostRunsEventsAgainstTheLevelAndNotifiesTruckChatAndUI()
        {
            var (output, log) = Run("host", 1200, new[] { "teleport_player_rnd_point_rnd_room", "hurt_player_amount", "heal_player_amount",
                "spawn_item", "spawn_enemy", "set_player_speed_mult", "change_mouse_speed_x", "add_extract_goal", "explode_player", "restore_stamina" });

            Assert.Contains("[game] Player 1 spawned at", output);
            Index(output, "[game] Player 1 hurt 30, health 70");
            Index(output, "[game] Player 1 healed 20, health 90");
            Index(output, "[game] Item Grenade Explosive(Clone) battery 100%");
            Assert.Equal(1, Regex.Matches(log, "register item").Count);
            Index(output, " custom mob [Duck] [0]");
            Assert.Matches("semi spawn '[^']* custom mob \\[Duck\\] \\[0\\]' patcher", log);
            int speed = Index(output, "[game] speed multiplier 1.5 for 2 s");
            Assert.True(Index(output, "[game] speed multiplier back to 1") > speed);
            int mouse = Index(output, "[game] mouse x 2.5");
            Assert.True(output.IndexOf("[game] mouse x 1", mouse, StringComparison.Ordinal) > mouse);
            Index(output, "[game] haul goal 1200");
            Index(output, "[game] Player 1 died");
            Index(output, "[game] truck chat: {arrowright}viewer_spawn_item activated 'Spawn item'{arrowleft}");
            Index(output, "[game] mission text: viewer_explode_player activated 'Explode player'");
            // With no player alive, the next event waits with the reader.
            Assert.DoesNotContain("restore_stamina", log.Substring(log.IndexOf("found 47 events")));
            Assert.DoesNotContain("Exception", output + log);
        }
    
        [Fact]
        public void ClientSendsANetworkEventToTheMasterWhichRunsItForTheClientsAvatar()
        {
            int port = FreePort();
            ClientRoom.events = new[] { "spawn_item", "heal_player_amount" };
            var server = new WebSocketServer($"ws://127.0.0.1:{port}") { ReuseAddress = true };
            server.AddWebSocketService<ClientRoom>("/garvivik_repo");
            server.Start();
            try
            {
                // Two players in one Photon room: the host (actor 1) has no events, the client (actor 2) gets them.
                var hostGame = MakeGame("session_host", FreePort());
                var clientGame = MakeGame("session_client", port);
                var room = Path.Combine(hostGame, "..", Path.GetFileName(hostGame) + "_room");
                var hostRun = Start(hostGame, 900, room, 1);
                var clientRun = Start(clientGame, 900, room, 2);
                var (clientOutput, clientLog) = Finish(clientRun, clientGame);
                var (hostOutput, hostLog) = Finish(hostRun, hostGame);

                Index(clientLog, "Try to execute network event: 'spawn_item'");
                Index(clientOutput, "[game] truck chat: {arrowright}viewer_spawn_item activated 'Spawn item'{arrowleft}");
                Assert.DoesNotContain("[game] Item Grenade Explosive", clientOutput);
                Index(hostLog, "ChaosModNetwork->ClientEventRPC spawn_item for 2001");
                Index(hostLog, "ChaosModNetwork->ProcessNetworkEvents 'spawn_item Item_Grenade_Explosive 1 0' for Player 2");
                Index(hostLog, "master network spawn item 'Item Grenade Explosive'");
                Index(hostOutput, "[game] Item Grenade Explosive(Clone) battery 100%");
                Index(hostOutput, "[game] mission text: viewer_spawn_item activated 'Spawn item'");
                Assert.DoesNotContain("[game] truck chat", hostOutput);

                Index(clientOutput, "[game] Player 2 healed 20");
                Index(hostOutput, "[game] mission text: viewer_heal_player_amount activated 'Heal player amount'");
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
            var tried = new[] { "teleport_player_rnd_point_rnd_room", "hurt_player_amount", "heal_player_amount", "spawn_item", "spawn_enemy",
                "set_player_speed_mult", "change_mouse_speed_x", "add_extract_goal", "explode_player" };
            // Deaths come last but one, so that the revivals find a dead player.
            var others = lines.Keys.Except(tried).OrderBy(id => id.StartsWith("resurrect") ? 2 : id.StartsWith("explode") ? 1 : 0).ToArray();
            Assert.Equal(38, others.Length);
            var commands = "{\"others\": \"" + string.Join(";", others.Select(id => lines[id])) + "\"}";

            var langs = "{\"%template_msg%\": {\"en\": \"activated\"}, \"others\": {\"en\": \"Others\"}}";

            var (output, log) = Run("others", 600, new[] { "others" }, commands, langs);

            foreach (var id in others)
                Index(log, "UtilityConsole.RunCommand: process '" + lines[id] + "'");
            Assert.DoesNotContain("execute command error", log);
            Assert.DoesNotContain("Exception", output + log);
            Index(log, "Event 'others' executing is completed");
        }
    }
}
