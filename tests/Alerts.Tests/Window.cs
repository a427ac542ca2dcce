using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

// The window runs as its own process against one port, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alerts.Tests
{
    /// <summary>
    /// The client's part: a websocket-sharp server on the client's port and room for this window. It answers a
    /// config request with the window's settings and sends messages as the client's senders do ({"type","data"}). The
    /// client's own WebSocketUGC_Sender can't run here: starting its server touches HelperUI.Tools, which holds WPF types.
    /// </summary>
    public sealed class Client : IDisposable
    {
        public const string Settings = "{\"selected_display\":0,\"volume\":80}";
        private static readonly List<string> received = new List<string>();
        private readonly WebSocketServer server;

        private class Room : WebSocketBehavior
        {
            protected override void OnMessage(MessageEventArgs e)
            {
                lock (received) received.Add(e.Data);
                if (e.Data.Contains("\"config\""))
                    Send(Message("config", Settings));
            }
        }

        public Client()
        {
            lock (received) received.Clear();
            // The port alone (Mono's address reuse would let another run's server share it); another run may hold it a while.
            for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(500))
            {
                server = new WebSocketServer("ws://127.0.0.1:13715");
                server.AddWebSocketService<Room>("/garvivik_jumpscare");
                server.Log.Output = (data, path) => { };
                try
                {
                    server.Start();
                    return;
                }
                catch (InvalidOperationException) when (watch.Elapsed < TimeSpan.FromSeconds(60))
                {
                }
            }
        }

        public static string Message(string type, string data) => JsonConvert.SerializeObject(new { type, data });

        public string[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        public void Send(string type, string data) => server.WebSocketServices["/garvivik_jumpscare"].Sessions.Broadcast(Message(type, data));

        public void Send(string type, object data) => Send(type, JsonConvert.SerializeObject(data));

        /// <summary>A plugin_manager_command as the client's UGC sender makes it.</summary>
        public void Commands(string eventId, string commands) => Send("plugin_manager_command", new { eventId, commands });

        /// <summary>The window asks for plugin configs once its plugins are up and it went topmost.</summary>
        public void WaitForPluginConfigsRequest() =>
            Assert.True(SpinWait.SpinUntil(() => Received.Any(m => m.Contains("\"plugin_configs\"")), 30000), "no plugin_configs request");

        public void Dispose() => server.Stop();
    }

    /// <summary>The alerts window as the client starts it: the app folder laid out as shipped, the host run from it.</summary>
    public static class Window
    {
        private static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>&lt;app&gt;/external_tools/alerts (the host's folder, with AlertsWindow_Data) and
        /// &lt;app&gt;/data/internal_mods/unity_plugins with loading_config.json and one folder a plugin.</summary>
        public static string Layout(string name)
        {
            var app = Path.Combine(Bin, "scratch", name + "_" + Guid.NewGuid().ToString("N"));
            var alerts = Path.Combine(app, "external_tools", "alerts");
            Copy(Path.Combine(Bin, "AlertsWindow_Data"), Path.Combine(alerts, "AlertsWindow_Data"));
            // The host with the assemblies it loads, and no other (the plugins load from their own folders).
            var assemblies = new Queue<AssemblyName>(new[] { typeof(AlertsWindowHost.Program).Assembly.GetName() });
            for (var seen = new HashSet<string>(); assemblies.Count > 0;)
            {
                var next = assemblies.Dequeue();
                var file = new[] { ".dll", ".exe" }.Select(e => Path.Combine(Bin, next.Name + e)).FirstOrDefault(File.Exists);
                if (file == null || !seen.Add(next.Name)) continue;
                File.Copy(file, Path.Combine(alerts, Path.GetFileName(file)));
                foreach (var reference in Assembly.Load(next).GetReferencedAssemblies()) assemblies.Enqueue(reference);
            }
            File.Copy(Path.Combine(Bin, "loading_config.json"), Directory.CreateDirectory(Plugins(alerts)).FullName + "/loading_config.json");
            Plugin(alerts, "utility_plugin");
            Plugin(alerts, "plugin_command_manager", "notify_settings.json", "window_capture_notify_settings.json", "lang.json",
                "plugin_events.ugc", "plugin_subtasks.ugc", "notify.png");
            Plugin(alerts, "assets_loader_plugin");
            return alerts;
        }

        public static string Plugins(string alerts) => Path.Combine(alerts, "..", "..", "data", "internal_mods", "unity_plugins");

        private static void Plugin(string alerts, string name, params string[] files)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Plugins(alerts), name)).FullName;
            foreach (var file in files.Concat(new[] { name + ".dll" }))
                File.Copy(Path.Combine(Bin, file), Path.Combine(dir, file));
        }

        private static void Copy(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>Starts the host from the alerts folder; the task ends with its output once it quits.</summary>
        public static Task<string> Run(string alerts, params string[] args)
        {
            // One stream, so that errors stay in order with the rest.
            var command = $"exec mono AlertsWindowHost.exe {string.Join(" ", args)} 2>&1";
            var start = new ProcessStartInfo("/bin/sh", "-c '" + command + "'")
            {
                WorkingDirectory = alerts,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            return Task.Run(() =>
            {
                Assert.True(process.WaitForExit(120000));
                return output.Result;
            });
        }

        /// <summary>The "[player] &lt;time&gt; s: &lt;what the window shows&gt;" lines, in order.</summary>
        public static KeyValuePair<float, string>[] Shown(string output) =>
            output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[player] "))
                .Select(l => l.Substring(9).Split(new[] { " s: " }, 2, StringSplitOptions.None))
                .Select(p => new KeyValuePair<float, string>(float.Parse(p[0], CultureInfo.InvariantCulture), p[1])).ToArray();

        /// <summary>From when and how long the window showed something holding that text, each time.</summary>
        public static List<KeyValuePair<float, float>> Runs(string output, string part)
        {
            var runs = new List<KeyValuePair<float, float>>();
            float from = -1;
            foreach (var shown in Shown(output))
            {
                if (shown.Value.Contains(part) == from >= 0) continue;
                if (from < 0) from = shown.Key;
                else
                {
                    runs.Add(new KeyValuePair<float, float>(from, shown.Key - from));
                    from = -1;
                }
            }
            if (from >= 0) runs.Add(new KeyValuePair<float, float>(from, float.PositiveInfinity));
            return runs;
        }

        /// <summary>The first time the window showed something holding that text.</summary>
        public static KeyValuePair<float, float> Showing(string output, string part)
        {
            var runs = Runs(output, part);
            Assert.True(runs.Count > 0, part + " never shown:\n" + output);
            return runs[0];
        }
    }
}
