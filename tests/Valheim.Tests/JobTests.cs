/*
 * Runs the Valheim mod end to end. Each test makes a Game with a free port for the room and opens
 * a Client room on that port. It then starts one or two hosts for a set number of seconds, waits
 * for them to exit, and checks the "[game] " output lines and the mod's interactive_mod_log.txt.
 * One test maps an event key to every command and checks start-up, the connection and each
 * command's validation. Another sends a list of events and checks each effect in the world and its
 * on-screen notice. The last joins a second host to a listening one and checks that a command for
 * all players reaches the other player as well.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Valheim.Tests
{
    /// <summary>The mod's jobs, run as the game runs it: BepInEx's part by examples/BepInExHost, the events from the client's room.</summary>
    public class JobTests
    {
        /// <summary>Every command InitCommands registers, one event each.</summary>
        private static readonly string[] CommandIds =
        {
            "custom_spawn", "change_model", "kill_all", "god_mod", "weather", "status_effect", "status_effect_poison", "status_effect_burning",
            "test_spawn_projectile", "spawn_meteor", "repair_all", "give_item", "spawn_road", "drop_inventory", "acid_rain", "meteor_rain",
            "give_random_item", "weather_roots", "spawn_fx", "spawn_single_fx", "spawn_damage_fx", "full_heal_and_stamina", "spawn_in_water",
            "player_clearstatus", "player_recall", "items_removedrops", "player_addskill", "change_speed", "give_item_inv", "items_rain",
            "player_skiptime", "custom_spawn_animal", "da_spawn", "da_spawn_water", "da_spawn_animal", "da_spawn_debug_armor"
        };

        [Fact]
        public void StartLoadsThePluginOpensTheRoomPatchesTheGameAndRegistersTheCommandsWhenTheWorldIsReady()
        {
            int port = Game.FreePort();
            var game = new Game("start", port);
            // An empty .debug file in the plugin folder turns on the mod's debug logging.
            File.WriteAllText(Path.Combine(game.Plugin, ".debug"), "");
            // Builds an object such as {"e0": "custom_spawn", "e1": "change_model", …}, with each
            // key numbered by the id's position.
            File.WriteAllText(Path.Combine(game.Plugin, "commands.data"),
                "{" + string.Join(",", CommandIds.Select((id, i) => $"\"e{i}\": \"{id}\"")) + "}");
            // A room with no events; it only answers the mod's config request, which is asserted
            // while the room is still open.
            using (var client = new Client(port, "Bob"))
            {
                var host = game.Start("Alice", 3);
                // A 3-second run, given up to 60 s to finish.
                Assert.True(host.WaitForExit(60000));
                Assert.Contains(client.Received, m => m.Contains("\"config\""));
            }

            Assert.Contains(game.Output, l => l != null && l.EndsWith("] plugin init finished"));
            var log = game.Log;
            Assert.Contains(" connected", log);
            Assert.DoesNotContain("onUpdate error", log);
            Assert.DoesNotContain(game.Output, l => l != null && l.StartsWith("Exception"));
            // Counts log lines rather than matches, so each command must produce exactly one
            // validation line.
            Assert.Equal(CommandIds.Length, log.Split('\n').Count(l => l.Contains("IsValidCommandLine: check command")));
            Assert.DoesNotContain("can't find custom command", log);
            // The patches run: the world's end reaches the mod through Game.OnDestroy.
            Assert.Contains("Game OnDestroy prefix", log);
            // The message shown while no event source is running yet still reaches the game
            // console.
            Assert.Contains(game.Output, l => l != null && l.StartsWith("[game] Console: s Waiting until an integration will be started in the PC application"));
        }
    

        [Fact]
        public void EventsRunTheirCommandsInTheWorldAndShowTheirNotices()
        {
            int port = Game.FreePort();
            var game = new Game("events", port);
            // Every event comes from user Bob. Each one is expected to show one centred notice,
            // checked at the end.
            var events = new[] { "give_item", "custom_spawn", "kill_all", "spawn_meteor", "status_effect", "weather", "full_heal_and_stamina",
                "items_rain", "player_skiptime", "night", "god_mod" };
            using (new Client(port, "Bob", events))
            {
                // A 30-second run with up to 90 s to finish, giving the events time to play out in
                // turn.
                var host = game.Start("Alice", 30);
                Assert.True(host.WaitForExit(90000));
            }

            Assert.Single(game.Lines("[game] Wood(Clone) x5 at (0.00, 33.00, 3.00), quality 1, crafter \"Bob\""));
            // Two Skeletons are spawned at level 2 with full health, and both die later.
            Assert.Equal(2, game.Lines("[game] Skeleton(Clone) \"Bob\" at").Count(l => l.EndsWith("level 2, health 40/40")));
            Assert.Equal(2, game.Lines("[game] Skeleton(Clone) \"Bob\" died").Length);
            // The meteor's hit is the mod's: 8 to 12 physical and as much elemental damage, whatever the projectile's own.
            Assert.Single(game.Lines("[game] projectile_meteor(Clone) hit at"));
            // The damage is the fifth space-separated token, for example "[game]",
            // "Player(Clone)", "\"Human\"", "took", then the number. InvariantCulture parses the
            // decimal point whatever the machine's locale.
            var damage = float.Parse(game.Lines("[game] Player(Clone) \"Human\" took ").Single().Split(' ')[4], System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(damage, 16f, 24f);
            Assert.Contains("[game] Alice: status effects Burning", game.Output);
            // The weather goes from clear to rain and back to clear.
            Assert.Equal(new[] { "[game] EnvMan: environment Clear", "[game] EnvMan: environment Rain", "[game] EnvMan: environment Clear" }, game.Lines("[game] EnvMan"));
            Assert.Contains("[game] Alice: stamina 100/100", game.Output);
            // At least one single Wood or Stone item dropped at a height of 45.
            Assert.NotEmpty(game.Lines("[game] ").Where(l => (l.StartsWith("[game] Wood(Clone) x1") || l.StartsWith("[game] Stone(Clone) x1")) && l.Contains(", 45.00, ")));
            Assert.Single(game.Lines("[game] ZNet: time set to 10"));
            var console = game.Lines("[game] Console");
            // Exactly four console lines, in this order: cheats on, the waiting message, the
            // connection message and the time-of-day change.
            Assert.Equal(4, console.Length);
            Assert.Equal("[game] Console: devcommands (cheats on)", console[0]);
            Assert.StartsWith("[game] Console: s Waiting until an integration will be started", console[1]);
            Assert.EndsWith(" connected!", console[2]);
            Assert.Equal("[game] Console: tod 0.9", console[3]);
            Assert.Equal(new[] { "[game] Alice: god mode on", "[game] Alice: god mode off" }, game.Lines("[game] Alice: god mode"));
            // One centred notice per event sent.
            Assert.Equal(events.Length, game.Lines("[game] MessageHud Center: Bob ").Length);
            // No routed RPC call failed to find its function.
            Assert.Empty(game.Lines("[game] ZRoutedRpc: no function"));
        }

        [Fact]
        public void CommandForAllPlayersRunsOnTheOtherPlayerThroughTheRoutedRpc()
        {
            // Three ports: the server game's room, which the Client listens on, the game network
            // port, and a room port for the client game. Nothing listens on the last one, so only
            // the server's mod receives the god_mod event.
            int port = Game.FreePort(), gamePort = Game.FreePort();
            var server = new Game("server", port);
            var client = new Game("client", Game.FreePort());
            using (new Client(port, "Bob", "god_mod"))
            {
                // The joining host starts first and runs 9 seconds against the listening host's 8.
                var joined = client.Start("Carol", 9, "--connect", gamePort.ToString());
                var host = server.Start("Alice", 8, "--listen", gamePort.ToString());
                Assert.True(host.WaitForExit(60000));
                Assert.True(joined.WaitForExit(60000));
            }

            // The client host reports the network peer as connected.
            Assert.Contains("[game] ZNet: peer connected", client.Output);
            // Carol's god mode turns on and then off on the client host, so the command reached
            // the other player as well as Alice on the server.
            Assert.Equal(new[] { "[game] Carol: god mode on", "[game] Carol: god mode off" }, client.Lines("[game] Carol: god mode"));
            Assert.Equal(new[] { "[game] Alice: god mode on", "[game] Alice: god mode off" }, server.Lines("[game] Alice: god mode"));
        }
    }
}
