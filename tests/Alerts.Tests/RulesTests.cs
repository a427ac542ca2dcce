/*
 * Drives the alerts window through its queue rules, script groups, pause and resume, and its
 * lookup of the plugin loader config, using the same Window and Client as AlertsTests and its Png
 * helper. Each alert is a square image whose size names it, so a log line such as q1_image: image
 * 3x3 tells which alert was shown. Thread.Sleep calls between sends build the timeline that the
 * duration ranges then check. The loader tests instead delete or move loading_config.json and read
 * the log.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Alerts.Tests
{
    /// <summary>The rules and error paths the jobs rest on, through the window as the client starts and feeds it.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Builds the alert_data body: the positional arguments become id, queue_type, duration_ms,
        /// the two flags and file_image_data.path.
        /// </summary>
        private static object Image(string id, string queue, int ms, string path, bool breakQueue = false, bool append = false) =>
            new { id, queue_type = queue, duration_ms = ms, is_break_queue = breakQueue, is_append = append, file_image_data = new { path } };

        /// <summary>
        /// Writes a square PNG named after its size, so Picture(alerts, 3) writes 3.png as 3x3.
        /// Calling it twice with the same size rewrites the same file.
        /// </summary>
        private static string Picture(string alerts, int size)
        {
            var path = Path.Combine(alerts, size + ".png");
            File.WriteAllBytes(path, AlertsTests.Png(size, size));
            return path;
        }

        [Fact]
        public void BreakQueueCutsTheAlertAppendLengthensItStopAlertsEndsAllAndAMissingFileIsSkipped()
        {
            var alerts = Window.Layout("queue");
            using (var client = new Client())
            {
                // Timeline in seconds after the configs request: a on q1 for 5, c on q2 for 1 and
                // a missing file on q4 at 0; c appended at 0.5; b breaking q1 and d on q3 for 10
                // at 1.0; stop_alerts at 2.5.
                var run = Window.Run(alerts, "--frames", "420");
                client.WaitForPluginConfigsRequest();
                client.Send("alert_data", Image("a", "q1", 5000, Picture(alerts, 1)));
                client.Send("alert_data", Image("c", "q2", 1000, Picture(alerts, 2)));
                client.Send("alert_data", Image("missing", "q4", 500, Path.Combine(alerts, "missing.png")));
                Thread.Sleep(500);
                // Appending to the c that is already playing lengthens that one run to about 2 s
                // instead of showing c a second time, so Runs finds a single run.
                client.Send("alert_data", Image("c", "q2", 1000, Picture(alerts, 2), append: true));
                Thread.Sleep(500);
                // b cuts a at about 1 s, starts as a ends and lasts its own 0.5 s.
                client.Send("alert_data", Image("b", "q1", 500, Picture(alerts, 3), breakQueue: true));
                client.Send("alert_data", Image("d", "q3", 10000, Picture(alerts, 4)));
                Thread.Sleep(1500);
                // stop_alerts ends d after about 1.5 of its 10 s.
                client.Send("alert_command", "stop_alerts");
                var output = run.Result;

                var a = Window.Showing(output, "q1_image: image 1x1");
                var b = Window.Showing(output, "q1_image: image 3x3");
                var c = Assert.Single(Window.Runs(output, "q2_image: image 2x2"));
                var d = Window.Showing(output, "q3_image: image 4x4");
                Assert.InRange(a.Value, 0.8f, 1.3f);
                Assert.InRange(b.Key - a.Key - a.Value, -0.05f, 0.1f);
                Assert.InRange(b.Value, 0.4f, 0.6f);
                Assert.InRange(c.Value, 1.8f, 2.2f);
                Assert.InRange(d.Value, 1.3f, 1.8f);
                Assert.DoesNotContain(Window.Shown(output), s => s.Value.Contains("q4_image"));
                Assert.Contains("ImageController can't find file file:///" + Path.Combine(alerts, "missing.png"), output);
            }
        }

        [Fact]
        public void BreakQueueWithAppendOfThePlayingIdPlaysTheNewAlert()
        {
            var alerts = Window.Layout("breakappend");
            using (var client = new Client())
            {
                var run = Window.Run(alerts, "--frames", "420");
                client.WaitForPluginConfigsRequest();
                client.Send("alert_data", Image("a", "q1", 5000, Picture(alerts, 1)));
                Thread.Sleep(500);
                // This alert has the same id as the playing a and sets both flags: the 2x2 image
                // shows for its own 1 s rather than being added to a's time.
                client.Send("alert_data", Image("a", "q1", 1000, Picture(alerts, 2), breakQueue: true, append: true));
                var output = run.Result;

                Assert.InRange(Window.Showing(output, "q1_image: image 2x2").Value, 0.8f, 1.2f);
            }
        }

        [Fact]
        public void CommandsAfterAGroupWithADelayWaitForTheWholeGroup()
        {
            var alerts = Window.Layout("group");
            using (var client = new Client())
            {
                var run = Window.Run(alerts, "--frames", "420");
                client.WaitForPluginConfigsRequest();
                // delay(1) sits between first and late inside the group, and after must be logged
                // after late. IndexOf finds first occurrences, so a missing after gives -1 and
                // fails the test.
                client.Commands("gift", "random_group_with_weight group 1 echo(first); delay(1); echo(late); group_end random_group_with_weight_end echo(after);");
                var output = run.Result;

                Assert.Contains("echo command: late", output);
                Assert.True(output.IndexOf("echo command: after") > output.IndexOf("echo command: late"));
            }
        }

        [Fact]
        public void PauseHidesAndHoldsAlertsAndCommandsResumeGoesOnCancelEndsThem()
        {
            var alerts = Window.Layout("pause");
            using (var client = new Client())
            {
                var run = Window.Run(alerts, "--frames", "420");
                client.WaitForPluginConfigsRequest();
                // Timeline: e on q1 for 2 s and the jumpscare on q2 at 0; pause at 0.5; a gift
                // script and an app event during the pause; resume at 1.5; f on q3 at 2.0; cancel
                // at 2.5.
                client.Send("alert_data", Image("e", "q1", 2000, Picture(alerts, 2)));
                client.Send("alert_data", Image("js_scare", "q2", 5000, Picture(alerts, 3)));
                Thread.Sleep(500);
                client.Send("app_pause_all_events", "");
                client.Commands("gift", "echo(held);");
                client.Commands("custom_app_event_1", "echo(app);");
                Thread.Sleep(1000);
                client.Send("app_resume_all_events", "");
                Thread.Sleep(500);
                client.Send("alert_data", Image("f", "q3", 5000, Picture(alerts, 4)));
                Thread.Sleep(500);
                client.Send("app_cancel_alert_events", "");
                var output = run.Result;

                var e = Window.Runs(output, "q1_image: image 2x2");
                Assert.Equal(2, e.Count);
                // The first run ends at the pause, about 0.5 s in.
                Assert.InRange(e[0].Value, 0.4f, 0.7f);
                // Shown again on resume with the time it had left, until the cancel.
                Assert.InRange(e[1].Key - e[0].Key - e[0].Value, 0.9f, 1.2f);
                Assert.InRange(e[1].Value, 0.9f, 1.2f);
                // The cancel cuts f about 0.5 s after it was sent.
                Assert.InRange(Window.Showing(output, "q3_image: image 4x4").Value, 0.4f, 0.7f);
                // A jumpscare ("js_") is dropped by the pause, not held.
                var scare = Assert.Single(Window.Runs(output, "q2_image: image 3x3"));
                Assert.InRange(scare.Value, 0.4f, 0.7f);
                // The command plugin holds event scripts while paused, but not the app's own.
                Assert.True(output.IndexOf("echo command: app") < output.IndexOf("app_resume_all_events"));
                Assert.True(output.IndexOf("echo command: held") > output.IndexOf("app_resume_all_events"));
            }
        }

        [Fact]
        public void TheLoaderConfigIsLookedForInTheDataFolderTooAndABadEntryLeavesTheOthersLoading()
        {
            var alerts = Window.Layout("fallback");
            // Removing the config from the plugins folder leaves only the copy written under
            // AlertsWindow_Data below.
            File.Delete(Path.Combine(Window.Plugins(alerts), "loading_config.json"));
            // Paths there are taken from the data folder.
            var plugins = @"..\\..\\..\\data\\internal_mods\\unity_plugins\\";
            File.WriteAllText(Path.Combine(alerts, "AlertsWindow_Data", "loading_config.json"), "{\"Configs\": [{\"AssemblyPath\": \"none.dll\"}, " +
                string.Join(", ", new[] { "utility_plugin", "plugin_command_manager", "assets_loader_plugin" }.Select(p => $"{{\"AssemblyPath\": \"{plugins}{p}\\\\{p}.dll\"}}")) + "]}");
            using (var client = new Client())
            {
                var output = Window.Run(alerts, "--frames", "330").Result;

                Assert.Contains("Try to use debug path", output);
                // none.dll is listed first and fails, yet the three entries after it still load
                // with one valid plugin each.
                Assert.Contains("PluginManager can't load none.dll", output);
                Assert.Equal(3, Regex.Matches(output, "PluginManager found 1 valid plugins").Count);
                Assert.Contains(client.Received, m => m.Contains("plugin_configs"));
            }
        }

        [Fact]
        public void WithoutALoaderConfigNoPluginLoadsAndNoConfigsAreAskedFor()
        {
            var alerts = Window.Layout("noconfig");
            // With loading_config.json deleted, the log reports that the loader config can't be
            // loaded. Still, the settings are applied and no plugin_configs message reaches the
            // client.
            File.Delete(Path.Combine(Window.Plugins(alerts), "loading_config.json"));
            using (var client = new Client())
            {
                var output = Window.Run(alerts, "--frames", "300").Result;

                Assert.Contains("PluginManager can't load plugin loader config", output);
                Assert.DoesNotContain("[LOADING]", output);
                Assert.Contains("new settings: vol 80", output);
                Assert.DoesNotContain(client.Received, m => m.Contains("plugin_configs"));
            }
        }
    }
}
