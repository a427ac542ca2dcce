using System;
using System.IO;
using System.IO.Compression;
using HelperIO;
using InteractiveGameClientWPF.Feature;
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
    }
}
