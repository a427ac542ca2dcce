// Stand-in for the game's characters and run (namespaces RoR2, RoR2.CharacterAI), not the game: users, masters,
// bodies, inventories and teams as plain data on engine components; written from what the mod calls. Changes to
// the run are written to the engine's log (Debug.Log), as "[RoR2] ..." lines.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Count }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class HealthComponent : MonoBehaviour
    {
        public bool alive = true;

        public void Suicide()
        {
            if (!alive) return;
            alive = false;
            Debug.Log($"[RoR2] {name} died");
            Destroy(gameObject);
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
    }

    public class DeathRewards : MonoBehaviour
    {
        public uint expReward;
        public uint goldReward;
    }

    /// <summary>Items and equipment of a master. The counts are made when the master wakes, so copies of a prefab
    /// don't share them.</summary>
    public class Inventory : MonoBehaviour
    {
        private Dictionary<ItemIndex, int> items;

        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        private void Awake() => items = new Dictionary<ItemIndex, int>();

        public int GetItemCount(ItemIndex index) => items.TryGetValue(index, out var count) ? count : 0;

        public void GiveItem(ItemIndex index, int count = 1)
        {
            if (ItemCatalog.GetItemDef(index) == null || count <= 0) return;
            items[index] = GetItemCount(index) + count;
            Debug.Log($"[RoR2] {name} item {ItemCatalog.GetItemDef(index).name} x{items[index]}");
        }

        public void GiveItem(ItemDef def, int count = 1) => GiveItem(def.itemIndex, count);

        public void RemoveItem(ItemIndex index, int count = 1)
        {
            if (GetItemCount(index) == 0 || count <= 0) return;
            items[index] = Mathf.Max(0, GetItemCount(index) - count);
            Debug.Log($"[RoR2] {name} item {ItemCatalog.GetItemDef(index).name} x{items[index]}");
        }

        public void SetEquipmentIndex(EquipmentIndex index)
        {
            currentEquipmentIndex = index;
            Debug.Log($"[RoR2] {name} equipment {EquipmentCatalog.GetEquipmentDef(index)?.name}");
        }
    }

    /// <summary>A character's controller: its team, inventory and the body it spawns from bodyPrefab.</summary>
    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instances = new List<CharacterMaster>();

        public static ReadOnlyCollection<CharacterMaster> readOnlyInstancesList { get; } = instances.AsReadOnly();

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        private CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();

        private void OnEnable() => instances.Add(this);

        private void OnDisable() => instances.Remove(this);

        public CharacterBody GetBody() => body ? body : null;

        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public bool IsDeadAndOutOfLivesServer() => !body || !body.healthComponent.alive;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            Debug.Log($"[RoR2] {name} spawned {bodyPrefab.name} on team {teamIndex}");
            return body;
        }

        /// <summary>Replaces the body with a new one from bodyPrefab.</summary>
        public CharacterBody Respawn(Vector3 position, Quaternion rotation)
        {
            if (body) DestroyImmediate(body.gameObject);
            return SpawnBody(position, rotation);
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;

        public string GetDisplayName() => networkUser ? networkUser.userName : string.Empty;
    }

    /// <summary>A player in the run; the local ones play on this machine.</summary>
    public class NetworkUser : MonoBehaviour
    {
        private static readonly List<NetworkUser> instances = new List<NetworkUser>();
        private static readonly List<NetworkUser> localPlayers = new List<NetworkUser>();

        public static ReadOnlyCollection<NetworkUser> readOnlyInstancesList { get; } = instances.AsReadOnly();
        public static ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList { get; } = localPlayers.AsReadOnly();

        public string userName;
        public bool isLocalPlayer;
        public CharacterMaster master;

        public PlayerCharacterMasterController masterController => master ? master.GetComponent<PlayerCharacterMasterController>() : null;

        private void OnEnable()
        {
            instances.Add(this);
            if (isLocalPlayer) localPlayers.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
            localPlayers.Remove(this);
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public float compensatedDifficultyCoefficient = 1f;

        private void OnEnable() => instance = this;

        private void OnDisable() => instance = instance == this ? null : instance;
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>The AI that drives a monster's master (the stand-in has no AI to run).</summary>
    public class BaseAI : MonoBehaviour
    {
    }
}
