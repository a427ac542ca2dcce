/*
 * Lets the mod mark enemies whose next despawn is skipped. A Harmony prefix on EnemyParent.Despawn
 * checks a shared set. For a marked enemy it drops the mark, sets the spawned timer to its maximum
 * and cancels the original call.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper;

namespace REPO_standalone.Patchers
{
	[HarmonyPatch(typeof(EnemyParent))]
	public static class EnemyParentPatcher
	{
		private static readonly HashSet<Enemy> enemies = new();
		public static void AddEnemy(Enemy enemy)
		{
			if (enemy == null)
				return;
			
			enemies.Add(enemy);
		}

		public static void ClearEnemies()
		{
			enemies.Clear();
		}

		[HarmonyPatch("Despawn")]
		[HarmonyPrefix]
		private static bool Despawn_Prefix(Enemy ___Enemy, float ___SpawnedTimeMax, ref float ___SpawnedTimer)
		{
			if (enemies.Contains(___Enemy)) {
				Utils.logger.LogInfo($"despawn '{___Enemy.name}' patcher");
				enemies.Remove(___Enemy);
				___SpawnedTimer = ___SpawnedTimeMax;
				return false;
			}

			return true;
		}
	}
}
