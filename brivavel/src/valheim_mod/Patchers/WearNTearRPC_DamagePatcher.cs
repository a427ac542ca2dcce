/*
 * Reduces damage to building pieces from attackers whose ZDO has a non-empty name under
 * GameProxy.PlayerNameSpawnId. Every damage type is scaled by a percentage modifier.
 */
using System;

namespace valheim_mod.Patchers
{
    using HarmonyLib;
    using UnityEngine;

    [HarmonyPatch(typeof(WearNTear))]
    [HarmonyPatch("RPC_Damage")]
    public class WearNTearRPC_DamagePatcher
    {
        /// <summary>
        /// Percent value. ReadSpawnData overwrites it from network packages; at 25, a 100-damage
        /// hit becomes 25.
        /// </summary>
        public static int buildingDamageModifier = 25;

        private static void Prefix(ref HitData hit, Piece ___m_piece)
        {
            if (hit == null)
                return;
            Character attacker = hit.GetAttacker();
            if (attacker == null)
                return;
            ZDO zdo = GameProxy.GetZDO(attacker);
            if (zdo == null)
                return;
            var name = zdo.GetString(GameProxy.PlayerNameSpawnId, "");
            LoggerFactory.Logger.Log($"EnemiesRemover PlayerName {name}");
            // Scaling is skipped only for a piece whose creator id is 0; a missing piece is still
            // scaled.
            bool isPlayerPiece = ___m_piece != null && ___m_piece.GetCreator() == 0;
            if (!string.IsNullOrEmpty(name) && !isPlayerPiece)
            {
                float newDamageModifier = buildingDamageModifier / 100f;
                MultiplyDamage(hit, newDamageModifier);
            }
        }

        private static void MultiplyDamage(HitData hit, float coeff)
        {
            // A negative modifier is clamped to zero, so it wipes the damage instead of inverting
            // it.
            float vCoeff = Math.Max(0, coeff);
            hit.m_damage.m_damage *= vCoeff;
            hit.m_damage.m_blunt *= vCoeff;
            hit.m_damage.m_chop *= vCoeff;
            hit.m_damage.m_fire *= vCoeff;
            hit.m_damage.m_frost *= vCoeff;
            hit.m_damage.m_lightning *= vCoeff;
            hit.m_damage.m_pickaxe *= vCoeff;
            hit.m_damage.m_pierce *= vCoeff;
            hit.m_damage.m_slash *= vCoeff;
            hit.m_damage.m_poison *= vCoeff;
            hit.m_damage.m_spirit *= vCoeff;
        }
    }
}
