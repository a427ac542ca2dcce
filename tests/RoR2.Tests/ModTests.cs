using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EventsIO;
using RoR2;
using RoR2.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using WebSocketIO.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

// The engine stand-in is one static player, and the mod's socket port is fixed: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoR2Mod.Tests
{
    /// <summary>The Risk of Rain 2 mod started by ModHelperUnity's loader in a made-up game folder, events sent as the client sends them.</summary>
    public class ModTests
    {
        /// <summary>
        /// The name of the data folder under the test output, which the .data files come from, and
        /// under each game folder, which they are copied to and where the mod's log is read.
        /// </summary>
        private const string Data = "MireZa_InteractiveModData";
        /// <summary>The folder ModHelperUnity's loader logs to, read before the mod points ModHelper at its own.</summary>
        private static readonly string LoaderFolder = ModHelper.UtilitySettings.BaseFolder;
        private static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The client's part: answers the mod's config request, then sends the events.</summary>
        private class Room : WebSocketBehavior
        {
            /// <summary>
            /// Static, so every session the server creates sends the same list; each test sets it
            /// before starting its server.
            /// </summary>
            internal static string[] events = new string[0];

            /// <summary>
            /// A message without "config" is ignored. A config request gets isAllPlayers true and
            /// then each event line, in array order.
            /// </summary>
            protected override void OnMessage(MessageEventArgs e)
            {
                if (!e.Data.Contains("\"config\"")) return;
                Send(new WebSocketMessage("config", "{\"isAllPlayers\": true}").ToString());
                foreach (var id in events) Send(new WebSocketMessage("event", Line(id)).ToString());
            }
        }

        /// <summary>
        /// Every event line carries the user viewer, language en and cost 10.
        /// </summary>
        private static string Line(string eventId)
        {
            var generator = new EventsGenerator();
            generator.SetUsername("viewer");
            generator.SetEventID(eventId);
            generator.SetLang("en");
            generator.SetCost("10");
            return generator.Generate();
        }

        /// <summary>game/Game.exe, the engine and the game in game/Game_Data/Managed, ModHelperUnity's loader with the mod in game/mods,
        /// and the mod's data folder.</summary>
        private static string MakeGame()
        {
            // A new GUID folder per call keeps runs apart; the copies below do not overwrite and
            // would throw on an existing file.
            var game = Path.Combine(Bin, "scratch", Guid.NewGuid().ToString("N"), "game");
            var managed = Path.Combine(game, "Game_Data", "Managed");
            Directory.CreateDirectory(managed);
            Directory.CreateDirectory(Path.Combine(game, "mods"));
            Directory.CreateDirectory(Path.Combine(game, Data));
            // The loader's log folder, read before the mod changes ModHelper's base folder, is
            // created under the game folder.
            Directory.CreateDirectory(Path.Combine(game, LoaderFolder));
            File.WriteAllBytes(Path.Combine(game, "Game.exe"), new byte[0]);
            foreach (var name in new[] { "UnityEngine.CoreModule", "RoR2" })
                File.Copy(Path.Combine(Bin, name + ".dll"), Path.Combine(managed, name + ".dll"));
            foreach (var name in new[] { "ModHelperUnity", "Mono.Cecil", "ModHelper", "EventsIO", "WebSocketIO", "websocket-sharp", "InteractiveMod" })
                File.Copy(Path.Combine(Bin, name + ".dll"), Path.Combine(game, "mods", name + ".dll"));
            foreach (var file in Directory.GetFiles(Path.Combine(Bin, Data), "*.data"))
                File.Copy(file, Path.Combine(game, Data, Path.GetFileName(file)));
            return game;
        }

        /// <summary>Runs the host, copied alone beside the game (the engine must come from the game), from the game folder.</summary>
        private static string RunHost(string game, params string[] args)
        {
            // The host goes into the game's parent folder, and File.Copy without overwrite lets
            // RunHost run only once per game folder.
            var host = Path.Combine(game, "..", "DoorstopHost.exe");
            File.Copy(Path.Combine(Bin, "DoorstopHost.exe"), host);
            var start = new ProcessStartInfo("mono", $"\"{host}\" " + string.Join(" ", args))
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither redirected pipe is left unread.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // The test fails if the host runs longer than 60 seconds.
                Assert.True(process.WaitForExit(60000));
                return output + errors.Result;
            }
        }

        /// <summary>Runs the mod in this process from the loader's entry (what the patched engine calls), on a stage.</summary>
        private static void InStage(string game, Action<CharacterMaster, CharacterMaster> run)
        {
            // The loader runs from the current directory, so the game folder becomes the current
            // directory and the old one is restored in finally.
            var before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(game);
            try
            {
                ModHelperUnity.Loader.Init();
                Player.LoadScene("golemplains", () => Game.BuildScene("golemplains"));
                // Runs 270 frames before the check, which then gets the masters of the first two
                // network users.
                Player.RunFrames(270);
                run(NetworkUser.readOnlyInstancesList[0].master, NetworkUser.readOnlyInstancesList[1].master);
            }
            finally
            {
                // Quits the player before restoring the directory, even when the check throws.
                Player.Quit();
                Directory.SetCurrentDirectory(before);
            }
        }

        /// <summary>
        /// All keys go down in one frame and up in the next, so a chord such as Ctrl+Keypad5 is
        /// pressed together.
        /// </summary>
        private static void Press(params KeyCode[] keys)
        {
            foreach (var key in keys) Player.PressKey(key);
            Player.RunFrames(1);
            foreach (var key in keys) Player.ReleaseKey(key);
            Player.RunFrames(1);
        }

        /// <summary>
        /// Looks up the item index by name and reads that master's stack count.
        /// </summary>
        private static int Count(CharacterMaster master, string item) => master.inventory.GetItemCount(ItemCatalog.FindItemIndex(item));

        [Fact]
        public void EventsFromTheClientRunTheirCommandsForEveryPlayerWithTheirNotices()
        {
            var game = MakeGame();
            // Set before the server starts, so the first config request sends these seven events.
            Room.events = new[] { "give_hoof", "take_hoof", "give_meteor", "give_random", "spawn_lemurians", "be_beetle", "kill_monsters" };
            // The port is fixed at 13715; ReuseAddress lets later tests bind it again.
            var server = new WebSocketServer("ws://127.0.0.1:13715") { ReuseAddress = true };
            server.AddWebSocketService<Room>("/garvivik_ror2");
            server.Start();
            string output;
            try
            {
                output = RunHost(game, "mods/ModHelperUnity.dll", "--entry", "ModHelperUnity.Preloader.Main", "--scenes", "golemplains",
                    "--frames", "840", "--game", "\"RoR2.StandIn.Game.BuildScene, RoR2\"");
            }
            finally
            {
                server.Stop();
            }

            // The run's changes after its start (two players, two monsters), as the stand-in logs them.
            var run = output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[RoR2] ")).Skip(4).Select(l => l.Substring(7));
            // give_random may produce either result, so both are allowed.
            string random = @"(equipment Blackhole|item Bear x1)";
            string[] lemurian = { "LemurianMaster\\(Clone\\) spawned LemurianBody on team Monster", "LemurianMaster\\(Clone\\) equipment AffixRed",
                "LemurianMaster\\(Clone\\) item BoostHp x40", "LemurianMaster\\(Clone\\) item BoostDamage x20" };
            // Hoof goes to 3 after give_hoof and to 2 after take_hoof, once per player. Two fire
            // lemurians are expected, each with the same four lines. At the end, kill_monsters
            // kills the two lemurians and one beetle.
            var expected = new[] { "Player1 item Hoof x3", "Player2 item Hoof x3", "Player1 item Hoof x2", "Player2 item Hoof x2",
                "Player1 equipment Meteor", "Player2 equipment Meteor", "Player1 " + random, "Player2 " + random }
                .Concat(lemurian).Concat(lemurian)
                .Concat(new[] { "Player1 spawned BeetleBody on team Player", "Player2 spawned BeetleBody on team Player",
                    "LemurianBody\\(Clone\\) died", "BeetleBody\\(Clone\\) died", "LemurianBody\\(Clone\\) died", "LemurianBody\\(Clone\\) died" });
            // The joined pattern is anchored at both ends, so the run must match these lines
            // exactly, in order and in number.
            Assert.Matches("^" + string.Join("\n", expected) + "$", string.Join("\n", run));

            var log = File.ReadAllText(Path.Combine(game, Data, "interactive_mod_log.txt"));
            // Cheats are enabled once for the whole run.
            Assert.Single(Regex.Matches(log, "try to enable cheats"));
            // Each event's notice must be logged with the viewer's name in upper case; give_random
            // accepts either item's notice.
            foreach (var notice in new[] { "GIVES 3 HOOFS", "TAKES A HOOF", "GIVES A METEORITE", "GIVES (PRIMORDIAL CUBE|TOUGHER TIMES)",
                "CALLS TWO FIRE LEMURIANS", "TURNS YOU INTO A BEETLE", "KILLS ALL MONSTERS" })
                Assert.Matches("add new notify message: .*VIEWER.* .*" + notice, log);
        }

        [Fact]
        public void KeysReadTheKeyFileReloadTheCommandsAndKillThePlayer()
        {
            var game = MakeGame();
            var keyFile = Path.Combine(game, Data, "events_key.txt");
            // The key file holds one event line.
            File.WriteAllText(keyFile, Line("give_hoof"));
            InStage(game, (first, second) =>
            {
                // Ctrl+Keypad5 runs the key file's event for the first player only, giving 3
                // hoofs.
                Press(KeyCode.LeftControl, KeyCode.Keypad5);
                Assert.Equal(3, Count(first, "Hoof"));
                // The notice is checked among GUI calls after 90 more frames.
                Player.RunFrames(90);
                Assert.Contains(Player.GuiDrawn, d => d.text != null && d.text.Contains("GIVES 3 HOOFS"));

                // give_hoof is remapped to a Syringe. The Home press below has to load the new
                // mapping before the key file is read again.
                File.WriteAllText(Path.Combine(game, Data, "commands.data"), "{\"give_hoof\": \"give_item Syringe\"}");
                File.WriteAllText(keyFile, Line("give_hoof"));
                Press(KeyCode.Home);
                Press(KeyCode.LeftControl, KeyCode.Keypad5);
                // One syringe shows the new mapping was used.
                Assert.Equal(1, Count(first, "Syringe"));

                // Ctrl+P kills the first player and leaves the second alive.
                Press(KeyCode.LeftControl, KeyCode.P);
                Assert.True(first.IsDeadAndOutOfLivesServer());
                Assert.False(second.IsDeadAndOutOfLivesServer());
            });
        }

        [Fact]
        public void SettingsEventForOnePlayerLimitsCommandsToTheFirstLocalPlayer()
        {
            var game = MakeGame();
            InStage(game, (first, second) =>
            {
                // The settings are written after the stage loads, and the key file gets two lines:
                // command_update_parameters first, then give_hoof.
                File.WriteAllText(Path.Combine(game, Data, "settings.txt"), "{\"isAllPlayers\": false}");
                File.WriteAllLines(Path.Combine(game, Data, "events_key.txt"), new[] { Line("command_update_parameters"), Line("give_hoof") });
                Press(KeyCode.LeftControl, KeyCode.Keypad5);
                // With isAllPlayers false, only the first player gets the 3 hoofs.
                Assert.Equal(3, Count(first, "Hoof"));
                Assert.Equal(0, Count(second, "Hoof"));
            });
        }

        [Fact]
        public void ParametersTheClientSendsWhileTheGameRunsApplyToTheNextEvent()
        {
            var game = MakeGame();
            // With an empty list, the config request is answered with isAllPlayers true and no
            // events.
            Room.events = new string[0];
            var server = new WebSocketServer("ws://127.0.0.1:13715") { ReuseAddress = true };
            server.AddWebSocketService<Room>("/garvivik_ror2");
            server.Start();
            try
            {
                InStage(game, (first, second) =>
                {
                    // What the client's sender sends for command_update_parameters, then the next event.
                    var room = server.WebSocketServices["/garvivik_ror2"].Sessions;
                    room.Broadcast(new WebSocketMessage("config", "{\"isAllPlayers\": false}").ToString());
                    room.Broadcast(new WebSocketMessage("event", Line("give_hoof")).ToString());
                    // The check runs after 150 frames: isAllPlayers false must already hold, so
                    // only the first player gets hoofs.
                    Player.RunFrames(150);
                    Assert.Equal(3, Count(first, "Hoof"));
                    Assert.Equal(0, Count(second, "Hoof"));
                });
            }
            finally
            {
                // Stopped in finally so the fixed port is freed for the next test.
                server.Stop();
            }
        }
    }
}
