/*
 * Reads combat numbers from a character prefab's components for use elsewhere: base health, the
 * highest single-hit damage among every weapon the prefab can carry, whether it has animal AI, and
 * its weakest physical resistance as a multiplier. Damage is found by folding a running maximum
 * through several item lists, so each helper takes the current best and returns a value no lower.
 * Missing components give neutral results: 0 for health and damage, 1 for the modifier.
 */
using UnityEngine;

namespace valheim_mod
{
  /// <summary>
  /// Static helpers that read combat-relevant data from a character prefab.
  /// </summary>
  public static class MobStats
  {
    public static float GetBaseHealth(GameObject prefab)
    {
      var c = prefab.GetComponent<Character>();
      return c == null ? 0 : c.m_health;
    }

    /// <summary>
    /// Starts at 0 and raises the maximum through default items, random weapons, every random set's
    /// items and the unarmed weapon, so the result is the single strongest item, not a sum.
    /// </summary>
    public static float GetBaseDamage(GameObject prefab)
    {
      var h = prefab.GetComponent<Humanoid>();
      if (h == null) return 0;
      float d = GetMaxItemDamage(h.m_defaultItems, 0);
      d = GetMaxItemDamage(h.m_randomWeapon, d);
      if (h.m_randomSets != null)
        foreach (var set in h.m_randomSets)
          if (set != null) d = GetMaxItemDamage(set.m_items, d);
      if (h.m_unarmedWeapon != null)
        d = Mathf.Max(d, GetItemDamage(h.m_unarmedWeapon.gameObject));
      return d;
    }

    public static bool IsPassive(GameObject prefab)
    {
      return prefab.GetComponent<AnimalAI>() != null;
    }

    public static float GetPhysicalModifier(GameObject prefab)
    {
      var c = prefab.GetComponent<Character>();
      if (c == null) return 1f;
      var m = c.m_damageModifiers;
      // Takes the largest of the three multipliers, i.e. the easiest physical type to hurt with;
      // blunt Weak (1.5), slash Resistant (0.5), pierce normal (1) gives 1.5.
      return Mathf.Max(Mathf.Max(GetMultiplier(m.m_blunt), GetMultiplier(m.m_slash)), GetMultiplier(m.m_pierce));
    }

    private static float GetMultiplier(HitData.DamageModifier modifier)
    {
      switch (modifier)
      {
        case HitData.DamageModifier.VeryWeak: return 2.0f;
        case HitData.DamageModifier.Weak: return 1.5f;
        case HitData.DamageModifier.SlightlyWeak: return 1.25f;
        case HitData.DamageModifier.SlightlyResistant: return 0.75f;
        case HitData.DamageModifier.Resistant: return 0.5f;
        case HitData.DamageModifier.VeryResistant: return 0.25f;
        case HitData.DamageModifier.Immune:
        // Immune and Ignore both count as no damage taken.
        case HitData.DamageModifier.Ignore: return 0f;
        default: return 1f;
      }
    }

    private static float GetMaxItemDamage(GameObject[] items, float damage)
    {
      if (items == null) return damage;
      // Null entries are allowed because GetItemDamage returns 0 for them.
      foreach (var it in items) damage = Mathf.Max(damage, GetItemDamage(it));
      return damage;
    }

    private static float GetItemDamage(GameObject item)
    {
      if (item == null) return 0;
      var drop = item.GetComponent<ItemDrop>();
      if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return 0;
      var shared = drop.m_itemData.m_shared;
      float d = GetHitDamage(shared.m_damages);
      // A ranged item's damage is the item's own hit plus its projectile's hit.
      if (shared.m_attack != null && shared.m_attack.m_attackProjectile != null)
      {
        var proj = shared.m_attack.m_attackProjectile.GetComponent<Projectile>();
        if (proj != null) d += GetHitDamage(proj.m_damage);
      }
      return d;
    }

    private static float GetHitDamage(HitData.DamageTypes damage)
    {
      // Adds the untyped m_damage to what GetTotalBlockableDamage reports for the same struct.
      return damage.m_damage + damage.GetTotalBlockableDamage();
    }
  }
}
