// Stand-in for PEAK's items and inventories, not the game: three item slots, a backpack slot and a temporary slot
// per character, the item held in hand, items in the world (prefabs under Resources "0_Items/<name>", known to
// ItemDatabase by id), drops and pickups, and the inventory sync message as bytes. Changes print as [game] lines.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;
using Zorro.Core.Serizalization;

public sealed class ItemInstanceData { }

public class ItemSlot
{
    public byte itemSlotID;
    public Item prefab;
    public ItemInstanceData data;

    public ItemSlot(byte id) => itemSlotID = id;

    public bool IsEmpty() => prefab == null;

    public void SetItem(Item item, ItemInstanceData data)
    {
        prefab = item;
        this.data = item == null ? null : data ?? new ItemInstanceData();
    }

    public override string ToString() => prefab == null ? "-" : prefab.name;
}

public sealed class BackpackSlot : ItemSlot
{
    public enum BackpackType : byte { None, Backpack }

    public BackpackType backpackType;

    public BackpackSlot(byte id) : base(id) { }
}

public sealed class Item : MonoBehaviour
{
    public ushort itemID;
    public Rigidbody rig;
    internal bool held;

    private void Awake() => rig = GetComponent<Rigidbody>();

    private void Start()
    {
        if (!held) Debug.Log($"[game] {name} at {transform.position}");
    }

    /// <summary>The item goes into the first free slot of the character with that view (the temporary slot when full), for everyone.</summary>
    public void RequestPickup(PhotonView view) => GetComponent<PhotonView>().RPC(nameof(PickupRPC), RpcTarget.All, view.ViewID);

    [PunRPC]
    public void PickupRPC(int characterViewID)
    {
        var ch = PhotonView.Find(characterViewID).GetComponent<Character>();
        var slot = ch.player.itemSlots.FirstOrDefault(s => s.IsEmpty()) ?? ch.player.tempFullSlot;
        ItemDatabase.TryGetItem(itemID, out var prefab);
        slot.SetItem(prefab, null);
        ch.Print($"picked up {prefab.name} into slot {slot.itemSlotID}");
        Destroy(gameObject);
    }

    [PunRPC]
    public void SetKinematicRPC(bool kinematic, Vector3 position, Quaternion rotation)
    {
        rig.isKinematic = kinematic;
        transform.position = position;
        transform.rotation = rotation;
    }
}

public static class ItemDatabase
{
    private static readonly Dictionary<ushort, Item> items = new Dictionary<ushort, Item>();

    internal static void Add(Item prefab) => items[prefab.itemID] = prefab;

    public static bool TryGetItem(ushort itemID, out Item item) => items.TryGetValue(itemID, out item);
}

public sealed class CharacterItems : MonoBehaviour
{
    public Optionable<byte> currentSelectedSlot;
    public float throwChargeLevel;

    private Character Character => GetComponent<Character>();

    /// <summary>Holds the slot's item in hand (a copy of its prefab), or nothing.</summary>
    public void EquipSlot(Optionable<byte> slot)
    {
        var ch = Character;
        if (ch.data.currentItem != null) Destroy(ch.data.currentItem.gameObject);
        currentSelectedSlot = slot;
        var prefab = slot.IsSome ? ch.player.GetItemSlot(slot.Value).prefab : null;
        ch.data.currentItem = prefab == null ? null : Instantiate(prefab, ch.Head, Quaternion.identity);
        if (ch.data.currentItem != null) ch.data.currentItem.held = ch.data.currentItem.rig.isKinematic = true;
        ch.Print(prefab == null ? "holds nothing" : $"holds {prefab.name}");
    }

    [PunRPC]
    public void DropItemFromSlotRPC(byte slotID, Vector3 spawnPosition) => Drop(slotID, spawnPosition, Vector3.zero);

    [PunRPC]
    public void DropItemRpc(float throwCharge, byte slotID, Vector3 spawnPosition, Vector3 velocity, Quaternion rotation, ItemInstanceData data) =>
        Drop(slotID, spawnPosition, velocity);

    private void Drop(byte slotID, Vector3 position, Vector3 velocity)
    {
        var slot = Character.player.GetItemSlot(slotID);
        if (slot.IsEmpty()) return;
        Instantiate(slot.prefab, position, Quaternion.identity).rig.velocity = velocity;
        Character.Print($"dropped {slot.prefab.name} from slot {slotID}");
        slot.SetItem(null, null);
    }
}

/// <summary>A character's inventory (its slots), synced to the other players by SyncInventoryRPC.</summary>
public sealed class PlayerInventory : MonoBehaviourPun
{
    public ItemSlot[] itemSlots = { new ItemSlot(0), new ItemSlot(1), new ItemSlot(2) };
    public BackpackSlot backpackSlot = new BackpackSlot(3);
    public ItemSlot tempFullSlot = new ItemSlot(250);

    public ItemSlot GetItemSlot(byte slotID) => slotID < itemSlots.Length ? itemSlots[slotID] : slotID == backpackSlot.itemSlotID ? backpackSlot : tempFullSlot;

    [PunRPC]
    public void SyncInventoryRPC(byte[] data, bool forceSync)
    {
        var reader = new BinaryReader(new MemoryStream(data));
        foreach (var slot in itemSlots.Concat(new[] { backpackSlot, tempFullSlot }))
        {
            ItemDatabase.TryGetItem(reader.ReadUInt16(), out var item);
            slot.SetItem(item, slot.data);
        }
        backpackSlot.backpackType = (BackpackSlot.BackpackType)reader.ReadByte();
        GetComponent<Character>().Print($"inventory {string.Join(", ", itemSlots.Select(s => s.ToString()))}, backpack {backpackSlot}");
    }
}

namespace Zorro.Core.Serizalization
{
    public sealed class InventorySyncData
    {
        public struct SlotData
        {
            public ushort ItemID;
            public ItemInstanceData Data;

            public SlotData(ItemSlot slot)
            {
                ItemID = slot.IsEmpty() ? ushort.MaxValue : slot.prefab.itemID;
                Data = slot.data;
            }
        }

        public SlotData[] slots;
        public SlotData backpackSlot;
        public byte backpackType;
        public ItemInstanceData backpackInstanceData;
        public SlotData tempSlot;

        public InventorySyncData(ItemSlot[] itemSlots, BackpackSlot backpack, ItemSlot temp)
        {
            slots = itemSlots.Select(s => new SlotData(s)).ToArray();
            backpackSlot = new SlotData(backpack);
            backpackType = (byte)backpack.backpackType;
            backpackInstanceData = backpack.data;
            tempSlot = new SlotData(temp);
        }
    }

    /// <summary>Turns a message into the bytes sent over the network. A class here: net48 has no static interface members.</summary>
    public static class IBinarySerializable
    {
        public static byte[] ToManagedArray(InventorySyncData value)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var slot in value.slots.Concat(new[] { value.backpackSlot, value.tempSlot })) writer.Write(slot.ItemID);
            writer.Write(value.backpackType);
            return stream.ToArray();
        }
    }
}
