// Stand-in for the game's content catalogs (namespace RoR2), not the game: items, equipment, elites, bodies and
// masters as plain lists, filled when the game loads its content (StandIn/Game.cs); written from what the mod calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum EquipmentIndex { None = -1 }

    public enum EliteIndex { None = -1 }

    public enum BodyIndex { None = -1 }

    public class ItemDef
    {
        public string name;
        public string nameToken;
        public ItemIndex itemIndex;
    }

    public class EquipmentDef
    {
        public string name;
        public string nameToken;
        public EquipmentIndex equipmentIndex;
    }

    public class EliteDef
    {
        public EliteIndex eliteIndex;
        public EquipmentDef eliteEquipmentDef;
        public float healthBoostCoefficient = 1f;
        public float damageBoostCoefficient = 1f;
    }

    public static class ItemCatalog
    {
        internal static readonly List<ItemDef> defs = new List<ItemDef>();

        public static IEnumerable<ItemIndex> allItems => defs.Select(d => d.itemIndex);

        public static ItemIndex FindItemIndex(string name) => defs.FirstOrDefault(d => d.name == name)?.itemIndex ?? ItemIndex.None;

        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }

    public static class EquipmentCatalog
    {
        internal static readonly List<EquipmentDef> defs = new List<EquipmentDef>();

        public static IEnumerable<EquipmentIndex> allEquipment => defs.Select(d => d.equipmentIndex);

        public static EquipmentIndex FindEquipmentIndex(string name) =>
            defs.FirstOrDefault(d => d.name == name)?.equipmentIndex ?? EquipmentIndex.None;

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) =>
            index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }

    public static class EliteCatalog
    {
        internal static readonly List<EliteDef> defs = new List<EliteDef>();

        public static List<EliteIndex> eliteList => defs.Select(d => d.eliteIndex).ToList();

        public static EliteDef GetEliteDef(EliteIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }

    public class CombatDirector
    {
        public class EliteTierDef
        {
            public EliteDef[] eliteTypes;
        }

        public static EliteTierDef[] eliteTiers;
    }

    /// <summary>Body prefabs (a CharacterBody on each).</summary>
    public static class BodyCatalog
    {
        internal static readonly List<CharacterBody> bodies = new List<CharacterBody>();

        public static IEnumerable<CharacterBody> allBodyPrefabBodyBodyComponents => bodies;

        public static GameObject FindBodyPrefab(string name) => bodies.FirstOrDefault(b => b.name == name)?.gameObject;
    }

    /// <summary>Master prefabs; null until the content is loaded.</summary>
    public static class MasterCatalog
    {
        internal static List<CharacterMaster> masters;

        public static IEnumerable<CharacterMaster> allMasters => masters;

        public static IEnumerable<CharacterMaster> allAiMasters => masters?.Where(m => m.GetComponent<CharacterAI.BaseAI>() != null);

        public static GameObject FindMasterPrefab(string name) => masters?.FirstOrDefault(m => m.name == name)?.gameObject;
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef BoostHp;
            public static ItemDef BoostDamage;
        }
    }

    public class Language
    {
        internal readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static Language currentLanguage { get; internal set; }

        public string GetLocalizedStringByToken(string token) => token != null && strings.TryGetValue(token, out var text) ? text : token;
    }
}
