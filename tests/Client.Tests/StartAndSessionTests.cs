/*
 * Covers client start and session refusal against the shared test environment. The first test
 * writes a common.json that keeps the key in plain text, then checks that CommonSettingsVM moves
 * it out, stamps the current version, applies the saved language with its texts, and that every
 * game model has a sender. The second test resets the GUID, asks for a session, and checks that a
 * refused licence check returns InvalidUserGUID before any events are requested.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventSource;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Client.Tests
{
    public class StartAndSessionTests
    {
        public StartAndSessionTests()
        {
            ClientApp.Start();
        }

        private static string SettingsFile(string name) => HelperUpdater.GetAppPath(HelperUpdater.NameSettingsFolder, name);

        [Fact]
        public void Start_LoadsTheSettingsTheLanguageAndTheGamesSenders()
        {
            // settings/common.json as an older version left it, with the key still in plain text.
            File.Delete(SettingsFile("common_sec.json"));
            // A GUID in plain text and an older LastExecutedAppVersion, which loading is expected
            // to rewrite.
            File.WriteAllText(SettingsFile("common.json"), "{\"GUID\": \"key-1\", \"Lang\": \"Deutsch\", \"LastExecutedAppVersion\": \"2.26.0\"}");
            try
            {
                var settings = new CommonSettingsVM();

                Assert.Equal("key-1", settings.GUID);
                Assert.Equal("2.26.0", settings.SettingsModel.StoredLastExecutedAppVersion);
                JObject common = JObject.Parse(File.ReadAllText(SettingsFile("common.json")));
                // After loading, the key is blanked in common.json and the file carries the
                // running version.
                Assert.Equal("", (string)common["GUID"]);
                Assert.Equal(ComplexVM.ProgramVersion, (string)common["LastExecutedAppVersion"]);
                // The key must not appear as plain text in common_sec.json.
                Assert.DoesNotContain("key-1", File.ReadAllText(SettingsFile("common_sec.json")));

                // The language picked in the settings, with the texts of data/lang.json (English
                // where a language has none).
                Assert.Equal("DE", Lang.Instance.CurrentLangJsonKey);
                JObject texts = JObject.Parse(File.ReadAllText(HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, "lang.json")));
                // The expected text is taken from the EN entry of data/lang.json.
                Assert.Equal((string)texts["ServerOfflineErr"]["EN"], Lang.Instance.ServerOfflineErr.Trans);
            }
            finally
            {
                // Language is shared state, so it is set back to English even when an assertion
                // above fails.
                Lang.Instance.CurrentLang = ExistsLangs.ENGLISH;
            }
            Assert.All(ClientApp.Models.Values, model => Assert.NotNull(model.GetEventSender()));
        }

        [Fact]
        public async Task Session_IsRefusedWhenTheLicenceRouteRefuses()
        {
            CommonSettingsVM settings = AppSettingsProvider.GetInstance().CommonSettings;
            // A reset GUID is one the backend's licence route refuses in this test.
            settings.ResetGUID();
            IntegrationEventSource source = ServiceProvider.GetInstance().GetIntegrationEventSource();

            var result = await source.Connect(IntegrationEventSource.Platform.Twitch, GameNames.gta5);

            Assert.Equal(IntegrationEventSource.ConnectionResult.InvalidUserGUID, result);
            Assert.False(source.IsTwitchConnected);
            // Last() takes the newest /check_guid request, since earlier tests may also have sent
            // one; it throws if none was sent.
            var asked = ClientApp.Backend.Requests.Where(r => r.Path == "/check_guid").Last();
            Assert.Equal(settings.GUID, asked.Auth);
            Assert.Equal("?version=" + ComplexVM.ProgramVersion, asked.Query);
            // No event polling may follow a refused check.
            Assert.DoesNotContain(ClientApp.Backend.Requests, r => r.Path == "/get_events");
        }
    }
}
