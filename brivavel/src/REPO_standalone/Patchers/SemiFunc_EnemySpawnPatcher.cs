/*
 * Intercepts SemiFunc.EnemySpawn for enemies marked in a set. A marked enemy skips the original
 * spawn and the call returns true. The mod's enemy spawner is then told the spawn finished.
 */
using System.Collections.Generic;
using HarmonyLib;
using ModHelper;
using REPO_standalone.Services;

namespace REPO_standalone.Patchers
{
	[HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.EnemySpawn))]
	public class SemiFunc_EnemySpawnPatcher
	{
		private static readonly HashSet<Enemy> enemiesToBlockInGameSpawn = new();

		public static void AddEnemyToBlockInGameSpawn(Enemy enemy)
		{
			if (enemy == null)
				return;

			enemiesToBlockInGameSpawn.Add(enemy);
		}

		public static void ClearBlockEnemies()
		{
			enemiesToBlockInGameSpawn.Clear();
		}
		
		private static bool Prefix(ref bool __result, Enemy enemy)
		{
			if (enemiesToBlockInGameSpawn.Contains(enemy)) {
				Utils.logger.LogInfo($"semi spawn '{enemy.name}' patcher");
				ServiceProvider.inst.enemySpawner.RegisterSpawnedEnemyFinished(enemy);
				// The mark is removed, so the next call for the same enemy runs the game's spawn
				// normally.
				enemiesToBlockInGameSpawn.Remove(enemy);
				__result = true;
				return false;
			}
			return true;
		}
	}
}
