// Stand-in for The Forest's game-wide parts, not the game: the session settings, preferences, cheats, the
// debug console (records its lines; "godmode on|off" switches god mode), the chat, input state and sound
// (nothing is played: a sound prints as a [game] line, as everything the game does here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TheForest.Utils.Settings
{
    /// <summary>The session this process plays: FOREST_ROLE=client or server (a dedicated server) in the shared
    /// folder FOREST_SESSION; neither, a single player game.</summary>
    public static class GameSetup
    {
        private static string Role => Environment.GetEnvironmentVariable("FOREST_ROLE") ?? "";
        public static string Session => Environment.GetEnvironmentVariable("FOREST_SESSION");
        public static bool IsMultiplayer => Role != "";
        public static bool IsMpClient => Role == "client";
        public static bool IsDedicatedServer => Role == "server";
    }
}

namespace TheForest.UI
{
    public static class ChatBox
    {
        public static readonly List<string> Lines = new List<string>();

        public static void AddLine(string line)
        {
            Lines.Add(line);
            Debug.Log("[game] chat: " + line);
        }
    }
}

namespace TheForest
{
    public class DebugConsole
    {
        private static DebugConsole instance;
        public readonly List<string> Lines = new List<string>();

        public static DebugConsole GetInstance() => instance ?? (instance = new DebugConsole());

        public void HandleConsoleInput(string line)
        {
            Lines.Add(line);
            Debug.Log("[game] console: " + line);
            var words = line.Trim().ToLowerInvariant().Split(' ');
            if (words[0] == "godmode" && words.Length == 2) Cheats.GodMode = words[1] == "on";
        }
    }
}

namespace TheForest.Utils
{
    public enum InputState { Menu }

    public static class Input
    {
        /// <summary>No menu is ever open here: the stand-in shows none.</summary>
        public static bool GetState(InputState state) => false;
    }
}

public static class Cheats
{
    public static bool DebugConsole;
    public static bool InfiniteEnergy;
    public static bool GodMode;
}

public static class SteamDSConfig
{
    public static bool AllowCheats;
}

/// <summary>The player's options as the game uses them (saved ones are in PlayerPrefs).</summary>
public static class PlayerPreferences
{
    public static float Fov = 75f;
    public static bool MouseInvert;
    public static float MouseSensitivityX = 0.5f;
    public static float MouseSensitivityY = 0.5f;
    public static bool AllowCheatsMode;

    public static void SetAllowCheatsMode(bool allow) => AllowCheatsMode = allow;
}

public static class FMODCommon
{
    public static void PlayOneshot(string path, Transform where) => Debug.Log($"[game] sound {path} at {where?.position}");
}
