/*
 * Picks one weapon to stand for the player and turns it into a WeaponReference. The equipped
 * weapon is used if it qualifies; only otherwise is the inventory scanned for the highest
 * normalized damage. Normalizing differs by kind: magic staffs scale a fixed table value by their
 * upgrade gain, bows add ammo damage, and other weapons divide raw damage by a per-skill weight.
 * Any exception while reading the player is logged, and the reference is still built with zero
 * damage and skill factor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod
{
  /// <summary>
  /// Picks the player's best weapon (hand or inventory) and computes its weighted reference damage.
  /// </summary>
  public static class PlayerWeapon
  {
    /// <summary>
    /// Keyed by drop prefab name, falling back to the shared name; a magic weapon with no entry
    /// here is never a candidate.
    /// </summary>
    private static readonly Dictionary<string, float> staffsDamage = new Dictionary<string, float>
    {
      { "StaffFireball", 115f },
      { "StaffIceShards", 115f },
      { "StaffLightning", 135f },
      { "StaffClusterbomb", 135f },
      { "StaffGreenRoots", 135f },
      { "StaffThunderBlood", 170f }
    };

    private class Candidate
    {
      /// <summary>
      /// damage is the raw total; equivalent is the normalized value used to compare candidates.
      /// </summary>
      public string name;
      public float damage;
      public float equivalent;
      public Skills.SkillType skill;
    }

    public static WeaponReference GetReference(Player p, float armor)
    {
      WeaponReference r = new WeaponReference();
      // Set before the try so Floor depends only on armor and is filled even if reading the player
      // fails.
      r.Floor = DifficultyAdjustment.GetExpectedWeaponDamage(armor) * 0.8f;

      float equivalent = 0, factor = 0;
      try
      {
        Candidate best = GetBestCandidate(p);
        // With no candidate the skill factor comes from Unarmed and equivalent stays 0.
        var skill = Skills.SkillType.Unarmed;
        if (best != null) { r.Name = best.name; r.Damage = best.damage; equivalent = best.equivalent; skill = best.skill; }
        factor = p.GetSkillFactor(skill);
      }
      catch (Exception e) { LoggerFactory.Logger.Log($"PlayerWeapon read error: {e}"); }

      r.Equivalent = DifficultyAdjustment.GetReferenceDamage(equivalent, armor);
      r.SkillFactor = DifficultyAdjustment.GetWeaponSkillFactor(factor);
      r.AverageHit = r.Equivalent * r.SkillFactor;
      return r;
    }

    private static Candidate GetBestCandidate(Player p)
    {
      Candidate best = GetCandidate(p, p.GetCurrentWeapon());
      // The equipped weapon wins outright even if a stronger one is carried; in the scan a strict
      // > keeps the first of equal candidates.
      if (best == null)
        foreach (ItemDrop.ItemData item in p.GetInventory().GetAllItems())
        {
          Candidate c = GetCandidate(p, item);
          if (c != null && (best == null || c.equivalent > best.equivalent))
            best = c;
        }
      return best;
    }

    private static float GetTotal(HitData.DamageTypes damage)
    {
      // Sums only these eight types, so values such as chop or pickaxe damage are left out.
      return damage.m_damage + damage.m_blunt + damage.m_slash + damage.m_pierce + damage.m_fire + damage.m_frost + damage.m_lightning + damage.m_poison;
    }

    private static Candidate GetCandidate(Player p, ItemDrop.ItemData item)
    {
      // Rejects empty slots, non-weapons and the player's built-in unarmed attack.
      if (item == null || item.m_shared == null || !item.IsWeapon() || IsUnarmed(p, item))
        return null;
      ItemDrop.ItemData.SharedData shared = item.m_shared;
      if (shared.m_itemType == ItemDrop.ItemData.ItemType.Torch || shared.m_skillType == Skills.SkillType.Pickaxes)
        return null;
      float damage = GetTotal(item.GetDamage());
      // Zero-damage items cannot be compared, and rejecting them keeps the later divisions
      // meaningful.
      if (damage <= 0)
        return null;
      string name = item.m_dropPrefab != null ? item.m_dropPrefab.name : shared.m_name;
      Candidate c = new Candidate { name = name, skill = shared.m_skillType };
      if (shared.m_skillType == Skills.SkillType.ElementalMagic || shared.m_skillType == Skills.SkillType.BloodMagic)
      {
        // Damage at quality 1 for the item's world level; the ratio shows how much upgrades raised
        // it, e.g. table 115, current 60, level-one 40 gives 115 × 60 / 40 = 172.5.
        float level1 = GetTotal(item.GetDamage(1, item.m_worldLevel));
        float reference;
        if (!staffsDamage.TryGetValue(name, out reference) || level1 <= 0)
          return null;
        c.damage = damage;
        c.equivalent = reference * damage / level1;
        return c;
      }
      if (shared.m_itemType == ItemDrop.ItemData.ItemType.Bow)
      {
        float ammoDamage = GetAmmoDamage(p, shared.m_ammoType);
        // A bow with no matching ammo is not a candidate at all.
        if (ammoDamage <= 0)
          return null;
        damage += ammoDamage;
      }
      c.damage = damage;
      // A two-handed sword with 130 total gives 130 / 1.3 = 100; a bow with 50 plus 30 from arrows
      // gives 80 / 1.4 ≈ 57.1.
      c.equivalent = damage / GetWeight(item);
      return c;
    }

    private static bool IsUnarmed(Player p, ItemDrop.ItemData item)
    {
      // Compares the item data by reference with the player's unarmed weapon.
      return p.m_unarmedWeapon != null && p.m_unarmedWeapon.m_itemData == item;
    }

    private static float GetAmmoDamage(Player p, string ammoType)
    {
      ItemDrop.ItemData ammo = p.GetAmmoItem();
      // Equipped ammo of the right type is used even if stronger matching ammo is carried;
      // otherwise the best matching stack counts, or 0 if none.
      if (ammo != null && ammo.m_shared != null && ammo.m_shared.m_ammoType == ammoType)
        return GetTotal(ammo.GetDamage());
      float max = 0;
      foreach (ItemDrop.ItemData item in p.GetInventory().GetAllItems())
        if (item.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && item.m_shared.m_ammoType == ammoType)
          max = Math.Max(max, GetTotal(item.GetDamage()));
      return max;
    }

    private const float knifeWeight = 0.7f;
    private const float clawsWeight = 0.75f;
    private const float axeWeight = 1.1f;
    private const float polearmWeight = 1.15f;
    private const float battleaxeWeight = 1.2f;
    private const float twoHandedWeight = 1.3f;
    private const float bowWeight = 1.4f;
    private const float crossbowWeight = 2.3f;

    private static float GetWeight(ItemDrop.ItemData item)
    {
      // Both two-handed item types count as a long haft, which raises the weight of axes, clubs
      // and swords.
      bool haft = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
      switch (item.m_shared.m_skillType)
      {
        case Skills.SkillType.Knives: return knifeWeight;
        case Skills.SkillType.Unarmed: return clawsWeight;
        case Skills.SkillType.Axes: return haft ? battleaxeWeight : axeWeight;
        case Skills.SkillType.Polearms: return polearmWeight;
        case Skills.SkillType.Clubs:
        // One-handed clubs and swords and any unlisted skill keep a weight of 1.
        case Skills.SkillType.Swords: return haft ? twoHandedWeight : 1f;
        case Skills.SkillType.Bows: return bowWeight;
        case Skills.SkillType.Crossbows: return crossbowWeight;
        default: return 1f;
      }
    }
  }
}
