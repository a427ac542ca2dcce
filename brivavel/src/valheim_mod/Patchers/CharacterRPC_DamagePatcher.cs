/*
 * Rescales the damage in a hit aimed at a player before Character.RPC_Damage applies it, using
 * float settings stored on the attacker's ZDO. ProcessPlayerHit filters the target and finds the
 * attacker's ZDO. ProcessHit then picks one of three paths: a hits-to-kill budget, a custom damage
 * range, or no change. Both changing paths send a total through ApplyAC and then SetupHitData,
 * which keeps the hit's own split across damage types.
 */
namespace valheim_mod.Patchers
{
    using System;
    using HarmonyLib;
    using UnityEngine;

    [HarmonyPatch(typeof(Character))]
    [HarmonyPatch("RPC_Damage")]
    public class CharacterRPC_DamagePatcher
    {
        /// <summary>
        /// Field reference for reading the character's m_nview, whose validity gates any rescaling.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, ZNetView> m_nviewRef = AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
        /// <summary>
        /// Static flag, so the debug line in ProcessPlayerHit is logged only once; nothing in this
        /// class sets it back.
        /// </summary>
        private static bool isNeedTestPatchingLog = true;
        /// <summary>
        /// ZDO keys read from the attacker; MeteorAttacks.MarkExplosion copies these four onto
        /// meteor explosions.
        /// </summary>
        public static readonly string CustomMinDamageId = "min_attack_damage";
        public static readonly string CustomMaxDamageId = "max_attack_damage";
        public static readonly string CustomMinElemDamageId = "min_attack_elem_damage";
        public static readonly string CustomMaxElemDamageId = "max_attack_elem_damage";
        public static readonly string PlayerHitsMinId = "da_min_player_hits";
        public static readonly string PlayerHitsMaxId = "da_max_player_hits";
        public static readonly string DamageModifierId = "da_damage_modifier";

        private static float GetPhysicalDamage(HitData.DamageTypes damage)
        {
            return damage.m_damage + damage.m_blunt + damage.m_slash + damage.m_pierce;
        }

        private static float GetElementalDamage(HitData.DamageTypes damage)
        {
            return damage.m_fire + damage.m_frost + damage.m_lightning + damage.m_poison;
        }

        /// <summary>
        /// Scales each physical type by damage / old physical total and each elemental type by
        /// elemDamage / old elemental total, so each group reaches its target in its old
        /// proportions. For example, blunt 10 and slash 30 with damage 20 become 5 and 15. A group
        /// whose old total is zero gets coefficient 0 and stays zero. Chop, pickaxe and spirit are
        /// always zeroed.
        /// </summary>
        public static void SetupHitData(HitData hit, float damage, float elemDamage)
        {
            HitData.DamageTypes damages = hit.m_damage;
            float originalPhysDamage = GetPhysicalDamage(damages);
            float originalElemDamage = GetElementalDamage(damages);
            float physCoeff = originalPhysDamage > 0 ? damage / originalPhysDamage : 0;
            float elemCoeff = originalElemDamage > 0 ? elemDamage / originalElemDamage : 0;
            damages.m_damage *= physCoeff;
            damages.m_blunt *= physCoeff;
            damages.m_slash *= physCoeff;
            damages.m_pierce *= physCoeff;
            damages.m_fire *= elemCoeff;
            damages.m_frost *= elemCoeff;
            damages.m_lightning *= elemCoeff;
            damages.m_poison *= elemCoeff;
            damages.m_chop = 0.0f;
            damages.m_pickaxe = 0.0f;
            damages.m_spirit = 0.0f;
            hit.m_damage = damages;
        }

        /// <summary>
        /// The test reduces to ac &lt;= damage. In that case the result is ac + damage, so ac 10
        /// and damage 20 give 30. Otherwise it is sqrt(4·damage·ac), so ac 20 and damage 5 give 20.
        /// The result D then satisfies D - ac = damage or D²/(4·ac) = damage.
        /// </summary>
        private static float ApplyAC(float ac, float damage)
        {
            if (damage == 0)
                return 0.0f;
            if (ac <= (ac + damage) * 0.5f)
                return ac + damage;
            float boundDamage = Mathf.Sqrt(damage * ac * 4);
            return damage > boundDamage ? damage : boundDamage;
        }

        /// <summary>
        /// Rolls a hits-to-kill count between the attacker's min and max, with max raised to min if
        /// it is lower. Target per hit = reference health / hits × modifier, e.g. 100 / 4 × 1 = 25.
        /// After ApplyAC, that target is split in the hit's original physical-to-elemental ratio.
        /// </summary>
        private static void ProcessPlayerHits(Character player, ZDO zdo, HitData hit, float minHits)
        {
            float maxHits = Mathf.Max(minHits, zdo.GetFloat(PlayerHitsMaxId, minHits));
            float hitsToKill = UnityEngine.Random.Range(minHits, maxHits);
            float ac = player.GetBodyArmor();
            float maxHealth = player.GetMaxHealth();
            float refHealth = DifficultyAdjustment.GetReferenceHealth(maxHealth, GameProxy.GetArmor(player as Player));
            float hitDamage = refHealth / hitsToKill * zdo.GetFloat(DamageModifierId, 1.0f);
            float originalPhysDamage = GetPhysicalDamage(hit.m_damage);
            float originalElemDamage = GetElementalDamage(hit.m_damage);
            float originalTotalDamage = originalPhysDamage + originalElemDamage;
            float armorCoeff = originalTotalDamage > 0 ? ApplyAC(ac, hitDamage) / originalTotalDamage : 0;
            SetupHitData(hit, originalPhysDamage * armorCoeff, originalElemDamage * armorCoeff);
            LoggerFactory.Logger.LogDebugInfo($"CharacterPatcher catch hit {hitDamage} with armor {ac}: {hitsToKill} hits to kill, " +
                $"max health {maxHealth}, reference health {refHealth}");
        }

        /// <summary>
        /// A min hits value above zero selects the hits-to-kill path. Otherwise a min damage of -1,
        /// the default when the key is unset, leaves the hit untouched. Max damage defaults to min
        /// + 2.
        /// </summary>
        private static void ProcessHit(Character player, ZDO zdo, HitData hit)
        {
            float playerHitsMin = zdo.GetFloat(PlayerHitsMinId, -1.0f);
            if (playerHitsMin > 0)
            {
                ProcessPlayerHits(player, zdo, hit, playerHitsMin);
                return;
            }
            var minDamageCustom = zdo.GetFloat(CustomMinDamageId, -1.0f);
            if (minDamageCustom == -1.0f)
            {
                LoggerFactory.Logger.LogDebugInfo($"CharacterPatcher catch hit from default enemy");
                return;
            }
            var maxDamageCustom = zdo.GetFloat(CustomMaxDamageId, minDamageCustom + 2.0f);
            float hitDamage = UnityEngine.Random.Range(minDamageCustom, maxDamageCustom);
            var minElementalCustom = zdo.GetFloat(CustomMinElemDamageId, 0.0f);
            var maxElementalCustom = zdo.GetFloat(CustomMaxElemDamageId, 0.0f);
            float elemDamage = UnityEngine.Random.Range(minElementalCustom, maxElementalCustom);
            // Elemental rolls are ignored when the hit carries no elemental damage. A purely
            // elemental hit takes the larger roll as elemental and zeroes physical, because
            // SetupHitData would drop physical damage anyway.
            if (GetElementalDamage(hit.m_damage) == 0.0f)
                elemDamage = 0.0f;
            else if (GetPhysicalDamage(hit.m_damage) == 0.0f)
            {
                elemDamage = Mathf.Max(hitDamage, elemDamage);
                hitDamage = 0.0f;
            }

            ApplyArmor(player.GetBodyArmor(), hit, hitDamage, elemDamage);
        }

        /// <summary>
        /// Multiplies both parts by ApplyAC(total) / total. For example, base 20, elemental 0 and
        /// armor 10 give 30 / 20 = 1.5, so 30 physical. A zero total keeps coefficient 1.
        /// </summary>
        private static void ApplyArmor(float ac, HitData hit, float baseDamage, float baseElemDamage)
        {
            float armorCoeff = 1.0f;
            float originalTotalDamage = baseElemDamage + baseDamage;
            if (originalTotalDamage > 0)
            {
                armorCoeff = ApplyAC(ac, originalTotalDamage) / originalTotalDamage;
            }
            float damage = baseDamage * armorCoeff;
            float elemDamage = baseElemDamage * armorCoeff;
            SetupHitData(hit, damage, elemDamage);
            LoggerFactory.Logger.LogDebugInfo($"CharacterPatcher catch hit {damage} with armor {ac} for base {baseDamage}. " +
                $"Elem damage {elemDamage} for base {baseElemDamage}");
        }

        /// <summary>
        /// The finally block runs ForgetSource even when ProcessPlayerHit throws. Because this
        /// prefix returns void, the original RPC_Damage still runs afterwards and sees any meteor
        /// attacker already cleared.
        /// </summary>
        public static void Prefix(Character __instance, long sender, HitData hit)
        {
            try
            {
                ProcessPlayerHit(__instance, hit);
            }
            finally
            {
                MeteorAttacks.ForgetSource(hit);
            }
        }

        /// <summary>
        /// Changes only live players outside debug flight, teleport and cutscenes. It also needs a
        /// valid network view and an existing attacker ZDO. Exceptions after the first checks are
        /// logged, which may leave the hit unchanged.
        /// </summary>
        private static void ProcessPlayerHit(Character __instance, HitData hit)
        {
            Character player = __instance;
            if (player == null || !player.IsPlayer() || hit == null)
                return;
            if (player.IsDebugFlying() || player.IsDead() ||
                player.IsTeleporting() || player.InCutscene())
                return;

            try
            {
                if (isNeedTestPatchingLog)
                {
                    isNeedTestPatchingLog = false;
                    LoggerFactory.Logger.LogDebugInfo($"CharacterPatcher ApplyDamage Prefix debug");
                }
                ZNetView m_nview = m_nviewRef(player);
                if (m_nview == null || !m_nview.IsValid())
                    return;
                ZDO attackerzdo = ZDOMan.instance.GetZDO(hit.m_attacker);
                if (attackerzdo == null)
                    return;
                ProcessHit(player, attackerzdo, hit);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.LogError($"CharacterPatcher FixedUpdate Prefix error: {e}");
            }
        }
    }
}
