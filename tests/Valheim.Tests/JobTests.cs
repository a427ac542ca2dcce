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
            File.WriteAllText(Path.Combine(game.Plugin, ".debug"), "");
            File.WriteAllText(Path.Combine(game.Plugin, "commands.data"),
                "{" + string.Join(",", CommandIds.Select((id, i) => $"\"e{i}\": \"{id}\"")) + "}");
            using (var client = new Client(port, "Bob"))
            {
                var host = game.Start("Alice", 3);
                Assert.True(host.WaitForExit(60000));
                Assert.Contains(client.Received, m => m.Contains("\"config\""));
            }

            Assert.Contains("[Info   :Chaos Tricks] plugin init finished", game.Output);
            var log = game.Log;
            Assert.Contains("ChaosTricks connected", log);
            Assert.Equal(CommandIds.Length, log.Split('\n').Count(l => l.Contains("IsValidCommandLine: check command")));
            Assert.DoesNotContain("can't find custom command", log);
            // The patches run: the world's end reaches the mod through Game.OnDestroy.
            Assert.Contains("Game OnDestroy prefix", log);
            Assert.Contains("[game] Console: s Waiting until an integration will be started in the PC application Chaos Tricks", game.Output);
        }
    }
}
