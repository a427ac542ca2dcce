/*
 * Runs the Golf mod end to end through the ModGame base class and checks the game's output and the
 * mod's log for expected lines. Each single-game test starts a run with a name, a frame count and
 * the event ids the websocket server will send, then searches both texts. An Index call that is
 * given an earlier match's position as its last argument checks that one line comes after another.
 * The session test starts a host game and a client game that share one session folder, finishes
 * the client before the host, and stops its websocket server in finally. Test parallelization is
 * disabled for the whole assembly, so the game runs take place one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using SharedTests;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Golf.Tests
{
    /// <summary>
    /// The mod runs as the game runs it: examples/DoorstopHost starts ModLoader's Doorstop entry in a made-up game
    /// folder, the game stand-in builds the menu and then the course, and a websocket-sharp server on
    /// 127.0.0.1 does the client's part on the room /garvivik_sbgolf.
    /// </summary>
    public class ModTests : ModGame
    {
        /// <summary>
        /// Player 2's id as it appears in the client's log line for the event it sends to the host.
        /// </summary>
        private const string Player2 = "76561198000000002";

        /// <summary>The menu, where ModLoader attaches the mod after 5 s, then the course; frames (at least 360) for each.</summary>
        public ModTests() : base("Game", new[] { "UnityEngine.CoreModule", "Assembly-CSharp", "Mirror", "Unity.InputSystem" },
            new[] { "InteractiveMod", "ModLoader", "ModHelperUnity", "ModHelper", "EventsIO", "WebSocketIO", "websocket-sharp", "0Harmony", "Newtonsoft.Json", "Mono.Cecil" },
            "{\"applyEffectsToAll\": true}", "/garvivik_sbgolf", "mods/ModLoader.dll", "menu,course", new[] { "MIRROR_SESSION", "MIRROR_PLAYER", "MIRROR_PLAYERS" })
        {
        }

        [Fact]
        public void StartOpensTheReaderRegistersEveryCommandAndAppliesTheChatPatch()
        {
            // A run named start, lasting 360 frames, in which the server sends no events, so only
            // loading is checked: the connection, command registration and the chat patch.
            var (output, log) = Run("start", 360, new string[0]);

            Assert.Contains(" connected", log);
            // Creates every concrete IInternalStandaloneCommand class with its parameterless
            // constructor to read its Id. Both this list and the list from the log are sorted, so
            // the order of registration does not matter.
            var ids = typeof(brivavel.InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(brivavel.Commands.Interfaces.IInternalStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => ((ModHelper.Interfaces.IConsoleCommand)Activator.CreateInstance(t)).Id).OrderBy(s => s).ToArray();
            // Takes the ids from the log's init lines. The pattern matches only lowercase letters
            // and underscores, so an id with any other character would be left out and the
            // equality check below would fail.
            var registered = Regex.Matches(log, "init command '([a-z_]+)' complete").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
            // Adding or removing a command class changes this count, so the literal here has to
            // change with it.
            Assert.Equal(26, ids.Length);
            Assert.Equal(ids, registered);
            Assert.Contains("found 26 commands and 9 timers", log);
            Assert.Contains("found 26 events", log);
            Assert.Contains("MainPatcher init", log);
            Assert.DoesNotContain("MainPatcher error", log);
            // The course scene has to load, which shows the run got past the menu.
            Index(log, "scene loaded: course");
            Assert.DoesNotContain("Exception", output + log);
        }

        [Fact]
        public void HostRunsEventsOnTheCourseAndTheHostSidePartsForTheOtherPlayer()
        {
            // Nine events over 1200 frames. Each timed effect below must show both its start line
            // and its end line within that time.
            var (output, log) = Run("host", 1200, new[] { "lock_camera", "speed_boost", "jump_power", "give_item", "laser_strike",
                "mines_surround", "teleport_shuffle_players", "knock_out", "head_scale_up" });

            int locked = Index(output, "[game] camera input disabled");
            // The enable line is searched for only after the disable line, so the camera lock has
            // to end during the run.
            Index(output, "[game] camera input enabled", locked);
            Index(output, "[game] Player 1 speed boost for 10 s");
            // Jump speed goes to 16 and the spring boots line shows 40. The later 8, found after
            // the 16, is the restored value.
            int jump = Index(output, "[game] jump speed 16");
            Index(output, "[game] spring boots jump speed 40");
            Index(output, "[game] jump speed 8", jump);
            Index(output, "[game] Player 1 got ");
            Index(output, "[game] Player 2 got ");
            // There are three lasers for each player, because applyEffectsToAll is on in the
            // settings passed to the base and the host also runs the strike for player 2.
            Assert.Equal(3, Regex.Matches(output, @"\[game\] orbital laser at .* by Player 1").Count);
            Assert.Equal(3, Regex.Matches(output, @"\[game\] orbital laser at .* by Player 2").Count);
            // Player 1's five mines must be the StandardLandmineRearm kind with a y of 0.00. For
            // player 2 only the count is checked.
            Assert.Equal(5, Regex.Matches(output, @"\[game\] landmine \(StandardLandmineRearm\) at \(.*, 0\.00, .*\) by Player 1").Count);
            Assert.Equal(5, Regex.Matches(output, @"\[game\] landmine .* by Player 2").Count);
            // Both teleport lines are searched for after the player leaves the golf cart.
            int cart = Index(output, "[game] Player 1 left the golf cart");
            Index(output, "[game] Player 1 teleported to (4.00, 0.00, 0.00)", cart);
            Index(output, "[game] Player 2 teleported to (0.00, 0.00, 0.00)", cart);
            // The knockout has to end in state None after it starts.
            int knocked = Index(output, "[game] Player 1 knockout state Knockout");
            Index(output, "[game] Player 1 knockout state None", knocked);
            // The head scale goes to 1.5 and then back to 1.
            int head = Index(output, "[game] Player 1 head scale (1.50, 1.50, 1.50)");
            Index(output, "[game] Player 1 head scale (1.00, 1.00, 1.00)", head);
            // The mod's own chat messages to the other players never reach the game's chat.
            Assert.DoesNotContain("[game] chat", output);
            // The last event of the nine completes in the log within the 1200 frames.
            Index(log, "Event 'head_scale_up' executing is completed");
            Assert.DoesNotContain("Exception", output + log);
            Assert.DoesNotContain("[ERROR]", log);
        }

        [Fact]
        public void ClientSendsItsEventAsAChatMessageWhichTheHostSwallowsQueuesAndRuns()
        {
            // Serve starts a websocket server that sends give_item and reports its port. Only the
            // client game gets that port. The host gets a free port of its own, so only the client
            // receives the event.
            var server = Serve(new[] { "give_item" }, out int port);
            try
            {
                // Two players in one Mirror session: the host (player 1) has no events, the client (player 2) gets them.
                var hostGame = MakeGame("session_host", FreePort());
                var clientGame = MakeGame("session_client", port);
                // Both games use one session folder next to the host's folder, named after it with
                // "_session" added.
                var session = Path.Combine(hostGame, "..", Path.GetFileName(hostGame) + "_session");
                // The last argument, 1 or 2, is the player number; player 1 is the host.
                var hostRun = Start(hostGame, 600, session, 1);
                var clientRun = Start(clientGame, 600, session, 2);
                var (clientOutput, clientLog) = Finish(clientRun, clientGame);
                var (hostOutput, hostLog) = Finish(hostRun, hostGame);

                // The lines below trace one event in order of its path: the client sends it to the
                // host, the host's chat callback picks it up, the host processes it for Player2
                // and gives items to both players, and then the client runs its own part.
                Index(clientLog, $"ChaosModNetwork->ActivateEventOnHostSide triggered for {Player2} give_item");
                Index(hostLog, "ChaosModNetwork->ActivateHostEvent_ChatCallback triggered");
                Index(hostLog, $"ChaosModNetwork->ProcessNetworkEvents_OnHostSide event id give_item for {Player2}");
                Index(hostOutput, "[game] Player 1 got ");
                Index(hostOutput, "[game] Player 2 got ");
                Index(clientLog, "ChaosModNetwork->ProcessNetworkEvents_OnClientSide event id give_item for 18446744073709551615");
                Index(clientLog, "Event 'give_item' executing is completed");
                // Items are the host's to give.
                Assert.DoesNotContain(" got ", clientOutput);
                // Neither game's chat shows the mod's messages.
                Assert.DoesNotContain("[game] chat", hostOutput + clientOutput);
                Assert.DoesNotContain("Exception", clientOutput + clientLog + hostOutput + hostLog);
            }
            finally
            {
                // The server is stopped in finally, so a failed assertion does not leave it
                // listening on its port.
                server.Stop();
            }
        }

        [Fact]
        public void EveryOtherCommandRunsOnceWithoutAnException()
        {
            // Reads the shipped commands.data and maps each id to its command line, using a regex
            // over "id": "line" pairs. A value stops at its first double quote.
            var shipped = File.ReadAllText(Path.Combine(Bin, "commands.data"));
            var lines = Regex.Matches(shipped, "\"([a-z_]+)\": \"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // The nine ids that the host test already covers.
            var tried = new[] { "lock_camera", "speed_boost", "jump_power", "give_item", "laser_strike", "mines_surround", "teleport_shuffle_players", "knock_out", "head_scale_up" };
            var others = lines.Keys.Except(tried).ToArray();
            // 17 plus the nine ids already tried makes the 26 shipped commands.
            Assert.Equal(17, others.Length);
            // Joins the remaining command lines with semicolons into one event named others, so a
            // single event runs all 17 commands.
            var commands = "{\"others\": \"" + string.Join(";", others.Select(id => lines[id])) + "\"}";

            // Passes the joined command set and an English name for the others event to the run.
            var (output, log) = Run("others", 900, new[] { "others" }, commands, "{\"others\": {\"en\": \"Others\"}}");

            foreach (var id in others)
                Index(log, "UtilityConsole.RunCommand: process command " + id);
            Index(log, "Event 'others' executing is completed");
            Assert.DoesNotContain("Exception", output + log);
            Assert.DoesNotContain("[ERROR]", log);
        }
    }
}
