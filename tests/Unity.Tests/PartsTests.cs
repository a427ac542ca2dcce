using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using assets_loader_plugin;
using ModHelperTextGUI;
using ModHelperUnity;
using ModHelperUnity.Data;
using ModHelperUnity.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using utility_plugin;
using Xunit;

namespace Unity.Tests
{
    /// <summary>The Unity-side libraries as the mods and the alerts window call them, on the engine stand-in.</summary>
    public class PartsTests
    {
        /// <summary>
        /// The single "default" type fades in for 0.1 s, holds for 0.3 s and fades out for 0.1 s,
        /// so 0.1 + 0.3 + 0.1 = 0.5 s on screen, followed by 0.2 s before the next notice. Its
        /// image is bg.png.
        /// </summary>
        private const string NotifySettings = "{\"notifyParameters\": [{\"type\": \"default\", \"imageFileName\": \"bg.png\", " +
            "\"showFadeAnimationDuration\": 0.1, \"showMessageDuration\": 0.3, \"hideFadeAnimationDuration\": 0.1, \"delayAfterNotify\": 0.2}]}";

        /// <summary>
        /// An empty component that only serves as the MonoBehaviour the coroutine helpers run on.
        /// </summary>
        public class Script : MonoBehaviour { }

        /// <summary>A blank PNG placeholder: the header with its size.</summary>
        private static byte[] Png(int width, int height)
        {
            // 33 bytes. Only the fixed 16 leading bytes and the two sizes are set; every other
            // byte stays zero.
            var png = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
            // BitConverter writes the low byte first on a little-endian machine, and Reverse puts
            // the high byte first. For example, 400 = 0x190 becomes 00 00 01 90 at offsets 16 to
            // 19.
            BitConverter.GetBytes(width).Reverse().ToArray().CopyTo(png, 16);
            BitConverter.GetBytes(height).Reverse().ToArray().CopyTo(png, 20);
            return png;
        }

        private static string NotifyFolder()
        {
            var dir = LoaderTests.Scratch("notify");
            // A 400 by 100 image. At the 1920 screen it is drawn 400 × 1920 / 2560 = 300 wide,
            // which the first notify test asserts.
            File.WriteAllBytes(Path.Combine(dir, "bg.png"), Png(400, 100));
            File.WriteAllText(Path.Combine(dir, "notify_settings.data"), NotifySettings);
            return dir;
        }

        /// <summary>Each generation of TypedNotifyOnGUI, set up from the folder as the mods do; gives its AddNotifyToQueue.</summary>
        private static Action<string, string> Notify(string generation, string dir)
        {
            var go = new GameObject("notify");
            // "TypedNotify" selects the TypedNotify generation, which is given a JSON reader, the
            // settings file name and the folder. Any other value selects the UtilityGUI
            // generation, which gets only the folder. Both are wrapped as the same delegate, so a
            // theory runs unchanged on each.
            if (generation == "TypedNotify")
            {
                var notify = go.AddComponent<ModHelperUnity.TypedNotify.TypedNotifyOnGUI>();
                notify.PostInit(new ModHelper.JsonReader(), "notify_settings.data", dir);
                return (text, type) => notify.AddNotifyToQueue(text, type);
            }
            var typed = go.AddComponent<ModHelperUnity.UtilityGUI.TypedNotifyOnGUI>();
            typed.PostInit(dir);
            return (text, type) => typed.AddNotifyToQueue(text, type);
        }

        /// <summary>Runs the frames; gives, for each run of frames showing the same label, its text and its game-time span.</summary>
        private static List<(string text, float from, float to)> Shown(int frames, out float maxDelta, out float width)
        {
            // Each entry is one run of consecutive frames whose first text label was the same.
            // null counts as a text, so gaps with no label appear as entries too.
            var shown = new List<(string text, float from, float to)>();
            maxDelta = 0f;
            width = 0f;
            for (int i = 0; i < frames; i++)
            {
                Player.RunFrames(1);
                // The largest frame step serves the callers as the tolerance for the measured
                // spans.
                maxDelta = Math.Max(maxDelta, Time.deltaTime);
                var label = Player.GuiDrawn.FirstOrDefault(d => d.text != null);
                // The width of the first drawn texture is kept from the last frame that drew one,
                // so frames with no image leave it unchanged.
                width = Player.GuiDrawn.FirstOrDefault(d => d.texture != null)?.rect.width ?? width;
                var text = label?.text;
                // The same text as the previous frame moves the run's end to this frame's time; a
                // new text starts a run. For example, frames drawing "first", "first", nothing
                // give ("first", t1, t2) then (null, t3, t3).
                if (shown.Count > 0 && shown[shown.Count - 1].text == text)
                    shown[shown.Count - 1] = (text, shown[shown.Count - 1].from, Time.time);
                else
                    shown.Add((text, Time.time, Time.time));
            }
            return shown;
        }

        [Theory]
        [InlineData("TypedNotify")]
        [InlineData("UtilityGUI")]
        public void QueuedNotificationsShowInTurnOnGuiFramesForTheirSettingsTimings(string generation)
        {
            Player.LoadScene("Notify");
            var add = Notify(generation, NotifyFolder());
            add("first", "default");
            add("second", "default");

            var shown = Shown(100, out float dt, out float width);

            // The two notices appear in turn with a gap between them, and the last entry stays
            // null to the end of the 100 frames.
            Assert.Equal(new[] { "first", null, "second", null }, shown.Select(s => s.text));
            // Fade in, hold and fade out: 0.5 s, shown on a few frames more while the queue
            // moves on; 0.2 s between the two; then the queue is empty.
            Assert.InRange(shown[0].to - shown[0].from, 0.5f - 2 * dt, 0.5f + 4 * dt);
            // The gap matches delayAfterNotify in the settings.
            Assert.InRange(shown[1].to - shown[1].from, 0.2f - 2 * dt, 0.2f + 2 * dt);
            Assert.InRange(shown[2].to - shown[2].from, 0.5f - 2 * dt, 0.5f + 4 * dt);
            // The image is scaled from the 2560-wide reference to the 1920-wide screen.
            Assert.Equal(300f, width);
        }

        [Theory]
        [InlineData("TypedNotify")]
        [InlineData("UtilityGUI")]
        public void AClearedNotifyQueueStillShowsTheNoticeQueuedAfterIt(string generation)
        {
            Player.LoadScene("Notify");
            var add = Notify(generation, NotifyFolder());
            var go = GameObject.Find("notify");
            // Each generation defines ClearNotifyQueue on its own base class. GetComponent by that
            // base type finds the OnGUI component that Notify added, and the cast lets both
            // branches form one Action.
            Action clear = generation == "TypedNotify"
                ? (Action)go.GetComponent<ModHelperUnity.TypedNotify.TypedNotifyBase>().ClearNotifyQueue
                : go.GetComponent<ModHelperUnity.TypedNotifyBase>().ClearNotifyQueue;
            add("first", "default");
            // After 10 frames "first" is already on screen when the queue is cleared. The expected
            // sequence shows it still finishes, and "second", queued after the clear, follows it.
            Player.RunFrames(10);
            clear();
            add("second", "default");

            Assert.Equal(new[] { "first", null, "second", null }, Shown(100, out _, out _).Select(s => s.text));
        }

        [Fact]
        public void NotificationQueuedBeforeInitIsDroppedAndAnUnknownTypeTakesTheFirstSettings()
        {
            Player.LoadScene("Notify");
            var notify = new GameObject("notify").AddComponent<ModHelperUnity.TypedNotify.TypedNotifyOnGUI>();
            // Queued before PostInit, so this message does not appear in the asserted output.
            notify.AddNotifyToQueue(new TypedNotifyMessage("early", "default", 0.3f, 0.1f, 0.1f));
            notify.PostInit(new ModHelper.JsonReader(), "notify_settings.data", NotifyFolder());
            // An unknown type is shown with the first entry of the settings, so it is on screen
            // for that entry's 0.1 + 0.3 + 0.1 = 0.5 s.
            notify.AddNotifyToQueue("late", "no_such_type");

            var shown = Shown(60, out float dt, out _);

            Assert.Equal(new[] { "late", null }, shown.Select(s => s.text));
            // The upper tolerance is 2 frames here, not 4, because nothing is queued after "late".
            Assert.InRange(shown[0].to - shown[0].from, 0.5f - 2 * dt, 0.5f + 2 * dt);
        }

        [Fact]
        public void HelpersRunLaterOnFramesScaleToTheScreenAndPlacePoints()
        {
            Player.LoadScene("Helpers");
            var script = new GameObject("script").AddComponent<Script>();
            float startedAt = Time.time;
            var ranAt = new List<float>();
            var framesRan = new List<int>();
            int startFrame = Time.frameCount;
            // One callback waits 0.2 s of game time and the other waits 3 frames. Neither may run
            // during the call that starts it, which the next assertion checks.
            CoroutineUtils.StartCoroutine(script, 0.2f, () => ranAt.Add(Time.time));
            CoroutineUtils.StartCoroutineInFrames(script, 3, () => framesRan.Add(Time.frameCount - startFrame));
            Assert.Empty(ranAt);
            Player.RunFrames(30);
            Assert.Single(ranAt);
            Assert.True(ranAt[0] - startedAt >= 0.2f);
            // The frame callback ran once, exactly 3 frames after the recorded start frame.
            Assert.Equal(new[] { 3 }, framesRan);

            // With the 2560 reference width and the 1920 screen, 1920 / 2560 = 0.75.
            Assert.Equal(0.75f, HelperUI.CalcScreenFactor(HelperUI.StandardScreenWidth, Screen.width));
            // Each channel becomes two upper-case hex digits in RGBA order: 65 = 41, 160 = A0, 94
            // = 5E, 255 = FF.
            Assert.Equal("<color=#41A05EFF>x</color>", UtilityUI.GetColoredText("x", new Color32(65, 160, 94, 255)));

            // A point beside the player is put on the ground up to 10 m above it.
            var ground = new GameObject("ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(100f, 1f, 100f);
            ground.transform.position = new Vector3(0f, 3.5f, 0f);
            // ~0 sets every bit of the layer mask, so the box is hit whatever its layer.
            var spawn = UnityMathUtils.FindRandomSpawnPointNearPositionFixY(new Vector3(0f, 0f, 0f), 2f, 4f, 0.5f, ~0);
            // The box top is 3.5 + 1 / 2 = 4.0, and the 0.5 passed in lifts the point to 4.5.
            Assert.Equal(4.5f, spawn.y, 3);
            Assert.InRange(new Vector2(spawn.x, spawn.z).magnitude, 1f, 5.5f);
            var ahead = UnityMathUtils.GetRandomPointOnCircleInForward(Vector3.forward, 2f, 3f);
            // The point's distance lies between the two radii, 2 and 3, within float rounding.
            Assert.InRange(ahead.magnitude, 2f - 1e-4f, 3f + 1e-4f);
            // The point lies in the forward half (z ≥ 0) and stays flat (y = 0).
            Assert.True(ahead.z >= 0f && ahead.y == 0f);
        }

        [Fact]
        public void NameLabelsFollowTheirTargetAndFaceTheCameraWay()
        {
            Player.LoadScene("Labels");
            var cam = new GameObject("camera").AddComponent<Camera>();
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            // A 10° turn about the vertical axis, so "facing the camera way" differs from simply
            // facing +z.
            cam.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
            var target = new GameObject("target");
            target.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            var label = target.AddComponent<NameComponent>();
            label.displayedText = "viewer";
            label.Init();
            target.AddComponent<NameComponentTMP>().Init();
            target.AddComponent<NameComponentTextMesh>().Init();

            target.transform.position = new Vector3(3f, 1f, 0f);
            // Two frames let the labels catch up with the target's new position before they are
            // measured.
            Player.RunFrames(2);

            var screen = cam.WorldToScreenPoint(target.transform.position);
            var text = label.TextUI.transform.position;
            Assert.Equal("viewer", label.TextUI.text);
            // The screen-space label sits within half a pixel horizontally of the target's screen
            // point, and above it.
            Assert.InRange(text.x - screen.x, -0.5f, 0.5f);
            Assert.True(text.y > screen.y);
            var tmp = target.GetComponentInChildren<TextMeshPro>().transform;
            Assert.True(target.transform.position + new Vector3(0f, 2.2f, 0f) == tmp.position, tmp.position.ToString());
            // The world-space labels match the camera's forward direction rather than pointing at
            // the camera's position. The vector printed serves as the failure message.
            Assert.True(cam.transform.forward == tmp.forward, tmp.forward.ToString());
            Assert.True(cam.transform.forward == target.GetComponentInChildren<TextMesh>().transform.forward);
        }

        [Fact]
        public void NameLabelHidesBehindTheCameraAndBeyondItsRange()
        {
            Player.LoadScene("Labels");
            var cam = new GameObject("camera").AddComponent<Camera>();
            cam.tag = "MainCamera";
            var target = new GameObject("target");
            var label = target.AddComponent<NameComponent>();
            label.Init();

            // The camera stays at the origin facing +z, so z = −5 is behind it and the label is
            // switched off; z = 5 brings it back.
            target.transform.position = new Vector3(0f, 0f, -5f);
            Player.RunFrames(1);
            Assert.False(label.TextUI.gameObject.activeSelf);
            target.transform.position = new Vector3(0f, 0f, 5f);
            Player.RunFrames(1);
            Assert.True(label.TextUI.gameObject.activeInHierarchy);

            // Replacing the delegate moves the point the range is measured from 500 m away, which
            // hides the label even though the target has not moved.
            label.getBasePointForDisableRange = () => new Vector3(0f, 0f, 500f);
            Player.RunFrames(1);
            Assert.False(label.TextUI.gameObject.activeInHierarchy);
        }

        [Fact]
        public void DebugFileInThePluginFolderTurnsDebugOnAndTheLoggerWritesTimedLines()
        {
            var dir = LoaderTests.Scratch("utility_plugin");
            var settings = new PluginSettingsManager();
            settings.SetPluginBaseDirectory(dir);
            // Before the .debug file exists, the settings report debug off.
            Assert.False(PluginSettingsManager.instance.isDebug);
            File.WriteAllText(Path.Combine(dir, ".debug"), "");
            // Calling again after creating the empty .debug file turns debug on; only the file's
            // presence is involved, since it has no content. The static instance is the same
            // object that was created here.
            settings.SetPluginBaseDirectory(dir);
            Assert.Same(settings, PluginSettingsManager.instance);
            Assert.True(PluginSettingsManager.instance.isDebug);

            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is process-wide, so it is swapped only for the logger calls and restored
            // in finally.
            Console.SetOut(output);
            try
            {
                var logger = new PluginLogger("utility") { isDebug = PluginSettingsManager.instance.isDebug };
                // Of the four calls, only "timed" (interval 0, after a 10 ms sleep) and the debug
                // line print. The two calls with interval 5 print nothing, which gives the 2 lines
                // asserted.
                logger.TimedLog("too early", 5);
                Thread.Sleep(10);
                logger.TimedLog("timed", 0);
                logger.TimedLog("again too early", 5);
                logger.LogDebug("details");
            }
            finally
            {
                Console.SetOut(console);
            }
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            // Each line is a time with six fractional digits, the level in brackets, the logger
            // name, a colon and the text.
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{6} \[INFO\] utility: timed$", lines[0]);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{6} \[DEBUG\] utility: details$", lines[1]);
        }

        private static void Bundle(string path, string entry, byte[] data)
        {
            // One zip archive holding a single entry. The entry stream is disposed before the
            // archive, which writes the archive's directory when it closes.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            using (var stream = zip.CreateEntry(entry).Open())
                stream.Write(data, 0, data.Length);
        }

        [Fact]
        public void AssetsLoaderAnswersForTheBundlesInItsAssetsFolder()
        {
            var dir = LoaderTests.Scratch("assets_loader");
            Directory.CreateDirectory(Path.Combine(dir, "assets"));
            // The bundle file has no extension. Its entry path uses "image" in lower case, while
            // the lookups below use "Image", so the match ignores case.
            Bundle(Path.Combine(dir, "assets", "images"), "assets/resources/image/pic.png", Png(64, 32));
            // A file in the assets folder that is not a zip; the loader still answers for the real
            // bundle beside it.
            File.WriteAllText(Path.Combine(dir, "assets", "readme.txt"), "not a bundle");
            var plugin = new AssetsLoaderPlugin();
            plugin.SetPluginBaseDirectory(dir);

            Assert.True(plugin.ContainsAsset("assets/resources/Image/pic.png"));
            Assert.Equal(64, plugin.LoadAsset<Sprite>("assets/resources/Image/pic.png").texture.width);
            // The right path asked for as the wrong asset type gives null.
            Assert.Null(plugin.LoadAsset<AudioClip>("assets/resources/Image/pic.png"));
            Assert.False(plugin.ContainsAsset("assets/resources/Image/other.png"));
            Assert.Null(plugin.LoadAsset<Sprite>("assets/resources/Image/other.png"));
        }

        [Fact]
        public void AssetsLoaderWithoutAnAssetsFolderAnswersNothingAndDoesNotLookAgain()
        {
            var dir = LoaderTests.Scratch("assets_loader");
            var plugin = new AssetsLoaderPlugin();
            // Set up with no assets folder present.
            plugin.SetPluginBaseDirectory(dir);
            Assert.False(plugin.ContainsAsset("assets/resources/Image/pic.png"));

            Directory.CreateDirectory(Path.Combine(dir, "assets"));
            Bundle(Path.Combine(dir, "assets", "images"), "assets/resources/image/pic.png", Png(64, 32));
            // The folder and bundle created after setup stay unseen, so the plugin does not look
            // at the folder again.
            Assert.False(plugin.ContainsAsset("assets/resources/Image/pic.png"));
            Assert.Null(plugin.LoadAsset<Sprite>("assets/resources/Image/pic.png"));
        }
    }
}
