using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Bolt;
using EventsIO;
using TheForest;
using TheForest.StandIn;
using TheForest.Utils;
using TheForest.Utils.Scene;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in is one static player, and the mod's state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForestMod.Tests
{
    /// <summary>The Forest mods started by ModHelperUnity's loader in made-up game folders, events written to the file the client
    /// writes for this game.</summary>
    public class ModTests
    {
        /// <summary>
        /// The folder, under the game folder, that holds the mod's data files: events.txt,
        /// commands.data and its log.
        /// </summary>
        private const string Data = "GarviVik_InteractiveModData";
        /// <summary>The folder ModHelperUnity's loader logs to, read before the mod points ModHelper at its own.</summary>
        private static readonly string LoaderFolder = ModHelper.UtilitySettings.BaseFolder;
        private static string Bin => AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The dedicated server's mod assemblies come from a separate build output four folders
        /// above this bin.
        /// </summary>
        private static string ServerBin => Path.GetFullPath(Path.Combine(Bin, "..", "..", "..", "..", "brivavel", "bin", "forest_server_mod"));

        /// <summary>
        /// One event line for eventId, from user "viewer" with language en and cost 10. The notices
        /// checked below show this name upper-cased as VIEWER.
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

        /// <summary>As the client's FileSender does: one line appended to the game's events file.</summary>
        private static void Send(string game, params string[] eventIds)
        {
            // The file is opened in append mode and closed again for each id, so each event is
            // written out as its own line before the next.
            foreach (var id in eventIds)
                using (var writer = new StreamWriter(Path.Combine(game, Data, "events.txt"), true))
                    writer.WriteLine(Line(id));
        }

        /// <summary>game/TheForest.exe, the engine and the game in its _Data/Managed, ModHelperUnity's loader with a mod in game/mods.</summary>
        private static string MakeGame(string exe, string mods)
        {
            // A new GUID folder per game. The host is later copied into it beside game, so
            // parallel games never share files.
            var game = Path.Combine(Bin, "scratch", Guid.NewGuid().ToString("N"), "game");
            // The engine and game assemblies go where Unity keeps them, under the executable's
            // name plus _Data/Managed.
            var managed = Path.Combine(game, exe + "_Data", "Managed");
            Directory.CreateDirectory(managed);
            Directory.CreateDirectory(Path.Combine(game, "mods"));
            // LoaderFolder is a relative path, so it is created inside the game folder.
            Directory.CreateDirectory(Path.Combine(game, LoaderFolder));
            // An empty executable file is enough to give the game folder its name.
            File.WriteAllBytes(Path.Combine(game, exe + ".exe"), new byte[0]);
            foreach (var name in new[] { "UnityEngine.CoreModule", "Assembly-CSharp" })
                File.Copy(Path.Combine(Bin, name + ".dll"), Path.Combine(managed, name + ".dll"));
            // mods is Bin for the client game and ServerBin for the dedicated server, which take
            // the same assembly names from different builds.
            foreach (var name in new[] { "ModHelperUnity", "Mono.Cecil", "ModHelper", "EventsIO", "0Harmony", "InteractiveMod" })
                File.Copy(Path.Combine(mods, name + ".dll"), Path.Combine(game, "mods", name + ".dll"));
            Directory.CreateDirectory(Path.Combine(game, Data));
            // Every file of the mod's data folder in bin is copied, commands.data among them. Some
            // tests then overwrite it.
            foreach (var file in Directory.GetFiles(Path.Combine(Bin, Data)))
                File.Copy(file, Path.Combine(game, Data, Path.GetFileName(file)));
            return game;
        }

        /// <summary>Starts the host (copied beside the game: the engine must come from the game) on the patched path.</summary>
        private static Process StartHost(string game, int frames, IDictionary<string, string> env = null)
        {
            var host = Path.Combine(game, "..", "DoorstopHost.exe");
            // The game folder is the host's working directory, and the loader path
            // mods/ModHelperUnity.dll is resolved against it.
            File.Copy(Path.Combine(Bin, "DoorstopHost.exe"), host);
            var start = new ProcessStartInfo("mono", $"\"{host}\" mods/ModHelperUnity.dll --entry ModHelperUnity.Preloader.Main " +
                $"--scenes {Game.WorldScene} --frames {frames} --game \"TheForest.StandIn.Game.BuildScene, Assembly-CSharp\"")
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The variables are set for the child process only.
            foreach (var pair in env ?? new Dictionary<string, string>()) start.EnvironmentVariables[pair.Key] = pair.Value;
            return Process.Start(start);
        }

        private static string Output(Process process)
        {
            using (process)
            {
                // stderr is read asynchronously while stdout is read to its end. Reading both
                // synchronously could block once the other pipe's buffer fills.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // The child must exit within 90 seconds. The returned text is stdout followed by
                // stderr.
                Assert.True(process.WaitForExit(90000));
                return output + errors.Result;
            }
        }

        /// <summary>Runs the mod in this process from the loader's entry (what the patched engine calls), first scene given.</summary>
        private static void InGame(string game, string scene, Action run)
        {
            var before = Directory.GetCurrentDirectory();
            // The loader and mod run with the game folder as working directory, as they do in the
            // host process.
            Directory.SetCurrentDirectory(game);
            try
            {
                // The mod's notice queue is static, and a game is one process: no notices left from another test's game.
                forest_mod.Helpers.NotifyFactory.Instance.ClearQueue();
                // The loader starts first, so the mod is in place before the first scene is built.
                ModHelperUnity.Loader.Init();
                Player.LoadScene(scene, () => Game.BuildScene(scene));
                run();
            }
            finally
            {
                // Quitting the static player in finally resets it for the next test, even when run
                // throws.
                Player.Quit();
                Directory.SetCurrentDirectory(before);
            }
        }

        /// <summary>
        /// Seconds are turned into a limit of 60 per second, so the default 15 gives 900. The
        /// caller attribute records where the wait was made, so a timeout message shows which wait
        /// ran out.
        /// </summary>
        private static void WaitFor(Func<bool> done, int seconds = 15, [CallerLineNumber] int line = 0) =>
            Assert.True(Player.RunUntil(done, seconds * 60), $"waited in vain at line {line}");

        /// <summary>
        /// Every game object with that exact name. Spawned copies carry "(Clone)" in their names.
        /// </summary>
        private static IEnumerable<GameObject> Objects(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name);

        [Fact]
        public void StartReadsTheClientsFileWithEveryCommandRegisteredAndShowsTheNotice()
        {
            var game = MakeGame("TheForest", Bin);
            // The event is written before the game starts, so the mod must read lines already in
            // the file at startup.
            Send(game, "give_item");
            var output = Output(StartHost(game, 600));

            // The mod empties the events file once it has read it.
            Assert.Equal("", File.ReadAllText(Path.Combine(game, Data, "events.txt")));
            // give_item printed three meat pieces at (0, 0, 2) in the game's output.
            Assert.Equal(3, Regex.Matches(output, @"\[game\] Meat\(Clone\) at \(0.00, 0.00, 2.00\)").Count);
            var log = File.ReadAllText(Path.Combine(game, Data, "interactive_mod_log.txt"));
            // A sample of the command IDs the mod must have registered on the game's net console.
            foreach (var id in new[] { "spawn_enemy", "kill_all_enemies_in_range", "player_chopchop" })
                Assert.Contains($"NetConsole.RegisterCommand: {id} registered", log);
            // Each of the 24 commands has its line in commands.data; only the game console's line is no command of the mod.
            Assert.Equal(new[] { "save" }, Regex.Matches(log, "command line '(.*)' invalid").Cast<Match>().Select(m => m.Groups[1].Value));
            // The log records the notice built from the viewer name and the event's text.
            Assert.Matches("Show notify VIEWER<COLOR=WHITE> ACTIVATES </COLOR>SOME MEAT", log);
        }

        [Fact]
        public void EventsRunAgainstTheGameOnceInTheWorldWithNoticesFadingIn()
        {
            var game = MakeGame("TheForest", Bin);
            var output = new StringWriter();
            var console = Console.Out;
            // The game writes to the console while WaitFor reads what was written, so the writer
            // is wrapped to be thread-safe.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                InGame(game, "TitleScene", () =>
                {
                    // Ten events are sent while the title scene is loaded.
                    Send(game, "revive_player", "player_heal", "player_speed", "give_item", "spawn_enemy", "player_godmode",
                        "kill_all_enemies_in_range", "meatgeddon", "earthquake", "save_game");
                    Player.RunFrames(180);
                    // After 180 frames in the title scene, all ten lines are still in the file:
                    // the mod waits for the world scene before reading events.
                    Assert.Equal(10, File.ReadAllLines(Path.Combine(game, Data, "events.txt")).Length);

                    Player.LoadScene(Game.WorldScene, () => Game.BuildScene(Game.WorldScene));
                    var stats = LocalPlayer.Stats;
                    // The player is made dead with zero health, so revive_player has someone to
                    // revive.
                    stats.Dead = true;
                    stats.Health = 0f;
                    float run = LocalPlayer.FpCharacter.runSpeed;
                    WaitFor(() => !stats.Dead);
                    // The revival leaves the player with 30 health.
                    Assert.Equal(30f, stats.Health);
                    WaitFor(() => Player.GuiDrawn.Any(d => d.text == "VIEWER<COLOR=WHITE> ACTIVATES </COLOR>A REVIVAL"));
                    // The notice's background texture becomes more opaque within three frames, so
                    // it fades in.
                    float alpha = Player.GuiDrawn.Single(d => d.texture != null).color.a;
                    Player.RunFrames(3);
                    Assert.True(Player.GuiDrawn.Single(d => d.texture != null).color.a > alpha);

                    WaitFor(() => stats.Health >= 80f);
                    // player_speed doubles the run speed read before the events ran.
                    WaitFor(() => LocalPlayer.FpCharacter.runSpeed == 2 * run);
                    WaitFor(() => Objects("Meat(Clone)").Count() == 3);
                    // spawn_enemy adds two instantly spawned cannibals, the first at (0, 0, 6).
                    WaitFor(() => MutantControler.activeInstantSpawnedCannibals.Count == 2);
                    var spawned = MutantControler.activeInstantSpawnedCannibals.ToList();
                    Assert.Equal(new Vector3(0f, 0f, 6f), spawned[0].transform.position);
                    WaitFor(() => Cheats.GodMode);
                    // kill_all_enemies_in_range leaves only "cannibal 3" and no babies. The
                    // spawned ones test false, as destroyed Unity objects do.
                    WaitFor(() => MutantControler.activeCannibals.Count == 1);
                    Assert.Equal("cannibal 3", MutantControler.activeCannibals[0].name);
                    Assert.Empty(MutantControler.activeBabies);
                    Assert.All(spawned, m => Assert.False(m));
                    WaitFor(() => Objects("Meat(Clone)").Any(m => m.transform.position.y == 10f));
                    WaitFor(() => output.ToString().Contains("[game] ground shakes: distance 1, magnitude 0."));
                    // save_game runs "save" in the game's debug console.
                    WaitFor(() => DebugConsole.GetInstance().Lines.LastOrDefault() == "save");
                    // Every line has been read, and the file is emptied.
                    Assert.Equal("", File.ReadAllText(Path.Combine(game, Data, "events.txt")));
                });
            }
            finally
            {
                // The console writer is restored even when an assertion inside fails.
                Console.SetOut(console);
            }
        }

        [Fact]
        public void NetCommandsFromTheClientRunOnTheDedicatedServerAndChopQuickly()
        {
            // One session folder is shared by the server process and the client in this process
            // through FOREST_SESSION.
            var session = Path.Combine(Bin, "scratch", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(session);
            // The server runs with the server build's mods for 900 frames and the role "server".
            var server = StartHost(MakeGame("TheForestDedicatedServer", ServerBin), 900,
                new Dictionary<string, string> { ["FOREST_ROLE"] = "server", ["FOREST_SESSION"] = session });
            var game = MakeGame("TheForest", Bin);
            // The client role is set for this process and cleared in finally, so later tests run
            // without a role.
            Environment.SetEnvironmentVariable("FOREST_ROLE", "client");
            Environment.SetEnvironmentVariable("FOREST_SESSION", session);
            try
            {
                InGame(game, Game.WorldScene, () =>
                {
                    var trees = UnityEngine.Object.FindObjectsOfType<TreeHealth>();
                    // tree 2 is damaged before the events arrive, to compare with tree 1 below.
                    trees.Single(t => t.name == "tree 2").DamageTree(1f);
                    // A chat event for the server only. Its arrival shows up in the server's
                    // output.
                    var chat = ChatEvent.Create(GlobalTargets.OnlyServer);
                    chat.Message = "hello";
                    chat.Send();
                    Send(game, "spawn_enemy", "kill_all_enemies_in_range", "player_chopchop");
                    // Quick chopping on the client keeps the player's energy up.
                    WaitFor(() => Cheats.InfiniteEnergy);
                    Player.RunFrames(30);
                    // The client leaves the world to the server: its own cannibals live on.
                    Assert.Equal(3, MutantControler.activeCannibals.Count);
                    // With player_chopchop active, one hit of 1 fells tree 1.
                    var tree = trees.Single(t => t.name == "tree 1");
                    tree.DamageTree(1f);
                    Assert.True(tree.Fallen);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("FOREST_ROLE", null);
                Environment.SetEnvironmentVariable("FOREST_SESSION", null);
            }

            // Only the game's lines from the server output are kept, with the 7-character "[game]
            // " prefix stripped.
            var world = Output(server).Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[game] ")).Select(l => l.Substring(7));
            // The server handled the chat, the spawn of two males, all deaths and the fall of tree
            // 1, in this order. tree 2's earlier damage does not fell it.
            Assert.Equal(new[] { "chat: hello", "spawned 2 male at (0.00, 0.00, 6.00) (leader)", "cannibal 1 died", "cannibal 2 died",
                "baby 1 died", "male died", "male died", "tree 1 falls" }, world);
        }

        [Fact]
        public void EnemyWithoutPropertiesIsStillSpawnedByItsName()
        {
            var game = MakeGame("TheForest", Bin);
            // commands.data is replaced by a single command line for spawn_enemy that names
            // dynamiteman.
            File.WriteAllText(Path.Combine(game, Data, "commands.data"), "{\"spawn_enemy\": \"spawn_enemy dynamiteman 4 1\"}");
            InGame(game, Game.WorldScene, () =>
            {
                Send(game, "spawn_enemy");
                // Exactly one object named fireman is spawned.
                WaitFor(() => Objects("fireman").Count() == 1);
            });
        }

        [Fact]
        public void AltEnemyIsTheForestOneOutsideAndTheCaveOneInCaves()
        {
            var game = MakeGame("TheForest", Bin);
            InGame(game, Game.WorldScene, () =>
            {
                Send(game, "spawn_enemy_alt");
                // Outside caves, spawn_enemy_alt spawns two males.
                WaitFor(() => Objects("male").Count() == 2);
                LocalPlayer.IsInCaves = true;
                Send(game, "spawn_enemy_alt");
                // In caves, the same event spawns one pale instead, and the two males stay.
                WaitFor(() => Objects("pale").Count() == 1);
                Assert.Equal(2, Objects("male").Count());
            });
        }

        [Fact]
        public void KeyFileRunsAtOnceKeepsItsLinesAndOverlappingGodModeEndsWithTheLastTimer()
        {
            var game = MakeGame("TheForest", Bin);
            // Custom command lines: god mode for 2, and kick_to_sky with the arguments 1, 20 and
            // 1.
            File.WriteAllText(Path.Combine(game, Data, "commands.data"), "{\"player_godmode\": \"player_godmode 2\", \"kick_to_sky\": \"kick_to_sky 1 20 1\"}");
            var keyFile = Path.Combine(game, Data, "events_key.txt");
            // The key file holds both events. Ctrl+H runs them without waiting for the events
            // file.
            File.WriteAllLines(keyFile, new[] { Line("player_godmode"), Line("kick_to_sky") });
            InGame(game, Game.WorldScene, () =>
            {
                // Both keys are held for two frames and then released.
                Player.RunFrames(2);
                Player.PressKey(KeyCode.LeftControl);
                Player.PressKey(KeyCode.H);
                Player.RunFrames(2);
                Player.ReleaseKey(KeyCode.H);
                Player.ReleaseKey(KeyCode.LeftControl);
                // Both events ran at once: god mode is on and the player moves upward at 20.
                Assert.True(Cheats.GodMode);
                Assert.Equal(20f, LocalPlayer.Rigidbody.velocity.y);
                // Unlike events.txt, the key file keeps both lines after running.
                Assert.Equal(2, File.ReadAllLines(keyFile).Length);

                // The flight's own god mode (1 s) ends inside the event's (2 s), which keeps it on.
                Player.RunFrames(60);
                // After 60 frames, god mode is still on.
                Assert.True(Cheats.GodMode);
                // God mode must end within 2 seconds.
                WaitFor(() => !Cheats.GodMode, 2);
            });
        }
    }
}
