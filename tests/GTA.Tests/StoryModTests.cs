using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EventsIO;
using GTA;
using GTA.Native;
using ModHelper;
using ScriptHookHost;
using WebSocketIO.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace GTA.Tests
{
    /// <summary>
    /// One game session: the client's WebSocket room on 127.0.0.1:13719 /garvivik_gta5, and the
    /// script-hook host running 011 from its output folder as from a scripts folder.
    /// </summary>
    public class GameSession : IDisposable
    {
        /// <summary>The client's part: answers a config request with the settings it holds.</summary>
        public class Room : WebSocketBehavior
        {
            public static string settings = "{\"IsStopEventsOnDie\": true, \"IsStopEventsOnFail\": true, \"IsAlwaysShowTimers\": false}";

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.Data.Contains("\"config\""))
                    Send(new WebSocketMessage("config", settings).ToString());
            }
        }

        public readonly WebSocketServer server = new WebSocketServer("ws://127.0.0.1:13719");
        public readonly ScriptHost host;
        public readonly Script mod;
        public readonly UtilityConsole console;
        public readonly IDictionary hooks;
        public readonly string scripts, log;

        public GameSession()
        {
            server.AddWebSocketService<Room>("/garvivik_gta5");
            server.Start();
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "011_InteractiveGTA5")))
                root = Path.GetDirectoryName(root);
            scripts = Path.Combine(root, "011_InteractiveGTA5", "bin", "Debug");
            // The mod logs under scripts/ChaosTricksStoryMod of the game's folder when it exists.
            Directory.CreateDirectory(Path.Combine("scripts", "ChaosTricksStoryMod"));
            log = Path.Combine("scripts", "ChaosTricksStoryMod", "latest_log.txt");
            File.Delete(log);
            new EventsGenerator().Generate();

            host = new ScriptHost(scripts);
            mod = host.Scripts.Single();
            console = (UtilityConsole)mod.GetType().GetField("console").GetValue(mod);
            hooks = (IDictionary)mod.GetType().Assembly.GetType("InteractiveGTA5.EventsSharedData").GetProperty("EventsHook").GetValue(null);
            Until(() => server.WebSocketServices["/garvivik_gta5"].Sessions.Count == 1);
        }

        public void Frames(double seconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                host.Frame();
                Thread.Sleep(16);
            }
        }

        public void Until(Func<bool> condition, double seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                host.Frame();
                Thread.Sleep(16);
            }
            Assert.True(condition());
        }

        public void Send(string type, string data) => server.WebSocketServices["/garvivik_gta5"].Sessions.Broadcast(new WebSocketMessage(type, data).ToString());

        public void Event(string user, string eventId)
        {
            var generator = new EventsGenerator();
            generator.SetUsername(user);
            generator.SetEventID(eventId);
            generator.SetLang("en");
            generator.SetCost("1");
            Send("event", generator.Generate());
        }

        public void Run(string line) => console.RunCommand(line, new EventsDataParser().ParseEvent($"UserName=viewer&EventID=x&Lang=en"), null);

        public bool IsActive(string id) => (bool)hooks[id].GetType().GetProperty("IsActive").GetValue(hooks[id]);

        public string Log()
        {
            ((BufferedLogger)mod.GetType().Assembly.GetType("InteractiveGTA5.Tools").GetField("logger").GetValue(null)).Flush(true);
            return File.ReadAllText(log);
        }

        public void Dispose()
        {
            host.Abort();
            server.Stop();
        }
    }

    public class StoryModTests : IClassFixture<GameSession>
    {
        private readonly GameSession game;
        private static Ped Player => Game.Player.Character;

        public StoryModTests(GameSession game)
        {
            this.game = game;
            // Each test starts with no effect running and no spawn left, as after the ] key.
            game.host.KeyDown(Keys.OemCloseBrackets);
            game.host.KeyUp(Keys.OemCloseBrackets);
            game.Frames(0.1);
        }

        [Fact]
        public void Start_RegistersTheIdsOfTheCommandClasses()
        {
            var data = File.ReadAllText(Path.Combine(game.scripts, "commands.data"));
            var ids = game.hooks.Keys.Cast<string>().OrderBy(k => k).ToList();
            Assert.Equal(68, ids.Count);
            Assert.Equal(System.Text.RegularExpressions.Regex.Matches(data, "\"(\\w+)\":").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).OrderBy(k => k), ids);
            Assert.All(ids, id => Assert.True(game.console.IsValidCommandLine(id)));
        }
    }
}
