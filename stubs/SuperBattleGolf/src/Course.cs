// Stand-in for Super Battle Golf's managers, settings, items and chat (global namespace), not the game:
// static state the course build fills; what the mod changes is printed as "[game] ..." lines. The chat
// goes over the Mirror stand-in: a message is a command to the server, which sends it to every client.
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public enum ItemType { None, ElectromagneticShield, Landmine, OrbitalLaser }
public enum LandmineArmType { StandardLandmineRearm }
public enum VfxType { LandmineRemoteExplodeRingWhite }

public struct ItemUseId
{
    public ulong playerGuid;
    public int index;
    public ItemType itemType;
    public bool countsAsUse;

    public ItemUseId(ulong playerGuid, int index, ItemType itemType, bool countsAsUse = true)
    {
        this.playerGuid = playerGuid;
        this.index = index;
        this.itemType = itemType;
        this.countsAsUse = countsAsUse;
    }
}

public class ItemData
{
    public int MaxUses { get; set; }
}

public class ItemCollection
{
    public readonly Dictionary<ItemType, ItemData> items = new Dictionary<ItemType, ItemData>();

    public bool TryGetItemData(ItemType itemType, out ItemData itemData) => items.TryGetValue(itemType, out itemData);
}

public class ItemSettings
{
    private float springBoots = 20f;

    public float SpringBootsJumpUpwardsSpeed
    {
        get { return springBoots; }
        private set { springBoots = value; Debug.Log($"[game] spring boots jump speed {value}"); }
    }
}

public class PlayerMovementSettings
{
    private float jump = 8f;

    public float JumpUpwardsSpeed
    {
        get { return jump; }
        private set { jump = value; Debug.Log($"[game] jump speed {value}"); }
    }
}

public class LayerSettings
{
    public const int TerrainLayer = 6, GroundableLayer = 7;
    public int PlayerLayer => 8;
    public int GolfCartLayer => 9;
    public int GolfCartPassengersLayer => 10;
    public int TerrainMask => 1 << TerrainLayer;
    public int PlayerGroundableMask => 1 << GroundableLayer | 1 << GolfCartLayer;
}

public static class GameManager
{
    public static PlayerInfo LocalPlayerInfo { get; set; }
    public static PlayerId LocalPlayerId => LocalPlayerInfo.PlayerId;
    public static List<PlayerInfo> RemotePlayers { get; } = new List<PlayerInfo>();
    public static ItemCollection AllItems { get; } = new ItemCollection();
    public static ItemSettings ItemSettings { get; } = new ItemSettings();
    public static PlayerMovementSettings PlayerMovementSettings { get; } = new PlayerMovementSettings();
    public static LayerSettings LayerSettings { get; } = new LayerSettings();
}

public static class CourseManager
{
    public static void ServerSpawnLandmine(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, LandmineArmType armType, ItemUseId itemUseId, PlayerInventory owner)
    {
        var mine = new GameObject("Landmine");
        mine.transform.position = position;
        mine.transform.rotation = rotation;
        Debug.Log($"[game] landmine ({armType}) at {position} by {owner.name}, use {itemUseId.index}");
    }
}

public static class OrbitalLaserManager
{
    public static void ServerActivateLaser(Hittable target, Vector3 position, PlayerInventory owner, ItemUseId itemUseId) =>
        Debug.Log($"[game] orbital laser at {position} by {owner.name}" + (target == null ? "" : $" aimed at {target.name}"));
}

public static class VfxManager
{
    public static void ServerPlayPooledVfxForAllClients(VfxType type, Vector3 position, Quaternion rotation, Vector3 scale, uint parentNetId, bool followParent, float delay, PlayerInfo except) =>
        Debug.Log($"[game] vfx {type} at {position} for all clients");

    public static void ClientPlayPooledVfxForAllClients(VfxType type, Vector3 position, Quaternion rotation, Vector3 scale, uint parentNetId, bool followParent, float delay) =>
        Debug.Log($"[game] vfx {type} at {position} asked of the server");
}

public static class LocalizationManager
{
    public static string CurrentLanguage { get; set; } = "en";
    public static event Action LanguageChanged;
}

public class DeviceSettings
{
    private readonly string device;
    private bool x, y;
    private float sens = 1f;

    public DeviceSettings(string device)
    {
        this.device = device;
    }

    public bool invertX { get { return x; } set { x = value; Debug.Log($"[game] {device} invert x {value}"); } }
    public bool invertY { get { return y; } set { y = value; Debug.Log($"[game] {device} invert y {value}"); } }
    public float sensitivity { get { return sens; } set { sens = value; Debug.Log($"[game] {device} sensitivity {value}"); } }
}

public class ControlsSettings
{
    public DeviceSettings Mouse { get; } = new DeviceSettings("mouse");
    public DeviceSettings Controller { get; } = new DeviceSettings("controller");
}

public class GameSettings
{
    public static GameSettings All { get; } = new GameSettings();
    public ControlsSettings Controls { get; } = new ControlsSettings();
}

/// <summary>An input action map: its actions work while it is enabled.</summary>
public class ActionMap
{
    private readonly string map;
    private bool enabled = true;

    public ActionMap(string map)
    {
        this.map = map;
    }

    public InputAction Move { get; set; }

    public void Enable() => Set(true);
    public void Disable() => Set(false);

    private void Set(bool value)
    {
        if (enabled == value) return;
        enabled = value;
        Debug.Log($"[game] {map} input {(value ? "enabled" : "disabled")}");
    }
}

public class GameControls
{
    public ActionMap Camera { get; } = new ActionMap("camera");
    public ActionMap Gameplay { get; } = new ActionMap("gameplay")
    {
        Move = new InputAction("Move",
            new InputBinding { name = "WASD", path = "2DVector" }, new InputBinding { name = "up", path = "<Keyboard>/w" },
            new InputBinding { name = "down", path = "<Keyboard>/s" }, new InputBinding { name = "left", path = "<Keyboard>/a" },
            new InputBinding { name = "right", path = "<Keyboard>/d" }, new InputBinding { name = "Arrows", path = "2DVector" },
            new InputBinding { name = "up", path = "<Keyboard>/upArrow" }, new InputBinding { name = "down", path = "<Keyboard>/downArrow" },
            new InputBinding { name = "left", path = "<Keyboard>/leftArrow" }, new InputBinding { name = "right", path = "<Keyboard>/rightArrow" })
    };
}

public static class InputManager
{
    public static GameControls Controls { get; } = new GameControls();
}

public static class PlayerInput
{
    public static GameControls Controls => InputManager.Controls;
}

/// <summary>The course chat: a message goes to the server, which sends it with its sender to every client.</summary>
public class TextChatManager : NetworkBehaviour
{
    private static TextChatManager instance;

    private void Awake() => instance = this;

    public static void SendChatMessage(string message) => instance.SendCommandInternal(nameof(UserCode_CmdSendChatMessage__String__PlayerInfo), message, GameManager.LocalPlayerInfo);

    private void UserCode_CmdSendChatMessage__String__PlayerInfo(string message, PlayerInfo sender) =>
        SendRPCInternal(nameof(UserCode_RpcMessage__String__PlayerInfo), message, sender);

    private void UserCode_RpcMessage__String__PlayerInfo(string message, PlayerInfo sender) => Debug.Log($"[game] chat {sender?.name}: {message}");
}
