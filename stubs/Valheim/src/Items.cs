// Stand-in for the game's items, not the game: item drops with their data, inventories and the object
// database of item prefabs and status effects, as the mods call them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valheim.StandIn;

public class Attack
{
    public GameObject m_attackProjectile;
}

/// <summary>An item lying in the world; each copy gets its own item data when it wakes.</summary>
public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType { None, Material, OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft, Bow, Ammo, Torch, Tool, Chest }

        /// <summary>What all items of one kind share.</summary>
        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public string m_ammoType = "";
            public int m_maxStackSize = 1;
            public float m_maxDurability = 100f;
            public float m_armor;
            public HitData.DamageTypes m_damages;
            public Attack m_attack = new Attack();
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_worldLevel;
        public string m_crafterName = "";
        public long m_crafterID;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        /// <summary>
        /// Quality is ignored here, so every item of a kind has the same maximum, unlike the game,
        /// where durability grows with quality.
        /// </summary>
        public float GetMaxDurability() => m_shared.m_maxDurability;
        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);
        /// <summary>
        /// Both arguments are ignored here, and every item of a kind deals its shared damage,
        /// unlike the game, where damage grows with quality.
        /// </summary>
        public HitData.DamageTypes GetDamage(int quality, float worldLevel) => m_shared.m_damages;

        public bool IsWeapon() =>
            m_shared.m_itemType == ItemType.OneHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeapon ||
            m_shared.m_itemType == ItemType.TwoHandedWeaponLeft || m_shared.m_itemType == ItemType.Bow || m_shared.m_itemType == ItemType.Torch;

        internal ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        m_itemData = m_itemData.Clone();
        m_itemData.m_dropPrefab = ObjectDB.instance?.GetItemPrefab(ZNetScene.GetPrefabName(gameObject));
    }

    private void Start() =>
        World.Log($"{name} x{m_itemData.m_stack} at {transform.position}, quality {m_itemData.m_quality}, crafter \"{m_itemData.m_crafterName}\"");
}

/// <summary>A character's items, in stacks up to each kind's size, in a fixed number of slots.</summary>
public class Inventory
{
    private const int slots = 32;
    private readonly Humanoid owner;
    private readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();

    internal Inventory(Humanoid owner)
    {
        this.owner = owner;
    }

    private string Owner => owner is Player player ? player.GetPlayerName() : owner.name;

    public List<ItemDrop.ItemData> GetAllItems() => items;

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        var data = prefab.GetComponent<ItemDrop>().m_itemData;
        int max = data.m_shared.m_maxStackSize;
        int room = (slots - items.Count) * max + items.Where(i => i.m_shared == data.m_shared).Sum(i => max - i.m_stack);
        return room >= (stack > 0 ? stack : data.m_stack);
    }

    public bool AddItem(GameObject prefab, int amount) => CanAddItem(prefab, amount) && Add(prefab, amount, 1, "") != null;

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool silent = false)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(name);
        return prefab != null && CanAddItem(prefab, stack) ? Add(prefab, stack, quality, crafterName) : null;
    }

    private ItemDrop.ItemData Add(GameObject prefab, int amount, int quality, string crafterName)
    {
        var data = prefab.GetComponent<ItemDrop>().m_itemData;
        ItemDrop.ItemData last = null;
        for (int left = amount; left > 0;)
        {
            last = items.Find(i => i.m_shared == data.m_shared && i.m_quality == quality && i.m_stack < data.m_shared.m_maxStackSize);
            if (last == null)
            {
                items.Add(last = data.Clone());
                last.m_stack = 0;
                last.m_quality = quality;
                last.m_crafterName = crafterName;
                last.m_dropPrefab = prefab;
            }
            int put = Mathf.Min(left, data.m_shared.m_maxStackSize - last.m_stack);
            last.m_stack += put;
            left -= put;
        }
        World.Log($"{Owner} inventory: +{amount} {prefab.name}");
        return last;
    }

    internal bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!items.Contains(item) || amount > item.m_stack) return false;
        item.m_stack -= amount;
        if (item.m_stack == 0) items.Remove(item);
        World.Log($"{Owner} inventory: -{amount} {item.m_dropPrefab?.name}");
        return true;
    }
}

/// <summary>The item prefabs and status effects of the game.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffectEntry> m_StatusEffects = new List<StatusEffectEntry>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
    public StatusEffectEntry GetStatusEffect(int nameHash) => m_StatusEffects.Find(s => s.name.GetStableHashCode() == nameHash);
}
