/*
 * Runs the InteractiveGTA5 mod inside a script-hook host and plays its client with a local
 * WebSocket server, then checks what the mod does to the game. GameSession is the xUnit class
 * fixture shared by every test. It starts the server, finds the mod's build folder, clears the
 * mod's log, starts the host, and uses reflection to reach the mod's console, hook table, settings
 * and logger. It then waits until the mod connects. Tests send events over the socket or run
 * console lines, advance the host with Frames or Until, and check game state, help texts, recorded
 * native calls or the log text.
 */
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
using Screen = GTA.UI.Screen;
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
    /// script-hook host running InteractiveGTA5 from its output folder as from a scripts folder.
    /// </summary>
    public class GameSession : IDisposable
    {
        /// <summary>The client's part: answers a config request with the settings it holds.</summary>
        public class Room : WebSocketBehavior
        {
            /// <summary>
            /// Sent in answer to every config request; the finally block of DeathAndFade sends it
            /// again to put the shared session back on these values.
            /// </summary>
            public const string settings = "{\"IsStopEventsOnDie\": true, \"IsStopEventsOnFail\": true, \"IsAlwaysShowTimers\": false}";

            protected override void OnMessage(MessageEventArgs e)
            {
                // Only a message whose text holds the quoted word config gets an answer; every
                // other message is ignored.
                if (e.Data.Contains("\"config\""))
                    Send(new WebSocketMessage("config", settings).ToString());
            }
        }

        /// <summary>
        /// The address and the /garvivik_gta5 path must be the ones the mod dials, because the
        /// constructor waits for exactly one session on that path.
        /// </summary>
        public readonly WebSocketServer server = new WebSocketServer("ws://127.0.0.1:13719");
        public readonly ScriptHost host;
        public readonly Script mod;
        public readonly UtilityConsole console;
        /// <summary>
        /// Keyed by command id strings; DurationInSec and IsActive read each value's properties of
        /// those names by reflection.
        /// </summary>
        public readonly IDictionary hooks;
        /// <summary>
        /// scripts is the mod's Debug output, loaded by the host as its scripts folder; log is
        /// relative to the working directory, where the mod writes.
        /// </summary>
        public readonly string scripts, log;

        public GameSession()
        {
            server.AddWebSocketService<Room>("/garvivik_gta5");
            server.Start();
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries one parent at a time until a folder holding
            // InteractiveGTA5 is found; at the drive root GetDirectoryName returns null and the
            // Combine call throws.
            while (!Directory.Exists(Path.Combine(root, "InteractiveGTA5")))
                root = Path.GetDirectoryName(root);
            scripts = Path.Combine(root, "InteractiveGTA5", "bin", "Debug");
            // The mod logs under the scripts/ folder its Tools.cs names, when that folder exists.
            var logFolder = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Path.Combine(root, "InteractiveGTA5", "src", "Tools.cs")),
                "logFolder = Path.Combine\\(\"scripts\", \"(\\w+)\"\\)").Groups[1].Value;
            // The folder name comes from the text of the mod's Tools.cs, so the test looks where
            // the mod writes; creating the folder is what lets the mod log at all.
            Directory.CreateDirectory(Path.Combine("scripts", logFolder));
            log = Path.Combine("scripts", logFolder, "latest_log.txt");
            // Delete does nothing when the file is absent; clearing it keeps Log to this session's
            // lines only.
            File.Delete(log);
            new EventsGenerator().Generate();

            host = new ScriptHost(scripts);
            // Single throws unless the host loaded exactly one script.
            mod = host.Scripts.Single();
            console = (UtilityConsole)mod.GetType().GetField("console").GetValue(mod);
            hooks = (IDictionary)mod.GetType().Assembly.GetType("InteractiveGTA5.EventsSharedData").GetProperty("EventsHook").GetValue(null);
            // Blocks until the mod's WebSocket connects, failing the fixture after the default 10
            // seconds.
            Until(() => server.WebSocketServices["/garvivik_gta5"].Sessions.Count == 1);
        }

        public void Frames(double seconds)
        {
            // Runs frames for wall-clock time with a 16 ms pause each, about 60 a second, so
            // Frames(0.1) gives around six frames.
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
            // The condition is checked before each frame, so a condition already true costs no
            // frame.
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                host.Frame();
                Thread.Sleep(16);
            }
            // Checks again after the loop so that a timeout fails the test instead of returning
            // quietly.
            Assert.True(condition());
        }

        /// <summary>
        /// Broadcast reaches every session on the path, which after the constructor is the mod
        /// alone.
        /// </summary>
        public void Send(string type, string data) => server.WebSocketServices["/garvivik_gta5"].Sessions.Broadcast(new WebSocketMessage(type, data).ToString());

        /// <summary>
        /// Builds an event string as the client would, for the given viewer name and id, in English
        /// at cost 1.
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
        /// Runs a line straight through the mod's console with fixed event data for a viewer named
        /// viewer and no handler for unknown commands.
        /// </summary>
        public void Run(string line) => console.RunCommand(line, new EventsDataParser().ParseEvent($"UserName=viewer&EventID=x&Lang=en"), null);

        public bool Setting(string name)
        {
            // SettingsManager.Data is a static property; the named property must be a bool or the
            // cast throws.
            var data = mod.GetType().Assembly.GetType("InteractiveGTA5.SettingsManager").GetProperty("Data").GetValue(null);
            return (bool)data.GetType().GetProperty(name).GetValue(data);
        }

        public float DurationInSec(string id) => (float)hooks[id].GetType().GetProperty("DurationInSec").GetValue(hooks[id]);

        public bool IsActive(string id) => (bool)hooks[id].GetType().GetProperty("IsActive").GetValue(hooks[id]);

        public string Log()
        {
            ((BufferedLogger)mod.GetType().Assembly.GetType("InteractiveGTA5.Tools").GetField("logger").GetValue(null)).Flush(true);
            return File.ReadAllText(log);
        }

        public void Dispose()
        {
            // The host stops first, so the mod no longer runs while its server goes down.
            host.Abort();
            server.Stop();
        }
    }

    /// <summary>
    /// Every test shares one GameSession and game world, so each one undoes what it leaves behind:
    /// vehicles, settings, health or fade results.
    /// </summary>
    public class StoryModTests : IClassFixture<GameSession>
    {
        private readonly GameSession game;
        /// <summary>
        /// Read anew on each use, so it follows the current player ped.
        /// </summary>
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
            // Every hook id must also be a quoted key in the commands.data that sits beside the
            // mod, with 68 of each, and each id alone must pass as a valid command line.
            var data = File.ReadAllText(Path.Combine(game.scripts, "commands.data"));
            var ids = game.hooks.Keys.Cast<string>().OrderBy(k => k).ToList();
            Assert.Equal(68, ids.Count);
            Assert.Equal(System.Text.RegularExpressions.Regex.Matches(data, "\"(\\w+)\":").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).OrderBy(k => k), ids);
            Assert.All(ids, id => Assert.True(game.console.IsValidCommandLine(id)));
            // The tools tables sort every model by its class.
            var tables = game.mod.GetType().Assembly.GetType("InteractiveGTA5.HelperVehicles");
            // Maps each HelperVehicles table name to the model test its entries must pass; the
            // Airs table may hold planes or helicopters.
            var classes = new Dictionary<string, Func<Model, bool>> { ["Cars"] = m => m.IsCar, ["Bikes"] = m => m.IsBike, ["Boats"] = m => m.IsBoat, ["Airs"] = m => m.IsPlane || m.IsHelicopter };
            foreach (var table in classes)
            {
                var hashes = ((IEnumerable)tables.GetProperty(table.Key).GetValue(null)).Cast<VehicleHash>().ToList();
                Assert.NotEmpty(hashes);
                Assert.All(hashes, h => Assert.True(table.Value(new Model(h))));
            }
        }

        [Fact]
        public void Events_RunTheirCommandLinesAndShowTheNotice()
        {
            // Values are taken before the events so each check is relative: give_money adds 1000,
            // wanted_up adds 2 stars, and give_vehicle puts the viewer's name on a licence plate.
            int money = Game.Player.Money, wanted = Game.Player.WantedLevel;
            game.Event("alice", "give_money");
            game.Until(() => Game.Player.Money == money + 1000);
            game.Until(() => Screen.HelpTexts.Any(t => t.Contains("alice~w~ gave money")));
            game.Event("bob", "wanted_up");
            game.Until(() => Game.Player.WantedLevel == wanted + 2);
            game.Event("carol", "give_vehicle");
            game.Until(() => World.GetAllVehicles().Any(v => v.Mods.LicensePlate == "carol"));
            game.Event("dave", "super_speed");
            game.Until(() => game.IsActive("super_speed") && Player.IsCollisionProof && Game.Player.RunSpeedMultiplier == 6f);
            // The event's timer has started and counted down a little, so its remaining time sits
            // just under 120 seconds.
            Assert.InRange(game.DurationInSec("super_speed"), 115f, 120f);
        }

        [Fact]
        public void TimedEffect_EndsByItsTimer()
        {
            // The argument is the duration in seconds, so the effect is still on after 0.2 s and
            // has ended within the next 3.
            game.Run("super_speed 1");
            game.Frames(0.2);
            Assert.True(game.IsActive("super_speed") && Player.IsCollisionProof);
            game.Until(() => !game.IsActive("super_speed"), 3);
            // When the timer ends, collision proofing and the 1x run speed both come back.
            Assert.False(Player.IsCollisionProof);
            Assert.Equal(1f, Game.Player.RunSpeedMultiplier);
        }

        [Fact]
        public void UnknownEventId_RunsNoCommandAndShowsTheNameWithTheMissingText()
        {
            // An unknown id changes neither money nor the entity count; the notice shows the
            // viewer's name followed by the missing-translation text.
            int money = Game.Player.Money, entities = World.Entities.Count;
            game.Event("eve", "no_such_event");
            game.Until(() => Screen.HelpTexts.Any(t => t.Contains("eve~w~ trans_error")));
            Assert.Equal(money, Game.Player.Money);
            Assert.Equal(entities, World.Entities.Count);
            Assert.Contains("HelperCommandManagerFormatted key no_such_event", game.Log());
        }

        [Fact]
        public void Keys_StopEffectsDeleteSpawnsAndShowTimers()
        {
            // [ deletes spawned vehicles but leaves running effects; ] does both.
            game.Run("super_speed 60");
            game.Run("give_vehicle");
            var vehicle = World.GetAllVehicles().Last();
            game.host.KeyDown(Keys.OemOpenBrackets);
            game.Frames(0.1);
            Assert.False(vehicle.Exists());
            Assert.True(game.IsActive("super_speed"));

            game.host.KeyDown(Keys.B);
            // Holding B shows the effect timers; up to 8 seconds are allowed for the help text to
            // appear.
            game.Until(() => Screen.HelpTexts.Any(t => t.StartsWith("Active effects") && t.Contains("Super speed 60 s")), 8);
            game.host.KeyUp(Keys.B);
            game.Frames(1.2);
            // After B is released and the list is cleared, no new timer text may appear within
            // half a second.
            Screen.HelpTexts.Clear();
            game.Frames(0.5);
            Assert.DoesNotContain(Screen.HelpTexts, t => t.StartsWith("Active effects"));

            game.Run("give_vehicle");
            vehicle = World.GetAllVehicles().Last();
            game.host.KeyDown(Keys.OemCloseBrackets);
            game.Frames(0.1);
            Assert.False(vehicle.Exists());
            Assert.False(game.IsActive("super_speed"));
            Assert.False(Player.IsCollisionProof);
        }

        [Fact]
        public void DeathAndFade_StopEffectsAsTheSettingsSay()
        {
            // The finally block restores health, the fade result and the default config even when
            // an assert fails, since later tests share this session.
            try
            {
                game.Run("super_speed 60");
                // Health 0 counts as death; with IsStopEventsOnDie on, the effect stops within a
                // few frames.
                Player.Health = 0;
                game.Frames(0.1);
                Assert.False(game.IsActive("super_speed"));
                Player.Health = 200;
                game.Frames(0.1);

                game.Run("super_speed 60");
                // Function.Results sets what the native returns, so a faded-out screen acts as a
                // failed mission for IsStopEventsOnFail.
                Function.Results[Hash.IS_SCREEN_FADED_IN] = false;
                game.Frames(0.1);
                Assert.False(game.IsActive("super_speed"));
                Function.Results[Hash.IS_SCREEN_FADED_IN] = true;

                game.Send("config", "{\"IsStopEventsOnDie\": false, \"IsStopEventsOnFail\": false}");
                // Waits for the mod to apply the new config before testing that death and fade no
                // longer stop effects.
                game.Until(() => !game.Setting("IsStopEventsOnDie"));
                game.Run("super_speed 60");
                Player.Health = 0;
                Function.Results[Hash.IS_SCREEN_FADED_IN] = false;
                game.Frames(0.1);
                Assert.True(game.IsActive("super_speed"));
            }
            finally
            {
                Player.Health = 200;
                Function.Results[Hash.IS_SCREEN_FADED_IN] = true;
                game.Send("config", GameSession.Room.settings);
                game.Until(() => game.Setting("IsStopEventsOnDie"));
            }
        }

        [Fact]
        public void EveryCommand_RunsOnceThroughTheConsoleWithoutError()
        {
            // The player sits in a car first, so commands that act on the current vehicle have
            // one.
            var car = World.CreateVehicle(VehicleHash.Adder, Player.Position + new GTA.Math.Vector3(0, 5, 0));
            Player.SetIntoVehicle(car, VehicleSeat.Driver);
            // Only log text written after this point is checked, so earlier tests' errors do not
            // count.
            var before = game.Log().Length;
            foreach (string id in game.hooks.Keys)
            {
                // Each id runs with no arguments, so every command's default path runs once.
                game.Run(id);
                game.Frames(0.05);
            }
            game.Frames(1);
            var log = game.Log().Substring(before);
            Assert.DoesNotContain("execute command error", log);
            Assert.DoesNotContain("[ERROR]", log);
            // Leaving the car keeps later tests on foot.
            Player.CurrentVehicle = null;
        }

        [Fact]
        public void GiveMoney_NeverLeavesLessThanZero()
        {
            game.Run("give_money 1000");
            game.Run("give_money -99999999");
            // Whatever the starting money, the large negative gift leaves exactly 0, never a
            // negative balance.
            Assert.Equal(0, Game.Player.Money);
        }

        [Fact]
        public void EventWithoutId_IsDropped()
        {
            // The EventID field is empty; after 3 seconds there must be no notice naming the
            // viewer, only a log line.
            game.Send("event", "UserName=frank&Cost=1&EventID=&Lang=en&ExtraInfo=");
            game.Frames(3);
            Assert.DoesNotContain(Screen.HelpTexts, t => t.Contains("frank"));
            Assert.Contains("ProcessEvent eventID is null or empty", game.Log());
        }

        [Fact]
        public void PedsVanish_GivesThePopulationBackWhenItEnds()
        {
            game.Run("peds_vanish 1");
            game.Until(() => !game.IsActive("peds_vanish"), 3);
            game.Frames(0.1);
            // Function.Calls records native calls; the last budget calls after the effect ends
            // must set both populations back to 3.
            Assert.Equal(3, (int)Function.Calls.FindLast(c => c.hash == Hash.SET_PED_POPULATION_BUDGET).args[0].Value);
            Assert.Equal(3, (int)Function.Calls.FindLast(c => c.hash == Hash.SET_VEHICLE_POPULATION_BUDGET).args[0].Value);
        }

        [Fact]
        public void VehicleInvisible_ShowsTheCarTakenDuringTheEffectWhenItEnds()
        {
            var first = World.CreateVehicle(VehicleHash.Adder, Player.Position + new GTA.Math.Vector3(0, 5, 0));
            Player.SetIntoVehicle(first, VehicleSeat.Driver);
            game.Run("vehicle_invisible 1");
            game.Frames(0.1);
            var second = World.CreateVehicle(VehicleHash.Adder, Player.Position + new GTA.Math.Vector3(0, 5, 0));
            Player.SetIntoVehicle(second, VehicleSeat.Driver);
            // A car entered while the effect runs is made see-through too, at opacity 17, within a
            // second.
            game.Until(() => second.Opacity == 17, 1);
            game.Until(() => !game.IsActive("vehicle_invisible"), 3);
            // When the effect ends, both the first car and the car entered during it are back at
            // full opacity 255.
            Assert.Equal(255, first.Opacity);
            Assert.Equal(255, second.Opacity);
            Player.CurrentVehicle = null;
        }

        [Fact]
        public void Drugs_GivesTheWalkBackWhenItEnds()
        {
            game.Run("drugs 1");
            game.Until(() => !game.IsActive("drugs"), 3);
            // Only calls after the last SET_PED_MOVEMENT_CLIPSET count, so the reset must follow
            // the walk the effect set.
            var set = Function.Calls.FindLastIndex(c => c.hash == Hash.SET_PED_MOVEMENT_CLIPSET);
            Assert.Contains(Function.Calls.Skip(set), c => c.hash == Hash.RESET_PED_MOVEMENT_CLIPSET);
        }

        [Fact]
        public void PedsAttack_EveryRecruitTriesToTakeTheCarThePlayerGetsInto()
        {
            // Range(2, 3) yields 2, 3 and 4, so three peds stand 2, 3 and 4 m from the player
            // along x.
            var peds = Enumerable.Range(2, 3).Select(i => World.CreatePed(PedHash.ChiCold01GMM, Player.Position + new GTA.Math.Vector3(i, 0, 0))).ToList();
            game.Run("peds_attack 2");
            game.Frames(0.2);
            Player.SetIntoVehicle(World.CreateVehicle(VehicleHash.Adder, Player.Position), VehicleSeat.Driver);
            game.Frames(0.2);
            // Every one of the three peds must have an EnterVehicle task once the player gets into
            // the new car.
            Assert.All(peds, p => Assert.Contains(p.Task.Tasks, t => t.Name == "EnterVehicle"));
            Player.CurrentVehicle = null;
            // The peds are deleted so they do not remain in the shared world.
            peds.ForEach(p => p.Delete());
        }

        [Fact]
        public void SpawnedVehicles_KeepTwentyWithThePlayersOwn()
        {
            game.Run("give_vehicle");
            var first = World.GetAllVehicles().Last();
            Player.SetIntoVehicle(first, VehicleSeat.Driver);
            var spawned = new List<Vehicle> { first };
            // With the first, 22 vehicles are spawned; only 20 stay, so the two oldest ones the
            // player isn't driving, spawned[1] and spawned[2], are deleted.
            for (int i = 0; i < 21; i++)
            {
                game.Run("give_vehicle");
                spawned.Add(World.GetAllVehicles().Last());
            }
            // Twenty stay tracked, the one the player drives among them; the oldest others go.
            Assert.True(first.Exists());
            Assert.False(spawned[1].Exists() || spawned[2].Exists());
            Assert.Equal(20, spawned.Count(v => v.Exists()));
            Player.CurrentVehicle = null;
        }
    }
}
