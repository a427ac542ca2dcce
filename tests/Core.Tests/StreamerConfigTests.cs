/*
 * Tests the streamer configuration services: custom cost presets with their disabled-event costs,
 * event type presets, the TikTok game preset index, and the POST requests that push configuration
 * to the server. The constructor deletes the settings folder under the test bin and writes default
 * preset files into data, so each test starts with default presets only and no custom presets left
 * over. Persistence is checked by building a second service instance, which reads only what the
 * first one saved to disk. The server test points HerokuHelper.BaseUrl at a LocalServer and, for
 * each call, checks the request that arrives and the exception type each error status maps to.
 */
using HelperIO;
using StreamerConfigUtility;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    /// <summary>The services read data/ and settings/ under the app base folder, here the test bin folder.</summary>
    public class StreamerConfigTests
    {
        /// <summary>
        /// Both data/ and settings/ are resolved under this folder, so the tests write their
        /// default files and read their saved state here.
        /// </summary>
        static readonly string Bin = HelperUpdater.GetAppPath();

        public StreamerConfigTests()
        {
            // Removing settings clears custom presets and disabled costs written by earlier tests.
            var settings = Path.Combine(Bin, "settings");
            if (Directory.Exists(settings))
                Directory.Delete(settings, true);
            // Default cost presets for game sbgolf, mode m2: low and average. Only average has
            // cat2/e3, which the custom preset later takes from it.
            Files.Put(Bin, "data/game_config_presets/sbgolf_m2_low.json", "{\"cat\":{\"e1\":10,\"e2\":20}}");
            Files.Put(Bin, "data/game_config_presets/sbgolf_m2_average.json", "{\"cat\":{\"e1\":50,\"e2\":60},\"cat2\":{\"e3\":70}}");
            // The event type index lists one default preset for sbgolf, and its file enables e1
            // and disables e2.
            Files.Put(Bin, "data/event_type_presets/event_type_presets_config.json",
                "{\"Presets\":[{\"PresetName\":\"All\",\"PresetFileName\":\"sbgolf_all.json\",\"GameID\":\"sbgolf\"}]}");
            Files.Put(Bin, "data/event_type_presets/sbgolf_all.json", "{\"e1\":{\"isEnabled\":true},\"e2\":{\"isEnabled\":false}}");
        }

        [Fact]
        public void CostPresets_CustomCreatedFromDefault_RenamedAndDeleted_WithDisabledCosts()
        {
            var svc = new StreamerCostPresetsService(null);
            // 10 comes straight from sbgolf_m2_low.json.
            Assert.Equal(10, svc.GetGameLowPreset("sbgolf", "m2").GetEventCost("cat", "e1"));
            // The disabled-costs file that belongs to the low preset. A cost of 300 for e2 is
            // stored in it.
            var disabledFile = svc.GetDisabledCostFileName(GameNames.sbgolf, "m2", "low");
            svc.SetDisabledEventCustomCost("cat", "e2", 300, disabledFile);

            // The new preset copies low and takes the disabled-costs file given. The id it returns
            // is the preset's file name, as the listing below shows.
            var id = svc.CreateCustomGamePreset("sbgolf", "m2", "Mine", "low", disabledFile);
            svc.SetCustomPresetEventCost("sbgolf", "m2", "cat", "e1", 15, id);

            // A fresh instance has only what the first one saved, so the custom preset must
            // already be on disk.
            var again = new StreamerCostPresetsService(null);
            var listed = Assert.Single(again.GetCustomGamePresetList("sbgolf", "m2"));
            Assert.Equal((id, "Mine"), (listed.PresetFileName, listed.PresetName));
            var custom = again.GetGameCustomOrDefaultPreset("sbgolf", "m2", id);
            // events of the average preset missing from the custom one take the average cost
            Assert.Equal((15, 20, 70), (custom.GetEventCost("cat", "e1"), custom.GetEventCost("cat", "e2"), custom.GetEventCost("cat2", "e3")));
            // e2 keeps the 300 stored before the copy. e1, with no stored value, gives 125.
            Assert.Equal((300, 125), (again.GetDisabledEventCustomCost("cat", "e2", id), again.GetDisabledEventCustomCost("cat", "e1", id)));

            // The rename is saved at once, because a third instance built right after sees it.
            again.RenameCustomGamePreset(id, "Renamed");
            Assert.Equal("Renamed", Assert.Single(new StreamerCostPresetsService(null).GetCustomGamePresetList("sbgolf", "m2")).PresetName);
            again.DeleteCustomGamePreset(id);
            Assert.False(again.IsCustomPresetExists(id));
            // Deleting the preset also removes its disabled-costs file under
            // settings/game_config_disabled_info, named by the preset id.
            Assert.False(File.Exists(Path.Combine(Bin, "settings", "game_config_disabled_info", id)));
            Assert.Empty(new StreamerCostPresetsService(null).GetCustomGamePresetList("sbgolf", "m2"));
        }

        [Fact]
        public void EventTypePresets_SwitchedOnAndOff_InACustomCopy()
        {
            var svc = new StreamerEventTypeConfigService(null);
            // The default list comes from event_type_presets_config.json, which has one entry.
            Assert.Equal("sbgolf_all.json", Assert.Single(svc.GetDefaultPresetList("sbgolf")).PresetFileName);
            var id = svc.CreateCustomPreset("sbgolf", "Mine", "sbgolf_all.json", "custom");
            // Both values are flipped from the default (e1 on, e2 off), so a result read from the
            // default file would fail the checks below.
            svc.SetEventEnableStatus("e1", false, id);
            svc.SetEventEnableStatus("e2", true, id);
            // A built-in preset isn't changed by name: the change would be lost at the next start.
            Assert.Throws<ArgumentException>(() => svc.SetEventEnableStatus("e1", false, "sbgolf_all.json"));
            // The rejected call left the built-in preset as it was: e1 is still enabled.
            Assert.True(svc.GetPreset("sbgolf_all.json").GetEventEnableStatus("e1"));

            var again = new StreamerEventTypeConfigService(null);
            // A new instance reads the custom copy with both changes, while sbgolf_all.json still
            // has its original values.
            Assert.Equal((false, true), (again.GetPreset(id).GetEventEnableStatus("e1"), again.GetPreset(id).GetEventEnableStatus("e2")));
            var defaults = again.GetPreset("sbgolf_all.json");
            Assert.Equal((true, false), (defaults.GetEventEnableStatus("e1"), defaults.GetEventEnableStatus("e2")));

            again.RenameCustomPreset(id, "Renamed");
            Assert.Equal("Renamed", Assert.Single(new StreamerEventTypeConfigService(null).GetCustomPresetList("sbgolf")).PresetName);
            // After deletion, neither this instance nor a new one knows the preset.
            again.DeleteCustomPreset(id);
            Assert.False(again.CustomPresetExists(id));
            Assert.Empty(new StreamerEventTypeConfigService(null).GetCustomPresetList("sbgolf"));
        }

        [Fact]
        public void TikTokTriggerPresets_KeptInGamePresetServiceIndex()
        {
            // A fresh folder each run, so the index starts empty.
            var dir = Path.Combine(Files.NewDir(), "tiktok_config");
            var svc = new GamePresetService(dir, null);
            // With no presets for "g", the proposed name is plain CUSTOM.
            Assert.Equal("CUSTOM", GamePresetService.GenerateNextNewPresetName(svc.GetPresetListCopyByGame("g"), "g"));
            foreach (var name in new[] { "One", "Two" })
            {
                // Each preset gets the next numbered file name. The index is saved, and an empty
                // JSON file is written as the preset's content.
                var file = svc.GetNextGamePresetFileName();
                svc.AddPreset(new GamePreset { GameID = "g", PresetFileName = file, PresetName = name });
                svc.SaveGamePresetData(dir);
                Files.Put(dir, file, "{}");
            }

            var again = new GamePresetService(dir, null);
            // The files are numbered 1 and 2 in the order they were added, and a new instance
            // lists them in that order.
            Assert.Equal(new[] { "game_custom_preset_1.json", "game_custom_preset_2.json" }, again.GetPresetListCopyByGame("g").Select(p => p.PresetFileName));
            // The next proposed name is CUSTOM_3, although the two existing presets are named One
            // and Two.
            Assert.Equal("CUSTOM_3", GamePresetService.GenerateNextNewPresetName(again.GetPresetListCopyByGame("g"), "g"));
            // true reports that a preset with that file name was found and renamed.
            Assert.True(again.RenamePreset("game_custom_preset_1.json", "First"));
            // The file is deleted at once. The index on disk changes only with the save that
            // follows.
            again.RemovePreset("game_custom_preset_2.json", dir, "", true);
            again.SaveGamePresetData(dir);
            Assert.False(File.Exists(Path.Combine(dir, "game_custom_preset_2.json")));
            // The name list read back holds only the renamed first preset.
            Assert.Equal(new[] { "First" }, new GamePresetService(dir, null).GetPresetNameList());
        }

        [Fact]
        public async Task ServerSync_SendsRequests_AndMapsEachErrorStatus()
        {
            // The value each request must carry as its authorization.
            const string guid = "0123456789abcdef";
            using (var srv = new LocalServer())
            {
                // BaseUrl is static, so setting it through reflection sends every service's
                // requests to the local server.
                typeof(HerokuHelper).GetProperty(nameof(HerokuHelper.BaseUrl)).SetValue(null, srv.Url);
                var games = new StreamerGamesConfigService();
                var points = new StreamerGamesPointsConfigService();
                var config = new GameConfig("{\"cat\":{\"e1\":5}}", null);
                var pointsConfig = new PointsServerConfig("{\"r1\":{\"event_id\":\"e1\",\"cost\":7}}", null);
                var root = "/api3/streamer_config";
                // Each entry pairs a call with the path, the query (key=value joined by "&") and
                // the body the server must receive. The game name "g 1&x" must arrive as one game
                // value, so the query has to be escaped on the way out.
                var calls = new (Func<Task> call, string path, string query, string body)[]
                {
                    (() => games.SetSelectedGame(guid, "g 1&x"), root + "/selected_game", "game=g 1&x", ""),
                    (() => games.SetEventCost(guid, "g1", "cat", "e1", 5), root + "/config", "game=g1&category=cat&event=e1&cost=5", ""),
                    (() => games.SetGameConfig(guid, "g1", config), root + "/config", "game=g1", config.ConfigToJsonString()),
                    (() => points.ServerSetConfig(guid, pointsConfig), root + "/config/channel_points", "", pointsConfig.ConfigToJsonString()),
                    (() => points.ServerSetEvent(guid, "r1", new ServerPointsEventData { EventID = "e1", Cost = 7 }), root + "/config/channel_points/event", "reward_id=r1",
                        "{\"event_id\":\"e1\",\"cost\":7}"),
                };
                foreach (var c in calls)
                {
                    // One 200 answer is queued for each call. The task returned resolves to the
                    // request as the server saw it.
                    var served = srv.Answer(200);
                    await c.call();
                    var req = await served;
                    var query = string.Join("&", req.Query.AllKeys.Select(k => k + "=" + req.Query[k]));
                    // Every call is a POST, with the guid as authorization.
                    Assert.Equal(("POST", c.path, guid, c.query, c.body), (req.Method, req.Path, req.Auth, query, req.Body));

                    // The same call is then repeated for four error statuses. Each must throw its
                    // own exception type, and 500 maps to UnexpectedException.
                    foreach (var (status, error) in new[] { (404, typeof(ServerNotFoundException)), (401, typeof(ServerAuthException)),
                        (503, typeof(ServerUnvailableException)), (500, typeof(UnexpectedException)) })
                    {
                        served = srv.Answer(status);
                        await Assert.ThrowsAsync(error, c.call);
                        await served;
                    }
                }
            }
        }
    }
}
