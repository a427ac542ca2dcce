/*
 * Runs the PEAK mod end to end through ModGame, with the scenes Title, Airport and Level and
 * Photon session settings, and checks the game output and the mod log. Session starts two
 * websocket servers and two games in one room folder, with the host as actor 1 and the client as
 * actor 2. It staggers their starts by 2 s and finishes the client before the host. The tests
 * cover loading and the wait at the airport, effects the master runs for both players, an event
 * the client sends to the master, and all remaining shipped commands in one event. Test
 * parallelization is disabled for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using SharedTests;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PEAK.Tests
{
    /// <summary>
    /// The mod runs as the game runs it: examples/DoorstopHost starts ModLoader in a made-up PEAK
    /// folder, the game stand-in builds the scenes Title, Airport and Level, and a websocket-sharp server
    /// on 127.0.0.1 does the client's part on the room /garvivik_peak.
    /// </summary>
    public class ModTests : ModGame
    {
        /// <summary>
        /// applyEffectsToAll and applySpawnItemsToAll are both on, so effects and items reach the
        /// other player in the session tests.
        /// </summary>
        public ModTests() : base("PEAK", new[] { "UnityEngine.CoreModule", "Assembly-CSharp", "PhotonUnityNetworking", "Unity.InputSystem" },
            new[] { "ModLoader", "InteractiveMod", "ModHelperUnity", "ModHelper", "EventsIO", "WebSocketIO", "websocket-sharp", "0Harmony", "Newtonsoft.Json" },
            "{\"applyEffectsToAll\": true, \"applySpawnItemsToAll\": true}", "/garvivik_peak",
            "mods/ModLoader.dll", "Title,Airport,Level", new[] { "PHOTON_ROOM", "PHOTON_ACTOR", "PHOTON_PLAYERS" }, 180000)
        {
        }

        /// <summary>Host (actor 1) and client (actor 2) in one Photon room, each with its own client room's events.</summary>
        private ((string output, string log) host, (string output, string log) client) Session(string name, string[] hostEvents, string[] clientEvents, bool clientFirst)
        {
            // Each side gets its own server. An empty event array gives a server that sends
            // nothing.
            var hostServer = Serve(hostEvents, out int hostPort);
            var clientServer = Serve(clientEvents, out int clientPort);
            try
            {
                var hostGame = MakeGame(name + "_host", hostPort);
                var clientGame = MakeGame(name + "_client", clientPort);
                // The room folder sits next to the host's folder and is named after it with
                // "_room" added.
                var room = Path.Combine(hostGame, "..", Path.GetFileName(hostGame) + "_room");
                // The player who receives the other's messages starts 2 s ahead, so its level is there when they come.
                var first = clientFirst ? Start(clientGame, 900, room, 2) : Start(hostGame, 900, room, 1);
                System.Threading.Thread.Sleep(2000);
                var second = clientFirst ? Start(hostGame, 900, room, 1) : Start(clientGame, 900, room, 2);
                // The games start in an order set by clientFirst; this tuple puts them back as
                // host and client either way.
                var (hostRun, clientRun) = clientFirst ? (second, first) : (first, second);
                // The client is finished before the host, and the results are returned as host,
                // then client.
                var client = Finish(clientRun, clientGame);
                return (Finish(hostRun, hostGame), client);
            }
            finally
            {
                // Both servers are stopped even when starting or finishing a game throws.
                hostServer.Stop();
                clientServer.Stop();
            }
        }

        [Fact]
        public void StartRegistersEveryCommandAndTakesEventsOnlyOutsideTitleAndAirport()
        {
            // A single knockdown event over 420 frames.
            var (output, log) = Run("start", 420, new[] { "knockdown" });

            var ids = typeof(peak_standalone.InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(peak_standalone.Commands.Interfaces.IInternalStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => ((ModHelper.Interfaces.IConsoleCommand)Activator.CreateInstance(t)).Id).OrderBy(s => s).ToArray();
            var registered = Regex.Matches(log, "init command '([a-z_]+)' complete").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
            // Unlike the Golf test, the count is not fixed here; the summary line is checked
            // against ids.Length.
            Assert.Equal(ids, registered);
            Assert.Contains($"found {ids.Length} commands and 17 timers", log);
            Assert.Contains("mod initiation ends", log);
            Assert.Contains(" connected", log);
            // The event arrives in the title scene, waits through the airport (its warning on screen) and runs in the level.
            int airport = Index(output, "[game] scene Airport");
            int warning = Index(output, " Events wait until the plane has left the airport.", airport);
            int level = Index(output, "[game] scene Level", warning);
            Index(output, "[screen off] ", level);
            Index(output, "[game] Player 1 falls for 8 s", level);
            Index(output, "[screen] VIEWER_KNOCKDOWN KNOCKDOWN", level);
            // If either line is missing, IndexOf gives -1 and the comparison fails, so this also
            // checks that both lines are present.
            Assert.True(log.IndexOf("Try to execute event: 'knockdown'") > log.IndexOf("scene loaded: Level"));
            Assert.DoesNotContain("[ERROR]", log);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void MasterRunsEventsAgainstTheGameAndHostPartsForTheOtherPlayer()
        {
            // clientFirst is true because the client receives the master's messages. add_status is
            // sent twice.
            var (host, client) = Session("master", new[] { "items_rain", "teleport_to_random_player", "infinite_stamina", "drop_backpack", "knockdown",
                "spawn_enemy", "add_status", "add_status", "revive_player", "give_item", "jump_power" }, new string[0], true);

            Index(host.output, "[screen] VIEWER_ITEMS_RAIN ITEMS RAIN");
            // At least two Apple or Flare clones must appear at a y of 14.00.
            Assert.True(Regex.Matches(host.output, @"\[game\] (Apple|Flare)\(Clone\) at \(.*, 14\.00, ").Count >= 2);
            Index(host.output, "[game] Player 1 warped to (3.00, 4.20, 0.00)");
            // The inner Index finds True; the outer Index looks for False after it, so stamina has
            // to return to normal.
            Index(host.output, "[game] Player 1 infinite stamina False", Index(host.output, "[game] Player 1 infinite stamina True"));
            Index(host.output, "[game] Player 1 dropped Backpack from slot 3");
            Index(host.output, "[game] Player 1 falls for 8 s");
            Index(host.output, "[game] tornado follows Player 1 for 5-5 s");
            Index(host.output, "[game] Player 1 statuses cleared", Index(host.output, "[game] Player 1 Injury 1"));
            // Gravity goes to 40 and then back to 15.
            Index(host.output, "[game] Player 1 jump gravity 15", Index(host.output, "[game] Player 1 jump gravity 40"));
            // The master gives the item to the other player too, which both see picked up.
            Index(host.output, "[game] Player 2 picked up ");
            Index(client.output, "[game] Player 2 picked up ");

            // Effects for everyone run on the client as well; the master's teleport does not.
            Index(client.log, "ProcessNetworkEvents_OnClientSide event id infinite_stamina for -42");
            Index(client.output, "[game] Player 2 infinite stamina True");
            Index(client.output, "[game] Player 2 dropped Backpack from slot 3");
            Index(client.output, "[game] Player 2 falls for 8 s");
            Index(client.output, "[game] Player 2 statuses cleared");
            Index(client.output, "[game] Player 2 jump gravity 40");
            // The teleport never reaches the client's log.
            Assert.DoesNotContain("event id teleport_to_random_player", client.log);
            Assert.DoesNotContain("[ERROR]", host.log + client.log);
            // The output is checked for "Error" in any form, which is broader than the log's
            // [ERROR] tag.
            Assert.DoesNotContain("Error", host.output + client.output);
            Assert.DoesNotContain("Exception", host.output + client.output);
        }

        [Fact]
        public void ClientSendsItsEventToTheMasterWhichRunsIt()
        {
            // clientFirst is false: the host receives the client's messages, so it starts first.
            var (host, client) = Session("client", new string[0], new[] { "teleport_to_random_player", "knockdown" }, false);

            Index(client.log, "ChaosModNetwork->RequestEventRPC triggered for 2001 teleport_to_random_player");
            Index(host.log, "ChaosModNetwork->ActivateClientEventRPC triggered for 2001 teleport_to_random_player");
            Index(host.log, "ProcessNetworkEvents_OnHostSide event id teleport_to_random_player for 2001");
            // The master moves the client's character above the master's; the client shows the notice.
            Index(host.output, "[game] Player 2 warped to (0.00, 4.20, 0.00)");
            Index(client.output, "[game] Player 2 warped to (0.00, 4.20, 0.00)");
            Index(client.output, "[screen] VIEWER_TELEPORT_TO_RANDOM_PLAYER TELEPORT TO RANDOM PLAYER");
            // The notice appears only on the client.
            Assert.DoesNotContain("[screen] VIEWER_TELEPORT", host.output);
            // An effect for everyone runs on the master and comes back to the client.
            Index(host.log, "ProcessNetworkEvents_OnHostSide event id knockdown for 2001");
            Index(host.output, "[game] Player 1 falls for 8 s");
            Index(client.output, "[game] Player 2 falls for 8 s");
            Assert.DoesNotContain("[ERROR]", host.log + client.log);
            Assert.DoesNotContain("Exception", host.output + client.output);
        }

        [Fact]
        public void EveryOtherCommandRunsOnceWithoutAnException()
        {
            var shipped = File.ReadAllText(Path.Combine(Bin, "commands.data"));
            var lines = Regex.Matches(shipped, "\"([a-z_]+)\": \"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // The ten ids covered by the master test; add_status is listed once.
            var others = lines.Keys.Except(new[] { "items_rain", "teleport_to_random_player", "infinite_stamina", "drop_backpack", "knockdown",
                "spawn_enemy", "revive_player", "add_status", "give_item", "jump_power" }).ToArray();
            // There are 38 shipped commands besides these ten.
            Assert.Equal(38, others.Length);
            var commands = "{\"others\": \"" + string.Join(";", others.Select(id => lines[id])) + "\"}";
            // Language strings for airplane_warning and for the others event.
            var langs = "{\"airplane_warning\": {\"en\": \"Wait\"}, \"others\": {\"en\": \"Others\"}}";

            // The master of a room of two, whose other player is away: the commands for all players find someone to act on.
            var server = Serve(new[] { "others" }, out int port);
            try
            {
                var game = MakeGame("others", port, commands, langs);
                // A single game as actor 1, with its own room folder at the game path plus
                // "_room".
                var (output, log) = Finish(Start(game, 600, game + "_room", 1), game);

                foreach (var id in others)
                    Index(log, "UtilityConsole.RunCommand: process command " + lines[id].Substring(0, Math.Min(40, lines[id].Length)));
                Index(log, "Event 'others' executing is completed");
                // No command may report an execute error.
                Assert.DoesNotContain("execute command error", log);
                Assert.DoesNotContain("Exception", output + log);
                Assert.DoesNotContain("Error", output);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
