// Stand-in for the game's session objects, not the game: the game object, weather, terrain, messages,
// the console and the enemy huds, as the mods call them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Valheim.StandIn;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static bool isModded;

    private void Awake() => instance = this;

    /// <summary>The game session ends (the world is left).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy() => World.Log("Game: session ended");
}

public class EnvSetup
{
    public string m_name;
}

/// <summary>The weather: m_debugEnv, when set, forces one of m_environments.</summary>
public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public string m_debugEnv = "";
    public List<EnvSetup> m_environments = new List<EnvSetup>();
    private string current;

    private void Awake() => instance = this;

    private void Update()
    {
        var env = m_environments.Find(e => e.m_name == m_debugEnv)?.m_name ?? m_environments[0].m_name;
        if (env == current) return;
        current = env;
        World.Log($"EnvMan: environment {env}");
    }
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { None, Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean }
}

/// <summary>The terrain: flat ground above the water level.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    internal float groundHeight = 32f;

    private void Awake() => instance = this;

    public float GetSolidHeight(Vector3 p) => groundHeight;
}

/// <summary>Messages on screen; MessageAll shows one to every player of the session.</summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
        ZRoutedRpc.instance.Register<ZPackage>("ShowMessage", (sender, package) => ShowMessage((MessageType)package.ReadInt(), package.ReadString()));
    }

    public void MessageAll(MessageType type, string text)
    {
        var package = new ZPackage();
        package.Write((int)type);
        package.Write(text);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ShowMessage", package);
    }

    public void ShowMessage(MessageType type, string text) => World.Log($"MessageHud {type}: {text}");
}

public class GuiInputField : MonoBehaviour
{
    public string text { get; set; } = "";
}

/// <summary>The game console: runs the line in its input field when the player submits it.
/// "devcommands" turns the cheats on and off; the game's other commands are only recorded.</summary>
public class Console : MonoBehaviour
{
    public static Console instance;
    public GuiInputField m_input;
    private bool cheats;

    private void Awake()
    {
        instance = this;
        m_input = gameObject.AddComponent<GuiInputField>();
    }

    public bool IsCheatsEnabled() => cheats;

    private void InputText()
    {
        var line = m_input.text.Trim();
        if (line == "devcommands") cheats = !cheats;
        World.Log($"Console: {line}" + (line == "devcommands" ? $" (cheats {(cheats ? "on" : "off")})" : ""));
    }
}

/// <summary>A name plate over each creature.</summary>
public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public Text m_name;
    }

    public static EnemyHud instance;
    private readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private void Awake() => instance = this;

    private void Update()
    {
        foreach (var c in Character.GetAllCharacters())
            if (!c.IsPlayer()) ShowHud(c, false);
        foreach (var c in new List<Character>(m_huds.Keys))
            if (c == null) m_huds.Remove(c);
    }

    private void ShowHud(Character c, bool isMount)
    {
        if (m_huds.ContainsKey(c)) return;
        var plate = new GameObject("hud").AddComponent<Text>();
        plate.transform.SetParent(transform);
        plate.text = c.m_name;
        m_huds[c] = new HudData { m_character = c, m_name = plate };
    }
}
