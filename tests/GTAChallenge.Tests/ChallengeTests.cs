/*
 * Drives the compiled challenge script inside ScriptHost against a simulated world.
 * ChallengeSession is an xunit class fixture, so every test in ChallengeTests shares one session:
 * a copy of the script's build output in a temp folder, a WebSocket room on a free port whose
 * number is written to ChaosWebSocketConfig.txt, and a running host. The room answers each config
 * request with Settings(). The constructor waits until props appear before any test runs. Tests
 * push viewer events through Event or Send, step frames with Until or Frames, and then assert on
 * entities, screen text and the log of native calls. State carries over between tests, so the test
 * that changes the config puts the defaults back in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EventsIO;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using ScriptHookHost;
using WebSocketIO.Data;
using WebSocketSharp.Server;
using Xunit;

namespace GTAChallenge.Tests
{
    /// <summary>
    /// One game session: the client's WebSocket room /garvivik_gta5_challenge (on a free port that
    /// ChaosWebSocketConfig.txt beside the script names), and the script-hook host running GardaTec from
    /// a copy of its output folder.
    /// </summary>
    public class ChallengeSession : IDisposable
    {
        /// <summary>
        /// This constant hides System.IO.Path inside the class, which is why the constructor spells
        /// System.IO.Path out in full.
        /// </summary>
        public const string Path = "/garvivik_gta5_challenge";

        /// <summary>The client's parameters for this mode, as it sends them in a config message.</summary>
        public static string Settings(int roadLength = 10, float rainRate = 1f, int spawnLimit = 120, string counts = "\"spawn_taxi_count\": 3") =>
            "{\"RoadWidth\": 5, \"RoadLength\": " + roadLength + ", \"SpawnLocation\": 0, \"RoadTexture\": 0, \"Weather\": 6, " +
            "\"BarrierInterval\": 3, \"PlayerSpeedCoeff\": 1.25, \"WinTimerInSec\": 1, \"SpawnLimit\": " + spawnLimit + ", \"MaxVehRotInDeg\": 90.0, " +
            "\"ForceCoeff\": 3.0, \"SpawnHeight\": 10.0, \"RainRate\": " + rainRate.ToString(System.Globalization.CultureInfo.InvariantCulture) +
            ", \"IsContainerType1Enabled\": true, \"IsContainerType2Enabled\": true, \"IsContainerType3Enabled\": true, " +
            "\"IsExtraBarriersEnabled\": true, \"SpawnCount\": {" + counts + "}}";

        /// <summary>
        /// WebSocketSharp creates one Room for each connection; any message containing the quoted
        /// word "config" gets the default Settings back as a config message, and every other
        /// message is ignored.
        /// </summary>
        public class Room : WebSocketBehavior
        {
            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                if (e.Data.Contains("\"config\""))
                    Send(new WebSocketMessage("config", Settings()).ToString());
            }
        }

        public readonly WebSocketServer server;
        public readonly ScriptHost host;
        public readonly string scripts;

        /// <summary>
        /// The loop climbs from the test bin folder until a parent holds the GardaTec folder, and
        /// then copies its bin/Debug output, so that Debug build must exist. If no parent holds it,
        /// GetDirectoryName eventually returns null and Path.Combine throws.
        /// </summary>
        public ChallengeSession()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(System.IO.Path.Combine(root, "GardaTec")))
                root = System.IO.Path.GetDirectoryName(root);
            // A GUID in the folder name keeps each session's copy apart, and Dispose deletes it.
            scripts = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gta5_challenge_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(scripts);
            foreach (var file in Directory.GetFiles(System.IO.Path.Combine(root, "GardaTec", "bin", "Debug")))
                File.Copy(file, System.IO.Path.Combine(scripts, System.IO.Path.GetFileName(file)));

            // Port 0 lets the OS pick a free port, which is released at once so that the WebSocket
            // server can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The port is written as bare digits into the file that sits beside the script.
            File.WriteAllText(System.IO.Path.Combine(scripts, "ChaosWebSocketConfig.txt"), port.ToString());
            server = new WebSocketServer($"ws://127.0.0.1:{port}");
            server.AddWebSocketService<Room>(Path);
            server.Start();

            // The clock is set to 20:00 before the host starts, so Config_StartsTheMode can see
            // the mode change it to noon.
            World.CurrentTimeOfDay = TimeSpan.FromHours(20);
            host = new ScriptHost(scripts);
            // Until asserts, so the fixture fails if no prop exists after 15 s of frames.
            Until(() => World.Entities.OfType<Prop>().Any(), 15);
        }

        /// <summary>
        /// The condition is never true and the assert is off, so frames simply run for the given
        /// time.
        /// </summary>
        public void Frames(double seconds) => Until(() => false, seconds, false);

        /// <summary>
        /// Each pass runs one host frame and then sleeps 16 ms, about 60 frames a second. The
        /// condition is checked once more for the assert, so a condition that turns true right at
        /// the timeout still passes.
        /// </summary>
        public void Until(Func<bool> condition, double seconds = 10, bool assert = true)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                host.Frame();
                Thread.Sleep(16);
            }
            if (assert)
                Assert.True(condition());
        }

        /// <summary>
        /// Broadcast reaches every session connected to the room.
        /// </summary>
        public void Send(string type, string data) => server.WebSocketServices[Path].Sessions.Broadcast(new WebSocketMessage(type, data).ToString());

        /// <summary>
        /// Each event is sent as a generated line with language "en" and cost "1", in the same form
        /// the file readers parse.
        /// </summary>
        public void Event(string user, string eventId)
        {
            var generator = new EventsGenerator();
            generator.SetUsername(user);
            generator.SetEventID(eventId);
            generator.SetLang("en");
            generator.SetCost("1");
            Send("event", generator.Generate());
        }

        /// <summary>
        /// The script writes latest_log.txt into the folder it runs from, which is the scripts
        /// copy.
        /// </summary>
        public string Log() => File.ReadAllText(System.IO.Path.Combine(scripts, "latest_log.txt"));

        public void Dispose()
        {
            // The host is stopped first so that no frame touches the server or the folder while
            // they are torn down.
            host.Abort();
            server.Stop();
            Directory.Delete(scripts, true);
        }
    }

    public class ChallengeTests : IClassFixture<ChallengeSession>
    {
        private readonly ChallengeSession game;
        /// <summary>
        /// The player ped is looked up again on every access.
        /// </summary>
        private static Ped Player => Game.Player.Character;
        // The road of the settings: 5 columns from the water location, 6 m wide containers.
        private static readonly Vector3 Start = new Vector3(-1885f, -7997f, 245f);

        public ChallengeTests(ChallengeSession game)
        {
            this.game = game;
        }

        /// <summary>
        /// Vehicles are matched by the Model built from the given name.
        /// </summary>
        private static int Vehicles(string model) => World.GetAllVehicles().Count(v => v.Model == new Model(model));

        [Fact]
        public void Config_StartsTheMode()
        {
            // 5 x 10 road, a barrier at its start, 3-high walls on both sides, a 5 + 3 finish and
            // the extra barriers on rows 3, 6 and 9, all frozen in place.
            Assert.Equal(50 + 1 + 60 + 8 + 3, World.Entities.OfType<Prop>().Count(p => p.IsPositionFrozen && !p.HasGravity));
            // The player must stand within 1 cm of Start.
            Assert.True(Player.Position.DistanceTo(Start) < 0.01f, Player.Position.ToString());
            Assert.Equal(Weather.Raining, World.Weather);
            // Noon here shows the mode replaced the 20:00 set in the fixture constructor.
            Assert.Equal(TimeSpan.FromHours(12), World.CurrentTimeOfDay);
            Assert.False(Hud.IsVisible || Hud.IsRadarVisible);
            // The native call log must show SET_PED_POPULATION_BUDGET called with 0 at some point.
            Assert.Contains(Function.Calls, c => c.hash == Hash.SET_PED_POPULATION_BUDGET && (int)c.args[0].Value == 0);
            Assert.True(Player.IsBulletProof && Player.IsCollisionProof);
            // Car rain: cars of the stand-in's car class dropped ahead of the player.
            game.Until(() => World.GetAllVehicles().Any(v => v.Model.IsCar && v.IsUndriveable && v.Position.Y > Start.Y + 30f && v.Position.Z >= Start.Z + 10f));
        }

        [Fact]
        public void FallingSendsBackAndTheFinishCountsAWin()
        {
            // A spot 60 m below the road counts as a fall, and the player is expected back at
            // Start within 2 s.
            Player.Position = Start + new Vector3(30f, 40f, -60f);
            game.Until(() => Player.Position == Start, 2);

            // 500 m up the road is past the finish of the 10-row road, so a win message is
            // expected, then a return to Start within 3 s.
            Player.Position = Start + new Vector3(0f, 500f, 0f);
            game.Until(() => Screen.Subtitles.Contains("Congratulation!"), 2);
            game.Until(() => Player.Position == Start, 3);
            Assert.Contains("Time end", Screen.Subtitles);
            // The counter drawn last is expected to read "1/10".
            game.Until(() => TextElement.Drawn.LastOrDefault() == "1/10", 1);
        }

        [Fact]
        public void Events_RunTheirCommandsWithTheViewersNameShown()
        {
            // Three taxis are expected because Settings sets spawn_taxi_count to 3.
            game.Event("alice", "spawn_taxi");
            game.Until(() => Vehicles("taxi") == 3);
            var taxi = World.GetAllVehicles().First(v => v.Model == new Model("taxi"));
            // Spawned taxis are expected to receive a straight downward force of 5.
            game.Until(() => taxi.Forces.Any(f => f.force == Vector3.WorldDown * 5f));
            game.Event("bob", "spawn_bikes");
            // spawn_bikes is expected to add exactly one vehicle from the three bike models.
            game.Until(() => Vehicles("bmx") + Vehicles("cruiser") + Vehicles("scorcher") == 1);
            game.Event("carol", "spawn_sportscars");
            game.Until(() => new[] { "adder", "zentorno", "t20", "infernus" }.Sum(Vehicles) == 1);
            game.Event("dave", "spawn_forklift");
            game.Until(() => Vehicles("forklift") == 1);
            // The help text gathers every sender's name with its action, and "~w~" is the colour
            // code that follows each name.
            game.Until(() => Screen.HelpTexts.Any(t => t.Contains("alice~w~ dropped taxis") && t.Contains("dave~w~ dropped forklifts")));

            // The left key is held before shuffle_keys, and the remapped input is then expected to
            // appear as MoveLeftRight with value 1.
            Game.PressedControls.Add(GTA.Control.MoveLeftOnly);
            game.Event("erin", "shuffle_keys");
            game.Until(() => Game.ControlValues.TryGetValue(GTA.Control.MoveLeftRight, out var v) && v == 1f);
            // The held keys are cleared so that later tests do not see them pressed.
            Game.PressedControls.Clear();
            game.Event("frank", "super_jumps");
            game.Until(() => Game.Player.ThisFrame.Contains("SuperJump"));
            game.Event("grace", "super_speed");
            game.Until(() => Game.Player.RunSpeedMultiplier == 1.5f);
            game.Event("heidi", "meteors");
            // Meteors are expected as peds of this model placed more than 100 m above Start.
            game.Until(() => World.GetAllPeds().Any(p => p.Model == new Model(PedHash.ChiCold01GMM) && p.Position.Z > Start.Z + 100));
            game.Event("ivan", "ragdoll");
            game.Until(() => Player.RagdollTime == 5000);
            game.Event("judy", "drugs");
            game.Until(() => Function.Calls.Any(c => c.hash == Hash.SET_TIMECYCLE_MODIFIER_STRENGTH));
            game.Event("mallory", "random_clothing");
            game.Until(() => Function.Calls.Any(c => c.hash == Hash.SET_PED_RANDOM_COMPONENT_VARIATION));
            game.Event("oscar", "view_from_top");
            game.Until(() => World.RenderingCamera.Position.Z > Player.Position.Z + 25f);
            // Moving the player 100 m up the road first makes the teleport back to Start
            // observable.
            Player.Position = Start + new Vector3(0f, 100f, 0f);
            game.Event("peggy", "teleport_to_start");
            game.Until(() => Player.Position == Start);
            game.Until(() => Screen.HelpTexts.Any(t => t.Contains("peggy~w~ sent you back to the start")));
        }

        [Fact]
        public void RandomVehicle_FromAPresetListSpawnsOneOfThatList()
        {
            // The host must have loaded exactly one script, and its public field "console" is read
            // by reflection to run a command without going through an event.
            var mod = game.host.Scripts.Single();
            var console = (ModHelper.UtilityConsole)mod.GetType().GetField("console").GetValue(mod);
            // The event data is parsed from a raw line, so the keys may be in any case.
            console.RunCommand("spawn_random_veh all_boats", new EventsDataParser().ParseEvent("UserName=rupert&EventID=x&Lang=en"));
            game.Until(() => World.GetAllVehicles().Any(v => v.Model.IsBoat));
            // The boats are deleted so that they do not add to vehicle counts in other tests.
            foreach (var boat in World.GetAllVehicles().Where(v => v.Model.IsBoat))
                boat.Delete();
        }

        [Fact]
        public void SpawnedVehicles_PushOnTheirFirstCollisionAndGoAfterTheirLifetime()
        {
            game.Event("trent", "spawn_forklift");
            game.Until(() => Vehicles("forklift") > 0);
            // The newest forklift is taken because earlier tests may have left others.
            var forklift = World.GetAllVehicles().Last(v => v.Model == new Model("forklift"));
            // After 0.2 s of frames with no collision, no southward force may have been applied
            // yet.
            game.Frames(0.2);
            Assert.DoesNotContain(forklift.Forces, f => f.force.Y < 0f);
            // Setting PropCollidingWith makes the forklift report a collision with a road prop.
            forklift.PropCollidingWith = World.Entities.OfType<Prop>().First();
            // Pushed down the road (south) once by 20 x ForceCoeff 3, then a little every frame.
            game.Until(() => forklift.Forces.Count(f => f.force.Y < 0f) > 1);
            // The first push is 20 times ForceCoeff 3, which makes 60 toward the south, checked
            // within 0.01.
            Assert.Contains(forklift.Forces, f => f.force.DistanceTo(Vector3.WorldSouth * 60f) < 0.01f);
            // The forklift is expected to be removed within 35 s.
            game.Until(() => !forklift.Exists(), 35);
        }

        [Fact]
        public void UnknownEvent_RunsNoCommandAndShowsTheNameWithTheMissingText()
        {
            // Only non-car vehicles are counted, because the car rain keeps adding cars.
            int vehicles = World.GetAllVehicles().Count(v => !v.Model.IsCar);
            game.Event("eve", "no_such_event");
            // The name is shown followed by "trans_error" where an event's text is expected.
            game.Until(() => Screen.HelpTexts.Any(t => t.Contains("eve~w~ trans_error")));
            Assert.Equal(vehicles, World.GetAllVehicles().Count(v => !v.Model.IsCar));
            // The log is expected to record the attempt within 7 s.
            game.Until(() => game.Log().Contains("Try to execute event: 'no_such_event'"), 7);
        }

        [Fact]
        public void NewConfig_RebuildsTheRoadAndKeepsTheSpawnLimit()
        {
            // finally sends the default settings again so the other tests find the full road.
            try
            {
                game.Event("walter", "spawn_forklift");
                game.Until(() => Vehicles("forklift") > 0);
                var old = World.GetAllVehicles().Where(v => v.Model == new Model("forklift")).ToList();
                // Rain rate 0 stops the car rain, and a spawn limit of 2 lets the limit be seen
                // with the 3-taxi event.
                game.Send("config", ChallengeSession.Settings(roadLength: 4, rainRate: 0f, spawnLimit: 2));
                // One road: 5 x 4 with its walls, start barrier, finish and one extra barrier.
                game.Until(() => World.Entities.OfType<Prop>().Count(p => p.IsPositionFrozen) == 20 + 24 + 1 + 8 + 1);
                // Rebuilding the road removes vehicles spawned before the new config.
                Assert.All(old, v => Assert.False(v.Exists()));
                // With rain rate 0, no vehicles are left after the rebuild.
                Assert.Empty(World.GetAllVehicles());

                game.Event("walter", "spawn_taxi");
                // The taxi event asks for 3, but only 2 are allowed at once.
                game.Until(() => Vehicles("taxi") == 2);
                var first = World.GetAllVehicles().First();
                // Two seconds later the third has still not appeared.
                game.Frames(2);
                Assert.Equal(2, Vehicles("taxi"));
                // The third waits until the oldest may go (older than 6 s), then takes its place.
                game.Until(() => !first.Exists() && Vehicles("taxi") == 2, 8);
            }
            finally
            {
                game.Send("config", ChallengeSession.Settings());
                // 122 is the frozen-prop count of the default road checked in
                // Config_StartsTheMode.
                game.Until(() => World.Entities.OfType<Prop>().Count(p => p.IsPositionFrozen) == 122);
            }
        }
    }
}
