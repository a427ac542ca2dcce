// Stand-in for Super Battle Golf's player code (global namespace), not the game: a player is one object with
// its info, movement, inventory, spectator, audio and hittable parts, and a head bone. What the mod changes
// is printed as "[game] ..." lines.
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public enum Emote { None, Wave, Cheer }
public enum GolfCartExitType { WAS_BUSY_TOO_LONG }
public enum KnockoutState { None, Knockout }

public struct PlayerId
{
    public ulong Guid;
    public string PlayerName;
}

public struct GolfCartSeat
{
    public GolfCartInfo golfCart;
}

public class PlayerInfo : NetworkBehaviour
{
    private Vector3 headScale = Vector3.one;

    public PlayerId PlayerId { get; set; }
    public Transform HeadBone { get; set; }
    public GolfCartSeat ActiveGolfCartSeat { get; set; }
    public PlayerMovement Movement => GetComponent<PlayerMovement>();
    public PlayerInventory Inventory => GetComponent<PlayerInventory>();
    public PlayerSpectator AsSpectator => GetComponent<PlayerSpectator>();
    public Hittable AsHittable => GetComponent<Hittable>();
    public PlayerAudio PlayerAudio => GetComponent<PlayerAudio>();

    public void ExitGolfCart(GolfCartExitType exitType = GolfCartExitType.WAS_BUSY_TOO_LONG)
    {
        if (ActiveGolfCartSeat.golfCart == null) return;
        ActiveGolfCartSeat = default(GolfCartSeat);
        Debug.Log($"[game] {name} left the golf cart ({exitType})");
    }

    public void SetEmoteToPlay(Emote emote) => Debug.Log($"[game] {name} plays emote {emote}");

    public void LocalPlayerActivateElectromagnetShield(ItemUseId itemUseId) => Debug.Log($"[game] {name} electromagnet shield on, use {itemUseId.index}");

    private void LateUpdate()
    {
        if (HeadBone.localScale == headScale) return;
        headScale = HeadBone.localScale;
        Debug.Log($"[game] {name} head scale {headScale}");
    }
}

public class PlayerMovement : NetworkBehaviour
{
    private const float KnockoutDuration = 3f;
    private KnockoutState knockoutState;
    private double knockoutTimestamp;
    private float speedBoostEnd;

    public bool IsKnockedOutOrRecovering => knockoutState != KnockoutState.None;
    public Vector3 Position => transform.position;
    public Quaternion Rotation => transform.rotation;

    public void Teleport(Vector3 position, Quaternion rotation, bool resetVelocity)
    {
        transform.position = position;
        transform.rotation = rotation;
        if (resetVelocity) GetComponent<Rigidbody>().velocity = Vector3.zero;
        Debug.Log($"[game] {name} teleported to {position}");
    }

    private void SetKnockOutState(KnockoutState state)
    {
        knockoutState = state;
        if (state == KnockoutState.Knockout) knockoutTimestamp = Time.time;
        Debug.Log($"[game] {name} knockout state {state}");
    }

    private void AddSpeedBoost(float duration)
    {
        speedBoostEnd = Mathf.Max(speedBoostEnd, Time.time) + duration;
        Debug.Log($"[game] {name} speed boost for {duration} s");
    }

    private void Update()
    {
        if (knockoutState == KnockoutState.Knockout && Time.time - knockoutTimestamp > KnockoutDuration) SetKnockOutState(KnockoutState.None);
        if (speedBoostEnd > 0f && Time.time >= speedBoostEnd)
        {
            speedBoostEnd = 0f;
            Debug.Log($"[game] {name} speed boost ends");
        }
    }
}

public class PlayerInventory : NetworkBehaviour
{
    public readonly List<ItemType> slots = new List<ItemType> { ItemType.None, ItemType.None, ItemType.None };
    private readonly int[] uses = new int[3];
    private int selectedSlot;

    public bool IsItemSlotOccupied(int index) => slots[index] != ItemType.None;

    public bool ServerTryAddItem(ItemType item, int useCount)
    {
        int free = slots.IndexOf(ItemType.None);
        if (free < 0 || item == ItemType.None) return false;
        slots[free] = item;
        uses[free] = useCount;
        Debug.Log($"[game] {name} got {item} ({useCount} uses) in slot {free}");
        return true;
    }

    public void DropItem()
    {
        if (!IsItemSlotOccupied(selectedSlot)) return;
        Debug.Log($"[game] {name} dropped {slots[selectedSlot]}");
        RemoveItemAt(selectedSlot, false);
    }

    private void RemoveItemAt(int index, bool destroyed)
    {
        Debug.Log($"[game] {name} slot {index} emptied ({slots[index]})");
        slots[index] = ItemType.None;
        uses[index] = 0;
    }
}

public class PlayerSpectator : MonoBehaviour
{
    public bool IsSpectating { get; set; }
}

public class PlayerAudio : MonoBehaviour
{
    public void PlayLandminePlantForAllClients(bool local) => Debug.Log($"[game] {name} landmine plant sound");
}

public class Hittable : MonoBehaviour { }

public class Entity : MonoBehaviour
{
    public Rigidbody Rigidbody => GetComponent<Rigidbody>();
}

public class GolfCartInfo : NetworkBehaviour
{
    public Entity AsEntity => GetComponent<Entity>();
}
