/*
 * Marks hits and explosions from meteor projectiles so the player-damage patch can read damage
 * settings from the meteor's ZDO. A prefix and a finalizer on Projectile.OnHit bracket each impact
 * by setting and clearing a shared current source. While it is set, SetAttacker fills an empty
 * attacker with that source, and MarkExplosion copies its settings onto explosion ZDOs.
 * CharacterRPC_DamagePatcher calls ForgetSource to remove a meteor attacker again.
 */
namespace valheim_mod.Patchers
{
    using System;
    using Commands;
    using HarmonyLib;

    public static class MeteorAttacks
    {
        /// <summary>
        /// Static, so only one impact is tracked at a time; None means no meteor impact is in
        /// progress.
        /// </summary>
        private static ZDOID currentSource = ZDOID.None;
        private static readonly string[] damageKeys =
        {
            CharacterRPC_DamagePatcher.CustomMinDamageId,
            CharacterRPC_DamagePatcher.CustomMaxDamageId,
            CharacterRPC_DamagePatcher.CustomMinElemDamageId,
            CharacterRPC_DamagePatcher.CustomMaxElemDamageId
        };

        public static bool IsMeteorSource(ZDO zdo)
        {
            return zdo != null && zdo.GetBool(MeteorSpawner.MeteorSourceId, false);
        }

        public static void BeginHits(UnityEngine.Component attack)
        {
            if (attack == null)
                return;
            ZDO zdo = GameProxy.GetZDO(attack.gameObject);
            currentSource = IsMeteorSource(zdo) ? zdo.m_uid : ZDOID.None;
        }

        public static void EndHits()
        {
            currentSource = ZDOID.None;
        }

        /// <summary>
        /// Fills the attacker only when a meteor impact is in progress and the hit has no attacker
        /// yet.
        /// </summary>
        public static void SetAttacker(HitData hit)
        {
            if (hit != null && !currentSource.IsNone() && hit.m_attacker.IsNone())
                hit.m_attacker = currentSource;
        }

        public static void ForgetSource(HitData hit)
        {
            if (hit != null && !hit.m_attacker.IsNone() &&
                IsMeteorSource(ZDOMan.instance.GetZDO(hit.m_attacker)))
                hit.m_attacker = ZDOID.None;
        }

        /// <summary>
        /// Copies the meteor flag and the four damage keys onto the explosion's ZDO. Min damage
        /// defaults to -1, so an unset value still reaches ProcessHit's no-change path.
        /// </summary>
        public static void MarkExplosion(Aoe aoe)
        {
            if (aoe == null || currentSource.IsNone())
                return;

            ZDO sourceZdo = ZDOMan.instance.GetZDO(currentSource);
            ZDO explosionZdo = GameProxy.GetZDO(aoe.gameObject);
            if (sourceZdo == null || explosionZdo == null)
                return;

            explosionZdo.Set(MeteorSpawner.MeteorSourceId, true);
            foreach (string key in damageKeys)
                explosionZdo.Set(key, sourceZdo.GetFloat(key, key == CharacterRPC_DamagePatcher.CustomMinDamageId
                    ? -1f : 0f));
        }
    }

    [HarmonyPatch(typeof(Projectile), "OnHit")]
    public class MeteorProjectileOnHitPatcher
    {
        public static void Prefix(Projectile __instance)
        {
            MeteorAttacks.BeginHits(__instance);
        }

        /// <summary>
        /// A Harmony finalizer runs whether or not OnHit throws, so the source is cleared after
        /// every impact. Returning the exception unchanged rethrows it.
        /// </summary>
        public static Exception Finalizer(Exception __exception)
        {
            MeteorAttacks.EndHits();
            return __exception;
        }
    }
}
