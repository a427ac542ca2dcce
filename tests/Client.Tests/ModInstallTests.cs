using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service;
using Microsoft.Win32;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Mod install and restore of a game folder by the game's own model, as the settings page's
    /// install and restore buttons call them.
    /// </summary>
    public class ModInstallTests
    {
        public ModInstallTests()
        {
            ClientApp.Start();
        }

        [Fact]
        public void GreenHellRestore_RemovesTheModWhenTheCoreModuleWasNotPatched()
        {
            // The game folder with its executable and the release's mod archive in the mods folder.
            string game = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "games", "greenhell");
            if (Directory.Exists(game))
                Directory.Delete(game, true);
            Directory.CreateDirectory(game);
            File.WriteAllText(Path.Combine(game, "GH.exe"), "");
            GameSettingsModel model = ClientApp.Models[GameNames.greenhell];
            string zip = model.GetModZipPath();
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry("winhttp.dll").Open()))
                    writer.Write("doorstop");

            model.Install(game).Wait();
            Assert.True(File.Exists(Path.Combine(game, "winhttp.dll")));

            model.Uninstall();
            Assert.False(File.Exists(Path.Combine(game, "winhttp.dll")));
            Assert.False(model.IsInstalled);
        }

        [Fact]
        public void InstallPath_LookupsStartedTogetherOnAFreshListAllFindTheGame()
        {
            // The game's uninstall entry, in the registry Mono keeps for this user.
            var names = ClientApp.Models[GameNames.greenhell].SystemInstallingNames;
            const string entry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TestGame";
            using (var key = Registry.CurrentUser.CreateSubKey(entry))
            {
                key.SetValue("DisplayName", names[0]);
                key.SetValue("InstallLocation", "/games/greenhell");
            }
            try
            {
                // As each game page looks for its path at start: the second lookup waits for the first one's load.
                var apps = new SystemApp();
                Assert.Equal(new[] { "/games/greenhell", "/games/greenhell" },
                    Task.WhenAll(apps.GetAppInstalledPath(names), apps.GetAppInstalledPath(names)).Result);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(entry);
            }
        }
    }
}
