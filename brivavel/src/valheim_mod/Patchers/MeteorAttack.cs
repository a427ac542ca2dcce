/*
 * Hooks Aoe and Character so MeteorAttacks can track an explosion's hits: Setup marks the
 * explosion, OnHit brackets its hits with BeginHits and EndHits, and Character.Damage passes each
 * hit to SetAttacker.
 */
using HarmonyLib;

namespace valheim_mod.Patchers
{
	[HarmonyPatch(typeof(Aoe), "OnHit")]
	public class MeteorAoeOnHitPatcher
	{
		public static void Prefix(Aoe __instance)
		{
			MeteorAttacks.BeginHits(__instance);
		}

		public static System.Exception Finalizer(System.Exception __exception)
		{
			// The finalizer runs even when OnHit throws, so EndHits always follows BeginHits.
			MeteorAttacks.EndHits();
			return __exception; // Rethrow original exception if it happened
		}
	}

	[HarmonyPatch(typeof(Aoe), "Setup")]
	public class MeteorAoeSetupPatcher
	{
		public static void Postfix(Aoe __instance)
		{
			MeteorAttacks.MarkExplosion(__instance);
		}
	}

	[HarmonyPatch(typeof(Character), "Damage")]
	public class MeteorCharacterDamagePatcher
	{
		public static void Prefix(HitData hit)
		{
			MeteorAttacks.SetAttacker(hit);
		}
	}
}
