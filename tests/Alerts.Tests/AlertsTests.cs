/*
 * Runs the alerts window end to end: each test lays out a folder with Window.Layout, starts it
 * with Window.Run and reads the log text that the run's result returns. Most tests open a Client
 * before the run and wait for the window's plugin_configs request before sending alerts or
 * commands. Line checks the order in which things were logged, Echoes turns echo timestamps into
 * seconds, and Window.Showing reports a displayed picture: the assertions treat its Key as when
 * the picture appeared and its Value as how long it stayed. Png makes the small image files that
 * the alerts point at.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Alerts.Tests
{
    /// <summary>The window's jobs from its start, with events sent over the WebSocket as the client sends them.</summary>
    public class AlertsTests
    {
        /// <summary>A PNG file of that size (only its header is read here).</summary>
        internal static byte[] Png(int width, int height)
        {
            // The 33 bytes hold the 8-byte signature, the IHDR chunk's length (13) and type, its
            // 13 data bytes and a 4-byte CRC. Every byte except the width and height stays zero.
            var bytes = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(bytes, 0);
            // PNG stores width and height big-endian, and reversing BitConverter's bytes gives
            // that order on a little-endian machine. For example, Png(3, 2) puts 00 00 00 03 at
            // offsets 16 to 19 and 00 00 00 02 at offsets 20 to 23.
            BitConverter.GetBytes(width).Reverse().ToArray().CopyTo(bytes, 16);
            BitConverter.GetBytes(height).Reverse().ToArray().CopyTo(bytes, 20);
            return bytes;
        }

        /// <summary>
        /// Returns the index of the first line that contains the text, and fails the test with the
        /// whole output when no line does. Comparing two such indexes checks the order in which two
        /// events were logged.
        /// </summary>
        private static int Line(string output, string text)
        {
            var lines = output.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(text));
            Assert.True(i >= 0, text + " not in:\n" + output);
            return i;
        }

        /// <summary>When each echo command ran, in seconds of the day.</summary>
        private static double[] Echoes(string output, string text) =>
            Regex.Matches(output, @"(\d\d):(\d\d):(\d\d\.\d+) \[TEST\] echo command: " + Regex.Escape(text) + @"\r?\n").Cast<Match>()
                .Select(m => int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60 + double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture))
                .ToArray();

        [Fact]
        public void StartTakesTheClientsArgumentsAndGoesTopmostOnceTheWelcomePanelIsClicked()
        {
            var alerts = Window.Layout("start");
            // The app version key is given with a leading dash and its value 1.2.3, which the
            // first assertion expects to see parsed before the UI starts.
            var output = Window.Run(alerts, "-" + UnitySharedTools.Data.AppRunArgs.APP_VERSION_KEY, "1.2.3", "-show_taskbar_icon", "-show_welcome_ui", "--click-welcome", "4", "--frames", "330").Result;

            Assert.True(Line(output, "parsed argument 1.2.3") < Line(output, "InitUI triggered"));
            Assert.True(Line(output, "isWelcomeProcessed changed to false") < Line(output, "click ButtonMakeTransparent"));
            // The countdown is over at 3 s; the window waits for the click, then restyles itself (user32 is not here).
            Assert.True(Line(output, "OnWelcomeClick triggered") < Line(output, "Delayed init triggered"));
            Assert.True(Line(output, "Delayed init triggered") < Line(output, "SetTopmost, WinAPI unexpected error"));
            // The first entry that Window.Shown gives is expected to be the frame rate of 60.
            Assert.Equal("frame rate 60", Window.Shown(output)[0].Value);
        }

        [Fact]
        public void PluginsLoadFromTheConfigAndTheirConfigsAreRequested()
        {
            var alerts = Window.Layout("plugins");
            // The client is opened before the run starts, so the plugin_configs message that the
            // window sends, which is checked last, has a peer to reach.
            using (var client = new Client())
            {
                var output = Window.Run(alerts, "--frames", "330").Result;

                foreach (var plugin in new[] { "utility_plugin PluginSettingsManager", "plugin_command_manager CommandManager", "assets_loader_plugin AssetsLoaderPlugin" })
                    Line(output, "[LOADING] " + plugin + " True");
                // Each of the three plugins' assemblies logs one valid plugin, so the count is 3.
                Assert.Equal(3, Regex.Matches(output, "PluginManager found 1 valid plugins from assembly").Count);
                Line(output, "bft_command_manager: set base path to " + Path.GetFullPath(Path.Combine(Window.Plugins(alerts), "plugin_command_manager")));
                Line(output, "assets_loader: set base path to " + Path.GetFullPath(Path.Combine(Window.Plugins(alerts), "assets_loader_plugin")));
                // Translations must be loaded before the command manager finishes adding its
                // script, and the next assertion requires that script to be added only once.
                Assert.True(Line(output, "TranslationManager->InitFromFile loaded 2 items") < Line(output, "PluginManager bft_command_manager adding script is finished"));
                Assert.Single(Regex.Matches(output, "adding script is finished").Cast<Match>());
                Assert.True(Line(output, "Delayed init triggered") < Line(output, "new settings: vol 80, display 0"));
                Assert.Contains(client.Received, m => m.Contains("\"type\":\"plugin_configs\""));
            }
        }

        [Fact]
        public void AlertsPlayInTurnWithTheirTimers()
        {
            var alerts = Window.Layout("alerts");
            File.WriteAllBytes(Path.Combine(alerts, "file.png"), Png(3, 2));
            using (var client = new Client())
            {
                // Result is read only after every message has been sent, so the messages reach the
                // window while it runs. WaitForPluginConfigsRequest holds them back until the
                // window has asked for configs.
                var run = Window.Run(alerts, "--frames", "480");
                client.WaitForPluginConfigsRequest();
                // These two alerts share the main queue, so the second waits for the first:
                // file_image shows for 1.5 s, then asset_image shows for 1 s on layer 2 with its
                // sound.
                client.Send("alert_data", new { id = "file_image", queue_type = "main", duration_ms = 1500, file_image_data = new { path = Path.Combine(alerts, "file.png") } });
                client.Send("alert_data", new { id = "asset_image", queue_type = "main", duration_ms = 1000, layer_index = 2,
                    asset_image_data = new { asset_name = "blank" }, asset_sound_data = new { asset_name = "blank", volume = 50 } });
                // The video is on the side queue, so it starts together with file_image instead of
                // waiting behind it.
                client.Send("alert_data", new { id = "video", queue_type = "side", duration_ms = 1000, file_video_data = new { path = "clip.mp4", volume = 100, loop = true } });
                client.Send("alert_command", "echo hello");
                var output = run.Result;

                var file = Window.Showing(output, "main_image: image 3x2 at 0,0 layer 0");
                var asset = Window.Showing(output, "main_image: image 1x1 blank at 0,0 layer 2");
                // Settings volume 80 scales the alert's 50.
                var sound = Window.Showing(output, "main_sound: sound blank volume 0.40");
                var video = Window.Showing(output, "side_video: video clip.mp4");
                // Traced against the assertions below: file lasts 1.5 s, asset starts 1.5 s after
                // file and lasts 1 s, the sound starts with asset and the video starts with file,
                // each within a small tolerance.
                Assert.InRange(file.Value, 1.3f, 1.7f);
                Assert.InRange(asset.Key - file.Key, 1.3f, 1.7f);
                Assert.InRange(asset.Value, 0.8f, 1.2f);
                Assert.InRange(sound.Key - asset.Key, -0.05f, 0.05f);
                Assert.InRange(video.Key - file.Key, -0.05f, 0.05f);
                Assert.InRange(video.Value, 0.8f, 1.2f);
                // The alert_command message is logged as processed, with its text.
                Line(output, "ProcessAlertCommand: echo hello");
            }
        }

        [Fact]
        public void CommandScriptsRunOverFramesAndTheirCustomAlertReachesTheAlertQueue()
        {
            var alerts = Window.Layout("scripts");
            var plugin = Path.Combine(Window.Plugins(alerts), "plugin_command_manager");
            // An empty .debug file is placed beside the command plugin. The test later expects
            // test_commands.txt in that same folder to be run once and then emptied.
            File.WriteAllText(Path.Combine(plugin, ".debug"), "");
            // lang.json maps the key gift to English text, which notify(gift, viewer, 10, en)
            // shows upper-cased in the notice checked below.
            File.WriteAllText(Path.Combine(plugin, "lang.json"), "{\"gift\": {\"en\": \"sent a gift\"}}");
            // The client names an event; its script comes from plugin_events.ugc.
            File.AppendAllText(Path.Combine(plugin, "plugin_events.ugc"), @"
create_task(custom_event)
custom_alert alert_data {""id"":""custom"",""queue_type"":""main"",""duration_ms"":2000,""asset_image_data"":{""asset_name"":""blank""}} custom_alert_end
delay(0.5);
move_alert(spin, custom, true, true, false, 100, 100, 'duration_ms=3000;x=10;y=-10;vx=1000;vy=1000');
create_task_end");
            // The custom_event task queues a 2 s custom alert on main, then after 0.5 s moves it
            // by 10 and -10. The greeting value in this config is what config_var(greeting, none)
            // reads.
            var config = Path.Combine(alerts, "events_config.json");
            File.WriteAllText(config, "{\"greeting\": {\"value\": \"hello\"}}");
            using (var client = new Client())
            {
                var run = Window.Run(alerts, "--frames", "480");
                client.WaitForPluginConfigsRequest();
                // What the client's UGC sender answers to that request.
                client.Commands("update_command_config", $"update_command_config '{config}';");
                // Traced: start, then after_delay about 1 s later; one of left or right; 7, the
                // only value random_range_int(7, 7) can give; hello from the config; again twice;
                // the unknown shout skipped; the notice; and weighted three times, because
                // repeat(3) picks each time between groups weighted 0 and 2.
                client.Commands("gift_event", "echo(start); delay(1); echo(after_delay); echo(random(left, right)); echo(random_range_int(7, 7)); " +
                    "echo(config_var(greeting, none)); repeat(2) echo(again); repeat_end shout(loud); echo(after_unknown); notify(gift, viewer, 10, en); " +
                    "repeat(3) random_group_with_weight group 0 echo(never); group_end group 2 echo(weighted); group_end random_group_with_weight_end repeat_end");
                client.Commands("custom_event", null);
                // This file is written after the run starts; the last two assertions check that
                // the window runs it once and empties it.
                File.WriteAllText(Path.Combine(plugin, "test_commands.txt"), "echo(from_test_file);");
                var output = run.Result;

                // Echoes returns seconds of the day, so the difference between the first matches
                // is the delay in seconds.
                Assert.InRange(Echoes(output, "after_delay")[0] - Echoes(output, "start")[0], 0.95, 1.3);
                Assert.Single(Echoes(output, "left").Concat(Echoes(output, "right")));
                Assert.Single(Echoes(output, "7"));
                Assert.Single(Echoes(output, "hello"));
                Assert.Equal(2, Echoes(output, "again").Length);
                // No plugin takes "shout": the command does nothing and the block goes on.
                Assert.Single(Echoes(output, "after_unknown"));
                Assert.Equal(3, Echoes(output, "weighted").Length);
                Assert.Empty(Echoes(output, "never"));
                // The notice fades in and out: its colour tags carry the alpha.
                Window.Showing(output, "VIEWER</COLOR> <COLOR=#41A05EFF>SENT A GIFT</COLOR>\"");
                Line(output, "AlertController AddAlert custom main 0");
                // The custom alert asked for 2000 ms, so it stays for about 2 s.
                Assert.InRange(Window.Showing(output, "main_image: image 1x1 blank").Value, 1.8f, 2.2f);
                // Moved by 10% of the 1920x1080 screen right of and below the centre.
                Window.Showing(output, "main_image: image 1x1 blank at 192,-108 layer 0");
                Assert.Single(Echoes(output, "from_test_file"));
                Assert.Equal("", File.ReadAllText(Path.Combine(plugin, "test_commands.txt")));
            }
        }

        [Fact]
        public void AnImageMissingFromResourcesComesFromTheAssetsLoadersBundle()
        {
            var alerts = Window.Layout("bundle");
            // The image is absent from resources, so the only copy is gift.png inside
            // images.bundle in the assets loader's folder.
            var assets = Directory.CreateDirectory(Path.Combine(Window.Plugins(alerts), "assets_loader_plugin", "assets")).FullName;
            // The bundle is a zip archive holding the entry assets/resources/image/gift.png, into
            // which all 33 bytes of a 4x4 PNG are written.
            using (var zip = ZipFile.Open(Path.Combine(assets, "images.bundle"), ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("assets/resources/image/gift.png").Open())
                entry.Write(Png(4, 4), 0, 33);
            using (var client = new Client())
            {
                var run = Window.Run(alerts, "--frames", "330");
                client.WaitForPluginConfigsRequest();
                client.Send("alert_data", new { id = "gift", queue_type = "main", duration_ms = 1000, asset_image_data = new { asset_name = "gift" } });
                var output = run.Result;

                // The picture shows at the bundled image's 4x4 size for the alert's 1 s.
                Assert.InRange(Window.Showing(output, "main_image: image 4x4 gift at 0,0 layer 0").Value, 0.8f, 1.2f);
            }
        }
    }
}
