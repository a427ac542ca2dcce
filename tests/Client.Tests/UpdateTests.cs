using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using Newtonsoft.Json;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The update check against the backend stand-in's release lists (this test's folder is the
    /// app folder), then the update: the release staged for the updater with its arguments.
    /// </summary>
    public class UpdateTests
    {
        public UpdateTests()
        {
            ClientApp.Start();
        }

        private static void Publish(string name, object json) =>
            ClientApp.Backend.Files[name] = Encoding.UTF8.GetBytes(json as string ?? JsonConvert.SerializeObject(json));

        [Fact]
        public void Update_ComparesTheMD5ListsAndStartsTheUpdater()
        {
            string app = HelperUpdater.AppRootFolder;
            string url = ClientApp.Backend.Url + "/files/";
            Publish("update_settings.json", new { appUrl = url + "app.zip", appVersionUrl = url + "versions.json", modsVersionsUrl = url + "mod_versions.json" });
            Publish("versions.json", "{}");
            Publish("mod_versions.json", "{}");
            var model = new UpdateModel(null, null, null, ClientApp.Models);

            // The release lists the files of this folder as it is: nothing to update.
            Assert.False(model.NeedUpdate().Result);
            var current = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(app, "data", "versions.json")));
            Publish("versions.json", current);
            Assert.False(model.NeedUpdate().Result);

            // The release holds another client exe.
            current[current.Keys.Single(k => string.Equals(Path.GetFileName(k), HelperUpdater.ClientFileName, StringComparison.OrdinalIgnoreCase))] = "0123456789abcdef";
            Publish("versions.json", current);
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("data/release.txt").Open()))
                writer.Write("next release");
            ClientApp.Backend.Files["app.zip"] = zip.ToArray();
            Assert.True(model.NeedUpdate().Result);

            // UpdateApp, which then starts the updater with these and "-log", "-proc" (this process)
            // and closes the window, reaches WPF (HookHotReload.window): Mono can't compile it.
            var error = Assert.Throws<AggregateException>(() => model.InstallUpdate().Wait());
            Assert.Contains("PresentationFramework", error.InnerException.Message);
            var staged = ClientApp.Get<Dictionary<string, string>>(model, "processUpdateData");
            Assert.Equal(app, staged["-assembly_folder"]);
            Assert.Equal("true", staged["-restart"]);
            Assert.Equal("next release", File.ReadAllText(Path.Combine(staged["-prog"], "data", "release.txt")));
            Directory.Delete(staged["-prog"], true);
        }

        [Fact]
        public void Update_WhenTheReleaseDoesNotDownload_DoesNotStartTheUpdater()
        {
            string url = ClientApp.Backend.Url + "/files/";
            Publish("update_settings.json", new { appUrl = url + "missing_release.zip", appVersionUrl = url + "versions.json", modsVersionsUrl = url + "mod_versions.json" });
            Publish("mod_versions.json", "{}");
            Publish("versions.json", "{}");
            var model = new UpdateModel(null, null, null, ClientApp.Models);
            // The check lists the files of this folder in data/versions.json.
            model.NeedUpdate().Wait();
            // The release holds another client exe, but its zip is not there.
            var current = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(HelperUpdater.AppRootFolder, "data", "versions.json")));
            current[current.Keys.Single(k => string.Equals(Path.GetFileName(k), HelperUpdater.ClientFileName, StringComparison.OrdinalIgnoreCase))] = "0123456789abcdef";
            Publish("versions.json", current);
            Assert.True(model.NeedUpdate().Result);

            // UpdateApp, which starts the updater and closes the window, reaches WPF: Mono can't
            // compile it, so reaching it throws here.
            model.InstallUpdate().Wait();
            Assert.Empty(ClientApp.Get<Dictionary<string, string>>(model, "processUpdateData"));
        }
    }
}
