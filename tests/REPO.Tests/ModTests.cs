/*
 * End-to-end tests that run the mod in a separate host process through the ModGame base. Each test
 * builds a scratch game folder and starts a websocket server that answers the mod's config request
 * and pushes event lines. It then reads the game's standard output and the mod's latest_log.txt
 * and looks for expected lines. The constructor gives the base the assemblies to copy, the config
 * reply, the room path, the loader command line, the default scene and three environment variable
 * names. Parallel test execution is turned off for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using SharedTests;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace REPO.Tests
{
    /// <summary>
    /// The mod runs as the game runs it: examples/DoorstopHost starts ModHelperUnity's preloader in a made-up
    /// REPO folder, the game stand-in builds the level, and a websocket-sharp server on 127.0.0.1
    /// does the client's part on the room /garvivik_repo.
    /// </summary>
    public class ModTests : ModGame
    {
        /// <summary>
        /// gameFiles are copied into the exe-named _Data/Managed folder, while modFiles and every
        /// .data file go to mods/. The order of the variables array matters: Start sets the first
        /// to the session folder, the second to the player number and the third to "2".
        /// </summary>
        public ModTests() : base("REPO", new[] { "UnityEngine.CoreModule", "Assembly-CSharp", "PhotonUnityNetworking", "Unity.InputSystem" },
            new[] { "InteractiveMod", "ModHelperUnity", "ModHelper", "EventsIO", "WebSocketIO", "websocket-sharp", "0Harmony", "Newtonsoft.Json", "Mono.Cecil" },
            "{\"ApplySpawnEventsForAll\": true, \"ApplyEffectEventsForAll\": true}", "/garvivik_repo",
            "mods/ModHelperUnity.dll --entry ModHelperUnity.Preloader.Main", "Level", new[] { "PHOTON_ROOM", "PHOTON_ACTOR", "PHOTON_PLAYERS" })
        {
        }

        /// <summary>
        /// Runs 120 frames through MainMenu and then Level, with the server sending a single event.
        /// </summary>
        [Fact]
        public void StartMakesServicesOpensTheReaderRegistersEveryCommandAndPatches()
        {
            // The menu first: the mod outlives the change of scene, and the event sent in the menu runs in the level.
            var (output, log) = Run("start", 120, new[] { "hurt_player_amount" }, scenes: "MainMenu,Level");

            Assert.Contains("init mod services", log);
            Assert.Contains(" connected", log);
            // Builds the expected ids by reflection: every concrete class in the mod assembly that
            // implements IRepoStandaloneCommand is created through its parameterless constructor
            // and its Id is read. Both lists are sorted, so registration order does not matter.
            var ids = typeof(REPO_standalone.InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(REPO_standalone.Commands.Interfaces.IRepoStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => ((ModHelper.Interfaces.IConsoleCommand)Activator.CreateInstance(t)).Id).OrderBy(s => s).ToArray();
            // The pattern accepts only lower-case letters and underscores, so an id with any other
            // character is not collected and the equality below fails.
            var registered = Regex.Matches(log, "init command '([a-z_]+)' complete").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
            Assert.Equal(ids, registered);
            // The command count follows the reflection result, but the timer count is fixed at 14.
            Assert.Contains($"found {ids.Length} commands and 14 timers", log);
            Assert.Contains("mod initiation ends", log);
            Assert.DoesNotContain("MainPatcher error", log);
            Assert.DoesNotContain("[ERROR]", log);
            // The event was sent while the menu was loaded, so finding this line shows it still
            // ran.
            Index(output, "[game] Player 1 hurt 30");
            // Exactly one OnDestroy line is allowed across both scenes.
            Assert.Single(Regex.Matches(log, "InteractiveMod OnDestroy"));
        }
    
        [Fact]
        public void HostRunsEventsAgainstTheLevelAndNotifiesTruckChatAndUI()
        {
            // Ten events over 1200 frames; restore_stamina is the last one, sent after
            // explode_player.
            var (output, log) = Run("host", 1200, new[] { "teleport_player_rnd_point_rnd_room", "hurt_player_amount", "heal_player_amount",
                "spawn_item", "spawn_enemy", "set_player_speed_mult", "change_mouse_speed_x", "add_extract_goal", "explode_player", "restore_stamina" });

            Assert.Contains("[game] Player 1 spawned at", output);
            // Health 100 minus 30 gives 70, and the heal below adds 20 for 90. Index only checks
            // that each line is present, not their order.
            Index(output, "[game] Player 1 hurt 30, health 70");
            Index(output, "[game] Player 1 healed 20, health 90");
            Index(output, "[game] Item Grenade Explosive(Clone) battery 100%");
            // register item must appear exactly once, so this checks a count rather than just
            // presence.
            Assert.Equal(1, Regex.Matches(log, "register item").Count);
            Index(output, " custom mob [Duck] [0]");
            Assert.Matches("semi spawn '[^']* custom mob \\[Duck\\] \\[0\\]' patcher", log);
            // Index returns a position, which lets the next line require the reset to 1 after the
            // 1.5 multiplier.
            int speed = Index(output, "[game] speed multiplier 1.5 for 2 s");
            Assert.True(Index(output, "[game] speed multiplier back to 1") > speed);
            int mouse = Index(output, "[game] mouse x 2.5");
            // The search starts at the mouse x 2.5 position, so only a later reset counts. IndexOf
            // gives -1 when the text is absent, and -1 fails the greater-than check.
            Assert.True(output.IndexOf("[game] mouse x 1", mouse, StringComparison.Ordinal) > mouse);
            Index(output, "[game] haul goal 1200");
            Index(output, "[game] Player 1 died");
            // spawn_item is reported in the truck chat with its arrow markers, while
            // explode_player below goes to the mission text.
            Index(output, "[game] truck chat: {arrowright}viewer_spawn_item activated 'Spawn item'{arrowleft}");
            Index(output, "[game] mission text: viewer_explode_player activated 'Explode player'");
            // With no player alive, the next event waits with the reader.
            Assert.DoesNotContain("restore_stamina", log.Substring(log.IndexOf("found 47 events")));
            Assert.DoesNotContain("Exception", output + log);
        }
    
        [Fact]
        public void ClientSendsANetworkEventToTheMasterWhichRunsItForTheClientsAvatar()
        {
            // A single server sends both events, and only the client's game is pointed at its
            // port. The host's game gets an unused free port, so it receives no events.
            var server = Serve(new[] { "spawn_item", "heal_player_amount" }, out int port);
            try
            {
                // Two players in one Photon room: the host (actor 1) has no events, the client (actor 2) gets them.
                var hostGame = MakeGame("session_host", FreePort());
                var clientGame = MakeGame("session_client", port);
                // Both processes get the same room folder, named after the host folder plus _room,
                // as the session variable. Player numbers 1 and 2 become the player variable.
                var room = Path.Combine(hostGame, "..", Path.GetFileName(hostGame) + "_room");
                // Both processes are started before either is waited on, so they run at the same
                // time.
                var hostRun = Start(hostGame, 900, room, 1);
                var clientRun = Start(clientGame, 900, room, 2);
                // The client is finished first, then the host; each Finish waits up to the base
                // timeout.
                var (clientOutput, clientLog) = Finish(clientRun, clientGame);
                var (hostOutput, hostLog) = Finish(hostRun, hostGame);

                Index(clientLog, "Try to execute network event: 'spawn_item'");
                Index(clientOutput, "[game] truck chat: {arrowright}viewer_spawn_item activated 'Spawn item'{arrowleft}");
                // The client's output must not show the item, while the host's output below does.
                Assert.DoesNotContain("[game] Item Grenade Explosive", clientOutput);
                Index(hostLog, "ChaosModNetwork->ClientEventRPC spawn_item for 2001");
                Index(hostLog, "ChaosModNetwork->ProcessNetworkEvents 'spawn_item Item_Grenade_Explosive 1 0' for Player 2");
                Index(hostLog, "master network spawn item 'Item Grenade Explosive'");
                Index(hostOutput, "[game] Item Grenade Explosive(Clone) battery 100%");
                Index(hostOutput, "[game] mission text: viewer_spawn_item activated 'Spawn item'");
                // The host shows the notice only as mission text, never in the truck chat.
                Assert.DoesNotContain("[game] truck chat", hostOutput);

                // The heal appears in the client's own output for Player 2, while the host only
                // shows the mission text.
                Index(clientOutput, "[game] Player 2 healed 20");
                Index(hostOutput, "[game] mission text: viewer_heal_player_amount activated 'Heal player amount'");
                Assert.DoesNotContain("Exception", clientOutput + clientLog + hostOutput + hostLog);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion fails.
                server.Stop();
            }
        }
    
        [Fact]
        public void EveryOtherCommandRunsOnceWithoutAnException()
        {
            // Reads the commands.data shipped in the test output folder, not the one in a game
            // folder.
            var shipped = File.ReadAllText(Path.Combine(Bin, "commands.data"));
            // Takes every "id": "command" pair in the file. ToDictionary throws if the file
            // repeats an id.
            var lines = Regex.Matches(shipped, "\"([a-z_]+)\": \"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            var tried = new[] { "teleport_player_rnd_point_rnd_room", "hurt_player_amount", "heal_player_amount", "spawn_item", "spawn_enemy",
                "set_player_speed_mult", "change_mouse_speed_x", "add_extract_goal", "explode_player" };
            // Deaths come last but one, so that the revivals find a dead player.
            var others = lines.Keys.Except(tried).OrderBy(id => id.StartsWith("resurrect") ? 2 : id.StartsWith("explode") ? 1 : 0).ToArray();
            // The count ties the test to the shipped file: adding or removing a command changes
            // it.
            Assert.Equal(38, others.Length);
            // All 38 command lines are joined with ';' into the single event 'others'. They run in
            // sorted order: plain commands (key 0), then explode ones (1), then resurrect ones
            // (2). OrderBy is stable, so ties keep the file's order.
            var commands = "{\"others\": \"" + string.Join(";", others.Select(id => lines[id])) + "\"}";

            // Provides the template word used in notices and the display name of the 'others'
            // event.
            var langs = "{\"%template_msg%\": {\"en\": \"activated\"}, \"others\": {\"en\": \"Others\"}}";

            var (output, log) = Run("others", 600, new[] { "others" }, commands, langs);

            // Each command line must be logged as processed; Index does not check their order.
            foreach (var id in others)
                Index(log, "UtilityConsole.RunCommand: process '" + lines[id] + "'");
            Assert.DoesNotContain("execute command error", log);
            Assert.DoesNotContain("Exception", output + log);
            Index(log, "Event 'others' executing is completed");
        }
    }
}
