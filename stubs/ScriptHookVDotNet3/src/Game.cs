// Stands in for GTA V's .NET script hook (v3 API): the game's state (player, loading, cutscene,
// time scale, controls and keys) as plain data, and the Script base class the hook runs. A host
// (examples/ScriptHookHost) creates the scripts and calls RaiseTick/RaiseKeyDown/RaiseKeyUp/Abort
// where the real hook would raise the events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public static class Game
    {
        private static Player player;

        public static Player Player => player ?? (player = NewPlayer());

        private static Player NewPlayer()
        {
            var ped = new Ped(PedHash.Franklin, new Vector3(0f, 0f, World.GroundHeight));
            World.Entities.Add(ped);
            return new Player(ped);
        }

        public static bool IsLoading { get; set; }
        public static bool IsCutsceneActive { get; set; }
        public static float FPS { get; set; } = 60f;
        public static float TimeScale { get; set; } = 1f;
        /// <summary>Game time in ms; Script.Wait advances it.</summary>
        public static int GameTime { get; set; }
        public static Version FileVersion { get; } = new Version(1, 0, 0, 0);

        public static readonly HashSet<Control> PressedControls = new HashSet<Control>();
        public static readonly HashSet<Control> JustPressedControls = new HashSet<Control>();
        public static readonly HashSet<Control> DisabledControls = new HashSet<Control>();
        public static readonly Dictionary<Control, float> ControlValues = new Dictionary<Control, float>();
        public static readonly HashSet<Keys> PressedKeys = new HashSet<Keys>();

        public static bool IsControlPressed(Control control) => PressedControls.Contains(control);
        public static bool IsControlJustPressed(Control control) => JustPressedControls.Contains(control);
        public static bool IsControlEnabled(Control control) => !DisabledControls.Contains(control);
        public static void DisableControlThisFrame(Control control) { DisabledControls.Add(control); }
        public static void EnableControlThisFrame(Control control) { DisabledControls.Remove(control); }
        public static void SetControlValueNormalized(Control control, float value) { ControlValues[control] = value; }
        public static bool IsKeyPressed(Keys key) => PressedKeys.Contains(key);

        /// <summary>The game's name hash: Jenkins one-at-a-time over the lower-cased name.</summary>
        public static int GenerateHash(string input)
        {
            uint hash = 0;
            foreach (byte b in Encoding.UTF8.GetBytes((input ?? "").ToLowerInvariant()))
            {
                hash += b;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return unchecked((int)hash);
        }
    }

    public static class StringHash
    {
        public static uint AtStringHashUtf8(string input, uint initialHash = 0) => unchecked((uint)Game.GenerateHash(input) + initialHash);
    }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event EventHandler Aborted;

        /// <summary>The scripts folder the script was loaded from; the host sets it before the constructor runs.</summary>
        public string BaseDirectory { get; set; }

        /// <summary>Milliseconds between ticks.</summary>
        public int Interval { get; set; }

        public string GetRelativeFilePath(string filePath) => Path.Combine(BaseDirectory ?? "", filePath);

        /// <summary>The game goes on while a script waits: here that is its clock.</summary>
        public static void Wait(int ms) { Game.GameTime += System.Math.Max(ms, 0); }

        public static void Yield() { Wait(0); }

        public void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }

        public void RaiseKeyDown(Keys key)
        {
            Game.PressedKeys.Add(key);
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }

        public void RaiseKeyUp(Keys key)
        {
            Game.PressedKeys.Remove(key);
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }

        public void Abort() { Aborted?.Invoke(this, EventArgs.Empty); }
    }
}
