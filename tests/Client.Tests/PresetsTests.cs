using System.IO;
using System.Linq;
using System.Reflection;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Presets and parameters saved by the client's view models' and models' own calls, then read
    /// back as the next start reads them. The preset lists of the view models hold WPF separators
    /// Mono lacks, so their create actions are called as their commands call them.
    /// </summary>
    public class PresetsTests
    {
        public PresetsTests()
        {
            ClientApp.Start();
        }

        private static string Create(PresetVM vm, string name, string basePreset) =>
            (string)typeof(PresetVM).GetMethod("CreateCustomPresetAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new object[] { name, basePreset });

        /// <summary>The model the next start makes from the game's settings file.</summary>
        private static GameSettingsModel Reloaded(string generator) =>
            (GameSettingsModel)typeof(ComplexVM).GetMethod(generator, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ClientApp.Complex, null);

        [Fact]
        public void PresetsAndParameters_AreSavedAndReadBack()
        {
            // A release's default costs and event types of the game.
            string data = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder);
            Directory.CreateDirectory(Path.Combine(data, "game_config_presets"));
            File.WriteAllText(Path.Combine(data, "game_config_presets", "valheim_average.json"), "{\"spawn\":{\"spawn_troll\":100,\"spawn_boar\":10}}");
            Directory.CreateDirectory(Path.Combine(data, "event_type_presets"));
            File.WriteAllText(Path.Combine(data, "event_type_presets", "event_type_presets_config.json"),
                "{\"Presets\":[{\"PresetName\":\"All\",\"PresetFileName\":\"valheim_all.json\",\"GameID\":\"valheim\"}]}");
            File.WriteAllText(Path.Combine(data, "event_type_presets", "valheim_all.json"), "{\"spawn_troll\":{\"isEnabled\":true}}");
            var services = ServiceProvider.GetInstance();

            // Costs: a preset made from "average" on the events page, one cost changed.
            string costs = Create(new PresetVM(GameNames.valheim), "evening", "average");
            services.GetCostsPresetService().SetCustomPresetEventCost("valheim", "", "spawn", "spawn_troll", 250, costs);
            // Event types: a preset made from the game's default, one type switched off.
            var eventTypes = new EventTypePresetVM(GameNames.valheim);
            string types = Create(eventTypes, "calm", "valheim_all.json");
            services.GetEventTypePresetService().SetEventEnableStatus("spawn_troll", false, types);
            // Channel points: a custom reward.
            var points = services.GetChannelPointsService();
            points.GetGameConfig(GameNames.valheim, "").CustomEvents["r1"] = new InteractiveGameClientWPF.Service.ChannelPoints.CustomReward { EventID = "spawn_troll", Cost = 500, IsEnabled = true };
            points.SaveGameConfig(GameNames.valheim, "").Wait();
            points.GetGameConfig(GameNames.valheim, "").CustomEvents.Clear();
            // Mod parameters, in the file ParametersViewModelValheim keeps them in.
            GameParametersVM.CreateLocalDirectoryIfNoExist("valheim");
            string parametersFile = Path.Combine(GameParametersVM.GetLocalSettingsFolder(), "valheim_parameters.json");
            var parameters = new GameParametersModel<ParametersModelValheim> { Parameters = new ParametersModelValheim { IsAllPlayers = false } };
            parameters.SaveParameters(parametersFile);

            GameSettingsModel next = Reloaded("GenerateValheimModel");
            Assert.Equal(costs, next.SettingsData.SelectedCostsPreset);
            Assert.Equal(types, next.SettingsData.SelectedEventTypePreset);
            Assert.Contains(services.GetCostsPresetService().GetCustomGamePresetList("valheim", ""), p => p.PresetFileName == costs && p.PresetName == "evening");
            Assert.Equal(250, services.GetCostsPresetService().GetGameCustomPreset("valheim", "", costs).GetEventCost("spawn", "spawn_troll"));
            var typesModel = new EventTypePresetModel(GameNames.valheim);
            typesModel.LoadPresetFromSettings();
            Assert.False(typesModel.IsEventEnabled("spawn_troll"));
            points.LoadGameConfig(GameNames.valheim, "").Wait();
            Assert.Equal(500, points.GetGameConfig(GameNames.valheim, "").CustomEvents["r1"].Cost);
            var loaded = new GameParametersModel<ParametersModelValheim>();
            loaded.LoadParameters(parametersFile);
            Assert.False(loaded.Parameters.IsAllPlayers);

            // Event durations of the UGC games: a save that fails (here to a folder) keeps them for the next save.
            var durations = InteractiveGameClientWPF.Feature.Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance;
            durations.SetEventDuration("spawn_troll_time", 30);
            durations.SaveConfig(data);
            Assert.True(durations.IsEventVarExists("spawn_troll_time"));
            durations.SaveConfig(Path.Combine(data, "ugc_events_config.json"));
            Assert.Contains("spawn_troll_time", File.ReadAllText(Path.Combine(data, "ugc_events_config.json")));
        }
    }
}
