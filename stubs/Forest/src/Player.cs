// Stand-in for The Forest's local player, not the game: the player object's parts (stats, movement, hit reactions,
// inventory, clothing) as plain values on engine components; LocalPlayer points at them once the object wakes.
using System.Collections.Generic;
using System.Linq;
using TheForest.Items;
using TheForest.Items.Inventory;
using TheForest.Items.Special;
using TheForest.Player.Clothing;
using TheForest.StandIn;
using TheForest.Weather;
using UnityEngine;

namespace TheForest.Utils
{
    public class LocalPlayer : MonoBehaviour
    {
        public static Transform Transform;
        public static Rigidbody Rigidbody;
        public static PlayerStats Stats;
        public static FirstPersonCharacter FpCharacter;
        public static PlayerHitReactions HitReactions;
        public static PlayerInventory Inventory;
        public static PlayerClothing Clothing;
        public static bool IsInCaves;

        private void Awake()
        {
            Transform = transform;
            Rigidbody = GetComponent<Rigidbody>();
            Stats = GetComponent<PlayerStats>();
            FpCharacter = GetComponent<FirstPersonCharacter>();
            HitReactions = GetComponent<PlayerHitReactions>();
            Inventory = GetComponent<PlayerInventory>();
            Clothing = GetComponent<PlayerClothing>();
            IsInCaves = false;
        }
    }
}

// The player's stats (the mod's imports place the type here).
namespace TheForest.Weather
{
    public class PlayerStats : MonoBehaviour
    {
        public float Health = 100f;
        public float Energy = 100f;
        public float Fullness = 1f;
        public float Thirst;
        public bool Dead;
        public HairSprayFuel hairSprayFuel = new HairSprayFuel();
        private Animator animator;

        private void Awake() => animator = GetComponent<Animator>();

        /// <summary>Back on the feet after a revive.</summary>
        public void HealedMp()
        {
            Dead = false;
            Game.Log($"player revived, health {Health}");
        }

        /// <summary>The arms' look follows the outfit: nothing is drawn here.</summary>
        public void CheckArmsStart() { }
    }

    public class HairSprayFuel
    {
        public float CurrentFuel;
        public float MaxFuelCapacity = 100f;
    }
}

public class FirstPersonCharacter : MonoBehaviour
{
    public float runSpeed = 5.4f;
    public float jumpHeight = 2f;
}

public class PlayerHitReactions : MonoBehaviour
{
    public void enableFootShake(float dist, float magnitude) => Game.Log($"ground shakes: distance {dist}, magnitude {magnitude}");
}

namespace TheForest.Player.Clothing
{
    public class ClothingItem
    {
        public int _id;
        public string _name;
    }

    public static class ClothingItemDatabase
    {
        public static readonly List<ClothingItem> Items = new List<ClothingItem>();

        public static ClothingItem ClothingItemById(int id) => Items.FirstOrDefault(i => i._id == id);

        public static void CombineClothingItemWithOutfit(List<int> outfit, ClothingItem item)
        {
            if (item != null && !outfit.Contains(item._id)) outfit.Add(item._id);
        }
    }

    public class PlayerClothing : MonoBehaviour
    {
        public List<int> Outfit = new List<int>();

        /// <summary>False when the outfit holds an unknown item.</summary>
        public bool AddClothingOutfit(List<int> outfit, bool keepOld)
        {
            if (outfit.Any(id => ClothingItemDatabase.ClothingItemById(id) == null)) return false;
            Outfit = keepOld ? Outfit.Union(outfit).ToList() : new List<int>(outfit);
            return true;
        }

        public void RefreshVisibleClothing() =>
            Game.Log("player wears " + string.Join(", ", Outfit.Select(id => ClothingItemDatabase.ClothingItemById(id)._name)));
    }
}
