// Stand-in for The Forest's items, not the game: the item database, the player's inventory (amounts held, one
// view of each item with its prefabs, logs) and the effects an item has on the player's stats.
using System.Collections.Generic;
using System.Linq;
using TheForest.Items.Special;
using TheForest.StandIn;
using TheForest.Utils;
using UnityEngine;

namespace TheForest.Items
{
    public enum Stat { Health, Energy }

    public class StatEffect
    {
        public Stat _type;
        public float _amount;
    }

    public class Item
    {
        public enum SFXCommands { none, PlayHeal }

        public int _id;
        public string _name;
        public SFXCommands _usedSFX;
        public StatEffect[] _usedStatEffect = new StatEffect[0];
        public Transform _pickupPrefab;
        public Transform _pickupPrefabMP;
    }

    public static class ItemDatabase
    {
        public static readonly List<Item> Items = new List<Item>();

        public static Item ItemById(int id) => Items.FirstOrDefault(i => i._id == id);

        public static Item ItemByName(string name) => Items.FirstOrDefault(i => string.Equals(i._name, name, System.StringComparison.OrdinalIgnoreCase));
    }
}

namespace TheForest.Items.Utils
{
    public static class ItemUtils
    {
        public static void ApplyEffectsToStats(StatEffect[] effects)
        {
            foreach (var effect in effects)
            {
                if (effect._type == Stat.Health) LocalPlayer.Stats.Health = Mathf.Min(100f, LocalPlayer.Stats.Health + effect._amount);
                else LocalPlayer.Stats.Energy = Mathf.Min(100f, LocalPlayer.Stats.Energy + effect._amount);
            }
        }
    }
}

namespace TheForest.Items.Inventory
{
    public class ItemProperties { }

    public class InventoryItemView
    {
        public int _itemId;
        public GameObject _worldPrefab;

        public Item ItemCache => ItemDatabase.ItemById(_itemId);
    }

    public class PlayerInventory : MonoBehaviour
    {
        private Dictionary<int, List<InventoryItemView>> _inventoryItemViewsCache;
        public readonly Dictionary<int, int> Amounts = new Dictionary<int, int>();
        public LogControler Logs;

        private void Awake()
        {
            Logs = GetComponent<LogControler>();
            _inventoryItemViewsCache = ItemDatabase.Items.ToDictionary(i => i._id, i => new List<InventoryItemView> { new InventoryItemView { _itemId = i._id } });
        }

        public bool AddItem(int itemId, int amount, bool preventAutoEquip, bool fromCraftingCog, ItemProperties properties)
        {
            var item = ItemDatabase.ItemById(itemId);
            if (item == null) return false;
            Amounts[itemId] = (Amounts.TryGetValue(itemId, out var held) ? held : 0) + amount;
            Game.Log($"inventory: {Amounts[itemId]} {item._name}");
            return true;
        }

        /// <summary>Drops one of the item in front of the player.</summary>
        public void FakeDrop(int itemId, GameObject preFakeDrop)
        {
            var prefab = ItemDatabase.ItemById(itemId)?._pickupPrefab;
            if (prefab) Instantiate(prefab.gameObject, transform.position + transform.forward * 2f, Quaternion.identity);
        }

        private void PlayHeal() => Game.Log("sound: heal");
    }
}

namespace TheForest.Items.Special
{
    /// <summary>The logs the player carries.</summary>
    public class LogControler : MonoBehaviour
    {
        public int _logItemId;
        public GameObject _logPrefab;
        public int LogCount;

        private void UpdateLogCount() =>
            LogCount = GetComponent<Inventory.PlayerInventory>().Amounts.TryGetValue(_logItemId, out var held) ? held : 0;
    }
}
