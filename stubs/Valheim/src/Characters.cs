// Stand-in for the game's characters, not the game: creatures, humanoids and players with health,
// damage, drops, skills and status effects, as the mods call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valheim.StandIn;

public class HitData
{
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce;
    }

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalBlockableDamage() => m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    public DamageTypes m_damage;
    public ZDOID m_attacker = ZDOID.None;

    public Character GetAttacker() => m_attacker.IsNone() ? null : Character.GetAllCharacters().Find(c => c.GetZDOID() == m_attacker);
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> characters = new List<Character>();
    public string m_name = "";
    /// <summary>The prefab's health, before a level or the mods change it.</summary>
    public float m_health = 10f;
    public float m_runSpeed = 7f;
    public HitData.DamageModifiers m_damageModifiers;
    private ZNetView m_nview;
    private int level = 1;
    private float health, maxHealth;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        health = maxHealth = m_health;
        characters.Add(this);
    }

    private void Start() => World.Log($"{name} \"{m_name}\" at {transform.position}, level {level}, health {health}/{maxHealth}");

    protected virtual void OnDestroy() => characters.Remove(this);

    public static List<Character> GetAllCharacters() => characters;

    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public virtual bool IsPlayer() => false;
    public virtual float GetBodyArmor() => 0f;
    public int GetLevel() => level;
    /// <summary>
    /// Only the level is stored here, and max health stays as it was, unlike the game, where
    /// setting a level also sets max health from it.
    /// </summary>
    public void SetLevel(int level) => this.level = level;
    public float GetHealth() => health;
    public float GetMaxHealth() => maxHealth;
    public void SetMaxHealth(float health) => maxHealth = health;
    public void SetHealth(float health) => this.health = Mathf.Min(health, maxHealth);
    public bool IsDead() => health <= 0f;
    public bool IsDebugFlying() => false;
    public bool IsTeleporting() => false;
    public bool InCutscene() => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid()) RPC_Damage(ZDOMan.instance.SessionID, hit);
    }

    /// <summary>Runs on the owner: takes the damage (less armor, for players) and dies at 0.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead() || TakesNoDamage()) return;
        // Damage here is a plain sum and m_damageModifiers are never read, unlike the game, which
        // scales each damage type by the character's resistances and weaknesses before it takes
        // the hit.
        float damage = hit.m_damage.m_damage + ApplyArmor(hit.m_damage.GetTotalBlockableDamage(), GetBodyArmor());
        health -= damage;
        World.Log($"{name} \"{m_name}\" took {damage:0.#} damage, health {Mathf.Max(health, 0f):0.#}/{maxHealth:0.#}");
        if (IsDead()) OnDeath();
    }

    /// <summary>Armor takes its value off a hit, or less when it is at least half the hit.</summary>
    private static float ApplyArmor(float damage, float armor) =>
        armor <= 0f ? damage : armor < damage / 2f ? damage - armor : damage * damage / (4f * armor);

    protected virtual bool TakesNoDamage() => false;

    protected virtual void OnDeath()
    {
        World.Log($"{name} \"{m_name}\" died");
        GetComponent<CharacterDrop>()?.DropAll(transform.position);
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class AnimalAI : MonoBehaviour
{
}

public class Humanoid : Character
{
    [Serializable]
    public class ItemSet
    {
        public GameObject[] m_items = new GameObject[0];
    }

    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];
    public ItemDrop m_unarmedWeapon;
    protected Inventory m_inventory;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory(this);
    }

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetCurrentWeapon() =>
        m_inventory.GetAllItems().FirstOrDefault(i => i.m_equipped && i.IsWeapon()) ?? m_unarmedWeapon?.m_itemData;

    public ItemDrop.ItemData GetAmmoItem() =>
        m_inventory.GetAllItems().FirstOrDefault(i => i.m_equipped && i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo);

    public override float GetBodyArmor() => m_inventory.GetAllItems().Where(i => i.m_equipped).Sum(i => i.m_shared.m_armor);

    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (!inventory.RemoveItem(item, amount)) return false;
        var drop = UnityEngine.Object.Instantiate(item.m_dropPrefab, transform.position + transform.forward + Vector3.up, Quaternion.identity);
        drop.GetComponent<ItemDrop>().m_itemData.m_stack = amount;
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> players = new List<Player>();
    public float m_maxStamina = 100f;
    internal string playerName = "Player";
    internal Heightmap.Biome biome = Heightmap.Biome.Meadows;
    private float stamina;
    private bool godMode;
    private int model;
    private SEMan seman;
    private Skills skills;

    protected override void Awake()
    {
        base.Awake();
        stamina = m_maxStamina;
        seman = new SEMan(this);
        skills = new Skills(this);
        players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers() => players;

    public override bool IsPlayer() => true;
    public string GetPlayerName() => playerName;
    public long GetPlayerID() => GetZDOID().UserID;
    public Heightmap.Biome GetCurrentBiome() => biome;
    public SEMan GetSEMan() => seman;
    public Skills GetSkills() => skills;
    public float GetSkillFactor(Skills.SkillType skill) => skills.GetSkillFactor(skill);
    public bool IsSleeping() => false;
    public float GetStamina() => stamina;
    public float GetMaxStamina() => m_maxStamina;

    public void AddStamina(float value)
    {
        stamina = Mathf.Clamp(stamina + value, 0f, m_maxStamina);
        World.Log($"{playerName}: stamina {stamina:0.#}/{m_maxStamina:0.#}");
    }

    public void Heal(float hp, bool showText = true)
    {
        SetHealth(GetHealth() + hp);
        if (showText) World.Log($"{playerName}: healed, health {GetHealth():0.#}/{GetMaxHealth():0.#}");
    }

    public void ClearHardDeath() => World.Log($"{playerName}: hard death cleared");

    public void SetGodMode(bool godMode)
    {
        this.godMode = godMode;
        World.Log($"{playerName}: god mode {(godMode ? "on" : "off")}");
    }

    protected override bool TakesNoDamage() => godMode;

    public int GetPlayerModel() => model;

    public void SetPlayerModel(int index)
    {
        model = index;
        World.Log($"{playerName}: model {index}");
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool silent = false)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }

    /// <summary>
    /// Here a player's death is only logged. The player object stays in the scene, dead, and
    /// RPC_Damage ignores any later hit. In the game a dying player drops its items and its object
    /// is removed.
    /// </summary>
    protected override void OnDeath() => World.Log($"{playerName} died");
}

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
    }

    public List<Drop> m_drops = new List<Drop>();
    private bool dropsEnabled = true;

    public void SetDropsEnabled(bool enabled) => dropsEnabled = enabled;

    internal void DropAll(Vector3 position)
    {
        if (!dropsEnabled) return;
        foreach (var drop in m_drops)
        {
            var item = UnityEngine.Object.Instantiate(drop.m_prefab, position + Vector3.up, Quaternion.identity);
            item.GetComponent<ItemDrop>().m_itemData.m_stack = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
        }
    }
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes,
        WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Dodge, Ride
    }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
    }

    private readonly Player player;
    private readonly List<Skill> skills = new List<Skill>();

    internal Skills(Player player)
    {
        this.player = player;
    }

    public List<Skill> GetSkillList() => skills;

    /// <summary>Raises a skill (by its type's name) by value levels, up to 100.</summary>
    public void CheatRaiseSkill(string name, float value, bool showMessage = true)
    {
        if (!Enum.TryParse(name, true, out SkillType type))
        {
            World.Log($"{player.playerName}: no skill {name}");
            return;
        }
        var skill = skills.Find(s => s.m_info.m_skill == type);
        if (skill == null) skills.Add(skill = new Skill { m_info = new SkillDef { m_skill = type } });
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        World.Log($"{player.playerName}: skill {type} level {skill.m_level}");
    }

    internal float GetSkillFactor(SkillType type) => (skills.Find(s => s.m_info.m_skill == type)?.m_level ?? 0f) / 100f;
}

/// <summary>A status effect the object database holds, found by its name's hash.</summary>
public class StatusEffectEntry : UnityEngine.Object
{
    public StatusEffectEntry(string name)
    {
        this.name = name;
    }
}

/// <summary>A character's active status effects.</summary>
public class SEMan
{
    private readonly Player player;
    private readonly List<StatusEffectEntry> effects = new List<StatusEffectEntry>();

    internal SEMan(Player player)
    {
        this.player = player;
    }

    public StatusEffectEntry AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int worldLevel = -1)
    {
        var effect = ObjectDB.instance?.GetStatusEffect(nameHash);
        if (effect == null) return null;
        if (!effects.Contains(effect)) effects.Add(effect);
        World.Log($"{player.playerName}: status effects {string.Join(", ", effects.Select(e => e.name))}");
        return effect;
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        effects.Clear();
        World.Log($"{player.playerName}: status effects cleared");
    }
}
