/*
 * Tags Aoe and Projectile objects created by creatures whose ZDO carries custom damage data, and
 * removes such objects on hit once their owner is gone. The Setup postfixes add the marker. The
 * OnHit prefixes destroy a marked object whose owner is null or has no ZDOID, and then skip the
 * original OnHit.
 */
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Patchers
{
	public class SpawnedAttackMarker : MonoBehaviour
	{
	}

	public static class SpawnedAttacks
	{
		private static bool IsSpawnedCreature(Character owner)
		{
			if (owner == null)
			{
				return false;
			}

			var s_owner = GameProxy.GetZDO(owner);
			// A creature counts as spawned when either custom min damage or player hits min is
			// stored in its ZDO; -1 is the default for an unset key.
			return s_owner != null &&
				(
					s_owner.GetFloat(CharacterRPC_DamagePatcher.CustomMinDamageId, -1f) != -1f ||
					s_owner.GetFloat(CharacterRPC_DamagePatcher.PlayerHitsMinId, -1f) != -1f
				);
		}

		public static void Mark(Component attack, Character owner)
		{
			if (attack != null && attack.GetComponent<SpawnedAttackMarker>() == null && IsSpawnedCreature(owner))
			{
				attack.gameObject.AddComponent<SpawnedAttackMarker>();
			}
		}

		private static bool IsRemoved(Character owner)
		{
			// A null owner, or one with no ZDOID, counts as removed.
			return owner == null || owner.GetZDOID().IsNone();
		}

		public static bool RemoveAttackObject(Component attack, Character owner)
		{
			if (!IsRemoved(owner) || attack == null || attack.GetComponent<SpawnedAttackMarker>() == null)
			{
				return false;
			}

			LoggerFactory.Logger.Log($"SpawnedAttacks remove {attack.name} of the removed creature");
			// Uses ZNetScene.Destroy when a scene exists, otherwise plain Unity destroy.
			if (ZNetScene.instance != null)
			{
				ZNetScene.instance.Destroy(attack.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(attack.gameObject);
			}

			return true;
		}
	}

	[HarmonyPatch(typeof(Aoe), "Setup")]
	public class AoeSetupPatcher
	{
		public static void Postfix(Aoe __instance, Character owner)
		{
			SpawnedAttacks.Mark(__instance, owner);
		}
	}

	[HarmonyPatch(typeof(Projectile), "Setup")]
	public class ProjectileSetupPatcher
	{
		public static void Postfix(Projectile __instance, Character owner)
		{
			SpawnedAttacks.Mark(__instance, owner);
		}
	}

	[HarmonyPatch(typeof(Aoe), "OnHit")]
	public class AoeOnHitPatcher
	{
		public static bool Prefix(Aoe __instance, Character ___m_owner, ref bool __result)
		{
			if (SpawnedAttacks.RemoveAttackObject(__instance, ___m_owner))
			{
				// Skipping the original also forces its bool result to false.
				__result = false;
				return false;
			}

			return true;
		}
	}

	[HarmonyPatch(typeof(Projectile), "OnHit")]
	public class ProjectileOnHitPatcher
	{
		public static bool Prefix(Projectile __instance, Character ___m_owner)
		{
			return !SpawnedAttacks.RemoveAttackObject(__instance, ___m_owner);
		}
	}
}
