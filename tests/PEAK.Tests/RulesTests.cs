/*
 * Checks PEAK command and network rules inside the test process, against the Level scene built by
 * StandInGame. The static constructor runs once for the class. It points the preloader's private
 * folder at a scratch folder, registers a schedule manager and an event emitter, loads Level, and
 * builds every concrete command into Commands, keyed by Id. All tests share this level and its
 * local character, so a change one test makes stays for the next test unless that test restores
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ModHelper;
using peak_standalone;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Xunit;
using Zorro.Settings;

namespace PEAK.Tests
{
    /// <summary>Rules the jobs rest on, run in this process against a level of the game stand-in.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Filled once by the static constructor and used by every test.
        /// </summary>
        private static readonly Dictionary<string, IInternalStandaloneCommand> Commands;

        static RulesTests()
        {
            // The mod's folder is the one ModLoader's preloader found; here a scratch folder.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch", "rules");
            Directory.CreateDirectory(folder);
            typeof(ModLoader.Preloader).GetField("baseFolderFullPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, folder);
            // The schedule manager is what the timed commands rely on; the first test ticks it to
            // end their effects.
            ServiceProvider.inst.RegisterScheduleManager(new ScheduleManager(Utils.logger));
            ServiceProvider.inst.RegisterEventEmitter(new EventEmitter());
            // Loads Level and runs StandInGame.Build as the scene's setup, so that
            // Character.localCharacter and GameHandler exist for the tests.
            UnityEngine.StandIn.Player.LoadScene("Level", () => StandInGame.Build("Level"));
            Commands = typeof(InteractiveMod).Assembly.GetTypes()
                .Where(t => typeof(IInternalStandaloneCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (IInternalStandaloneCommand)Activator.CreateInstance(t)).ToDictionary(c => c.Id);
        }

        [Fact]
        public void StackedTimedEffectsRestoreThePlayersOwnValue()
        {
            var scheduler = ServiceProvider.inst.scheduleManager;
            var settings = GameHandler.Instance.SettingsHandler;
            Commands["mouse_invert_x"].Execute(new[] { "1" });
            // Invert is applied twice, the second time while the first is still active, and it
            // stays ON.
            Commands["mouse_invert_x"].Execute(new[] { "1" });
            Assert.Equal(OffOnMode.ON, settings.GetSetting<InvertXSetting>().Value);
            Commands["change_mouse_move_sens"].Execute(new[] { "1", "2.5", "2.5" });
            // The second call's sensitivity of 3 replaces the 2.5.
            Commands["change_mouse_move_sens"].Execute(new[] { "1", "3", "3" });
            Assert.Equal(3f, settings.GetSetting<MouseSensitivitySetting>().Value);
            var movement = Character.localCharacter.refs.movement;
            Commands["jump_power"].Execute(new[] { "1", "40" });
            // The second jump call's gravity of 50 replaces the 40.
            Commands["jump_power"].Execute(new[] { "1", "50" });
            Assert.Equal(50f, movement.jumpGravity);

            // One 5 s scheduler update returns each setting to its value from before the first of
            // the stacked calls: invert OFF, both sensitivities 1, and jump gravity 15, rather
            // than the 2.5 or 40 the second calls replaced.
            scheduler.OnUpdate(5f);
            Assert.Equal(OffOnMode.OFF, settings.GetSetting<InvertXSetting>().Value);
            Assert.Equal(1f, settings.GetSetting<MouseSensitivitySetting>().Value);
            Assert.Equal(1f, settings.GetSetting<ControllerSensitivitySetting>().Value);
            Assert.Equal(15f, movement.jumpGravity);
        }

        [Fact]
        public void EventsGoToOtherPlayersByTheClientsSettingsAndUnknownCommandsOrPlayersDoNothing()
        {
            // Effects for all players are off and spawned items for all are on.
            SettingsManager.QueueUpdateSettings(new SettingsData { applyEffectsToAll = false, applySpawnItemsToAll = true });
            SettingsManager.OnUpdate();
            try
            {
                // With effects for all off, knockdown and teleport need no network sync.
                Assert.False(ChaosModNetwork.AnyCommandRequiresNetworkSync(new[] { "knockdown", "teleport_to_random_player" }, Commands));
                // give_item needs sync because items go to all players.
                Assert.True(ChaosModNetwork.AnyCommandRequiresNetworkSync(new[] { "knockdown", "give_item Apple" }, Commands));
                // An unknown command anywhere in the list makes the whole list report false.
                Assert.False(ChaosModNetwork.AnyCommandRequiresNetworkSync(new[] { "no_such_command", "give_item Apple" }, Commands));

                var slots = Character.localCharacter.player.itemSlots.Select(s => s.ToString()).ToArray();
                // A give_item for a player id that is not in the session leaves the local slots
                // unchanged; they are compared as strings.
                ChaosModNetwork.ApplyCommandsHostEffects(new[] { "give_item Apple" }, 12345, Commands);
                Assert.Equal(slots, Character.localCharacter.player.itemSlots.Select(s => s.ToString()).ToArray());
            }
            finally
            {
                // The default settings are restored in finally, so the other tests keep them.
                SettingsManager.QueueUpdateSettings(new SettingsData());
                SettingsManager.OnUpdate();
            }
            // Names are matched without regard to case, and "Sleepy" maps to Crab, as asserted.
            Assert.Equal(CharacterAfflictions.STATUSTYPE.Injury, peak_standalone.GameUtils.NameToPlayerStatusType("injury"));
            Assert.Equal(CharacterAfflictions.STATUSTYPE.Crab, peak_standalone.GameUtils.NameToPlayerStatusType("Sleepy"));
        }

        [Fact]
        public void AddThornGivesAsManyThornsAsAsked()
        {
            var afflictions = Character.localCharacter.refs.afflictions;
            // Thorns are counted from the current value, since the character is shared with the
            // other tests.
            int before = afflictions.thorns;
            Commands["add_thorn"].Execute(new[] { "2" });
            Assert.Equal(before + 2, afflictions.thorns);
        }
    }
}
