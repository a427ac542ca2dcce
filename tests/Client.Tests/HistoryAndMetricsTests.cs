/*
 * Exercises the client's event history and its launch metric on the environment ClientApp.Start
 * prepares. The first test queues an event through EventsVM's private step, repeats it twice
 * through the history model, and then checks the history's repeat flags, the forest mod's events
 * file and the dashboard totals. The second test calls ServiceSMM.SendAppLaunched by reflection
 * and polls the backend's recorded requests until the metric arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Backend;
using HelperIO;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service;
using Xunit;

namespace Client.Tests
{
    public class HistoryAndMetricsTests
    {
        /// <summary>
        /// Flags for reaching non-public members, both instance and static, by reflection.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

        /// <summary>
        /// xUnit creates a new instance for each test, so Start runs before every test.
        /// </summary>
        public HistoryAndMetricsTests()
        {
            ClientApp.Start();
        }

        [Fact]
        public void History_RepeatsAndCountsOnTheDashboard()
        {
            string game = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "games", "forest");
            ClientApp.Models[GameNames.forest].SettingsData.InstallPath = game;
            string events = Path.Combine(game, "GarviVik_InteractiveModData", "events.txt");
            // Deleting the file first means the line count below sees only this test's writes.
            File.Delete(events);
            // A fresh dashboard makes the totals start from zero for this test.
            ClientApp.Complex.DashboardVM = new DashboardVM();
            var history = new EventsVM(_ => { });
            var data = new EventData(EventData.GenerateTestTransactionId(), "erin", 300, "spawn_enemy", "forest", "x", "twitch", "bits", false);

            // The history's step for an event the session's trigger queued: listed first, counted.
            MethodInfo add = typeof(EventsVM).GetMethod("ProcessAddingNextEvent", Private);
            add.Invoke(history, new object[] { new IndexedEventData { EventData = data, Index = 1 } });
            // Its repeat button, then the last event again (the F11 hotkey's call); repeats aren't counted.
            history.Model.RepeatEvent(data.ShallowCopy()).Wait();
            history.Model.RepeatLastEvent().Wait();
            add.Invoke(history, new object[] { new IndexedEventData { EventData = history.Model.LatestEventData, Index = 2 } });

            // Newest entries are listed first, so the repeat added with index 2 comes before the
            // original.
            Assert.Equal(new[] { true, false }, history.Events.Select(e => e.EventData.IsRepeatEvent));
            Assert.Equal(2, File.ReadAllLines(events).Count(line => line.Contains("erin") && line.Contains("spawn_enemy")));
            DashboardModel dashboard = ClientApp.Complex.DashboardVM.Model;
            // Only the first, non-repeat event is counted: one event with 300 bits.
            Assert.Equal((1, 300), (dashboard.EventsAmount, dashboard.BitsAmount));
        }

        [Fact]
        public void AppLaunched_IsSentAsAMetric()
        {
            // ComplexVM.AfterLoadActions's call, with metrics switched on by the release's marker.
            Type smm = typeof(ComplexVM).Assembly.GetType("InteractiveGameClientWPF.Service.SMM.ServiceSMM");
            smm.GetMethod("SendAppLaunched").Invoke(null, new object[] { "EN" });

            var watch = Stopwatch.StartNew();
            BackendServer.Request sent = null;
            // The metric is sent in the background, so the recorded requests are polled every 50
            // ms for up to 10 seconds.
            while (sent == null && watch.Elapsed.TotalSeconds < 10)
            {
                sent = ClientApp.Backend.Requests.FirstOrDefault(r => r.Path == "/api/app/metric/app_launched");
                Thread.Sleep(50);
            }
            Assert.NotNull(sent);
            Assert.Equal("POST", sent.Method);
            // The "EN" passed above must appear in lowercase in the query.
            Assert.Contains($"lang=en&app_version={ComplexVM.ProgramVersion}&", sent.Query);
            Assert.Contains("metric_id=" + ClientApp.MetricId, sent.Query);
        }
    }
}
