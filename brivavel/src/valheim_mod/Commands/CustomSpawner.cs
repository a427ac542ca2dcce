/*
 * Queues spawn commands and later spawns creatures near the player, with health and damage scaled
 * to the player's armor and weapon. Execute checks that its args hold a single creature entry. It
 * then appends those args to a static pending group keyed by event data and spawn mode, so
 * repeated commands from one event merge. SpawnPending drains the queue and joins each group's
 * args into one string. That string is either sent to all players through a routed RPC or parsed
 * again locally by SpawnObjects, where ReadEntries resolves prefabs and stats,
 * DifficultyAdjustment builds spawn templates and each unit is placed and given hit points and
 * damage data.
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using valheim_mod.Patchers;

namespace valheim_mod.Commands
{
	public class DaSpawner : IConsoleCommandWithData
	{
		/// <summary>
		/// Used by ReadEntries to re-split the space-joined group string; empty pieces are dropped,
		/// so double spaces between args do no harm.
		/// </summary>
		private static readonly char[] separators = new char[] { ' ' };
		/// <summary>
		/// Shared by every DaSpawner instance; groups stay here from Execute until the next
		/// SpawnPending.
		/// </summary>
		private static readonly List<PendingSpawn> pendingSpawns = new List<PendingSpawn>();
		/// <summary>
		/// Fixed 1 to 1 physical damage, given to units whose IsScaled is false.
		/// </summary>
		private static readonly DamageRanges harmlessDamage = new DamageRanges
		{
			MinPhysicalDamage = 1,
			MaxPhysicalDamage = 1,
		};
		private readonly DaSpawnMode mode;

		public virtual string Id { get; }

		public DaSpawner(string cmdID, DaSpawnMode mode)
		{
			Id = cmdID;
			this.mode = mode;
		}

		public virtual bool Execute(IEnumerable<string> args)
		{
			// Always fails: only the overload with event data queues spawns.
			return false;
		}

		public virtual bool Execute(IEnumerable<string> args, IEventsData data)
		{
			if (!TryParseCreature(args, out var _, out var err))
			{
				LoggerFactory.LogWithUI("Wrong " + Id + " args: " + err);
				return false;
			}

			// Matching data by reference together with mode means one event gets a separate group
			// per spawn mode, and different events never share a group.
			var pendingSpawn = pendingSpawns.Find(item => item.data == data && item.mode == mode);
			if (pendingSpawn == null)
			{
				pendingSpawn = new PendingSpawn { data = data, mode = mode };
				pendingSpawns.Add(pendingSpawn);
			}

			// Args are appended, not replaced, so commands with args A and then B for the same
			// event and mode give one group whose joined string is "A B".
			pendingSpawn.args.AddRange(args);
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			// Rejects args that do not parse to exactly one entry, then requires the prefab to
			// exist; with no ZNetScene yet, the args count as invalid.
			if (!TryParseCreature(args, out var creatureName, out var err))
			{
				LoggerFactory.Logger.LogDebugError("wrong creature args: " + err);
				return false;
			}

			if (ZNetScene.instance == null || !ZNetScene.instance.GetPrefab(creatureName.Name))
			{
				LoggerFactory.Logger.LogDebugError("wrong string value " + creatureName.Name);
				return false;
			}

			return true;
		}

		public static void SpawnPending()
		{
			if (pendingSpawns.Count == 0)
			{
				return;
			}

			// Snapshot, then clear before spawning, so anything queued during spawning waits for
			// the next call instead of changing the list being looped over.
			var spawns = pendingSpawns.ToArray();
			pendingSpawns.Clear();

			foreach (var spawn in spawns)
			{
				// Each group is isolated so one failing group does not stop the rest; a failed
				// group is logged and dropped, not requeued.
				try
				{
					SpawnGroup(spawn);
				}
				catch (Exception ex)
				{
					LoggerFactory.Logger.Log($"DaSpawner group error: {ex}");
				}
			}
		}

		private static void SpawnGroup(PendingSpawn spawn)
		{
			var creatures = string.Join(" ", spawn.args);
			var settings = InteractiveMod.Settings;
			// Animal groups always keep drops; other modes follow the isSpawnsHaveDrop setting.
			bool enableSpawnDrop = spawn.mode == DaSpawnMode.Animals || settings.isSpawnsHaveDrop;

			// In all-players mode the package carries count 1, level 0, hit percent 1 and empty
			// damage ranges, with the creature list travelling as the joined string.
			if (settings.isAllPlayers)
			{
				ZRoutedRpc.instance.InvokeRoutedRPC(
					0L,
					GetRpcName(spawn.mode),
					new object[] {
						CustomSpawner.GenerateSpawnPackage(
							creatures,
							1,
							0,
							1f,
							enableSpawnDrop,
							new DamageRanges(),
							spawn.data)
					});
			}
			else
			{
				// The local path uses this machine's hit point and damage modifiers; a null data
				// gives a null username, so no name is applied.
				SpawnObjects(
					creatures,
					spawn.mode,
					enableSpawnDrop,
					settings.hitpointsModifier,
					settings.spawnDamageModifier,
					spawn.data?.Username);
			}
		}

		private class PendingSpawn
		{
			public IEventsData data;
			public DaSpawnMode mode;
			public readonly List<string> args = new List<string>();
		}

		private static bool TryParseCreature(IEnumerable<string> args, out DaSpawnEntry entry, out string error)
		{
			entry = null;
			if (!DifficultyAdjustment.TryParseEntries(args, out var entries, out error))
			{
				return false;
			}

			if (entries.Count != 1)
			{
				// More than one parsed entry is rejected, and the error names the second one.
				error = "only one creature per command, unexpected " + entries[1].Name;
				return false;
			}

			entry = entries[0];
			return true;
		}

		/// <summary>
		/// Routed RPCs are matched by this string on both sides; any mode other than Water and
		/// Animals shares the default name.
		/// </summary>
		public static string GetRpcName(DaSpawnMode mode)
		{
			switch (mode)
			{
				case DaSpawnMode.Water: return "telvidex_DaSpawnerWater";
				case DaSpawnMode.Animals: return "telvidex_DaSpawnerAnimal";
				default: return "telvidex_DaSpawner";
			}
		}

		/// <summary>
		/// Parses the space-separated creature string and, as a side effect, fills prefabs by entry
		/// name, which SpawnObjects later indexes by unit name. An entry whose prefab is missing is
		/// logged and skipped, and a parse failure returns an empty list, so nothing spawns.
		/// </summary>
		private static List<DaSpawnEntry> ReadEntries(string creatures, Dictionary<string, GameObject> prefabs)
		{
			if (!DifficultyAdjustment.TryParseEntries(creatures.Split(separators, StringSplitOptions.RemoveEmptyEntries),
					out var entries,
					out var parseErr))
			{
				LoggerFactory.LogWithUI("Wrong spawn args: " + parseErr);
				return new List<DaSpawnEntry>();
			}

			var result = new List<DaSpawnEntry>();
			foreach (var entry in entries)
			{
				var prefab = ZNetScene.instance.GetPrefab(entry.Name);
				if (prefab == null)
				{
					LoggerFactory.LogWithUI("Missing object " + entry.Name);
					continue;
				}

				// Base health, passivity and physical modifier are read from the prefab and feed
				// DifficultyAdjustment.GetSpawnTemplates.
				entry.BaseHealth = MobStats.GetBaseHealth(prefab);
				entry.IsPassive = MobStats.IsPassive(prefab);
				entry.PhysicalModifier = MobStats.GetPhysicalModifier(prefab);
				prefabs[entry.Name] = prefab;
				result.Add(entry);
			}

			return result;
		}

		public static void SpawnObjects(
			string creatures,
			DaSpawnMode mode,
			bool enableDrop,
			int hitpointsModifier,
			int spawnDamageModifier,
			string username,
			string fxSpawnName = "vfx_spawn_small")
		{
			var player = GameProxy.CurrentPlayer;
			// Spawns only around the local player; with no player, nothing is parsed or spawned.
			if (player == null)
			{
				LoggerFactory.Logger.Log("DaSpawner player is null");
				return;
			}

			var prefabs = new Dictionary<string, GameObject>();
			var entries = ReadEntries(creatures, prefabs);

			var fxSpawn = ZNetScene.instance.GetPrefab(fxSpawnName);
			// A missing effect prefab only skips the effect; the creatures still spawn.
			if (fxSpawn == null)
			{
				LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
			}

			float armor = GameProxy.GetArmor(player);
			bool isAnimal = mode == DaSpawnMode.Animals;
			var weaponReference = PlayerWeapon.GetReference(player, armor);
			// Templates come from the player's armor and average weapon hit, so the same command
			// yields different units for differently equipped players.
			var spawnList = DifficultyAdjustment.GetSpawnTemplates(entries, armor, weaponReference.AverageHit, isAnimal);

			var playerTransform = player.transform;
			foreach (var unit in spawnList)
			{
				// Errors are caught per unit, so one bad spawn does not stop the remaining units.
				try
				{
					// Water mode asks WaterEnemiesSpawner for a point with 30 as the argument, and
					// other modes use GetPointAtHalfOfSphere with 6.5; the creature appears one
					// unit above that point and the effect at it.
					Vector3 pointAtHalfOfSphere = mode == DaSpawnMode.Water
						? WaterEnemiesSpawner.GetPointAtWater(playerTransform.position, playerTransform.forward, 30)
						: CustomSpawner.GetPointAtHalfOfSphere(playerTransform.position, playerTransform.forward, 6.5f);
					var spawnedObject = mode == DaSpawnMode.Animals
						? CustomSpawnerAnimal.SpawnSingleObject(prefabs[unit.Name], pointAtHalfOfSphere + Vector3.up)
						: CustomSpawner.SpawnSingleObject(prefabs[unit.Name], pointAtHalfOfSphere + Vector3.up);
					MathUtility.LookAt(spawnedObject.transform, player.transform);

					if (fxSpawn != null)
					{
						CustomSpawner.SpawnSingleObject(fxSpawn, pointAtHalfOfSphere);
					}

					CustomSpawner.ProcessDropItems(spawnedObject, enableDrop);

					// Scaled units get absolute health and the per-player hit range stored in
					// their ZDO; unscaled units get multiplier 1 health and the harmless 1 to 1
					// damage.
					if (unit.IsScaled)
					{
						ProcessAbsoluteHitPoints(spawnedObject, unit.Health, hitpointsModifier);
						ProcessPlayerHits(spawnedObject, unit, spawnDamageModifier);
					}
					else
					{
						CustomSpawner.ProcessHitPoints(spawnedObject, 1, hitpointsModifier);
						CustomSpawner.ProcessEnemyDamage(spawnedObject, harmlessDamage, spawnDamageModifier);
					}

					if (username != null)
					{
						CustomSpawner.ProcessEnemyName(spawnedObject, username, player);
					}
				}
				catch (Exception ex)
				{
					LoggerFactory.Logger.Log($"DaSpawner spawn {unit.Name} error: {ex}");
				}
			}
		}

		/// <summary>
		/// Stores the min and max player hits, and the damage modifier as a fraction (150 becomes
		/// 1.5), under keys defined by CharacterRPC_DamagePatcher; without a ZDO the unit gets none
		/// of this data.
		/// </summary>
		private static void ProcessPlayerHits(GameObject obj, DaSpawnUnit unit, int spawnDamageModifier)
		{
			var zdo = GameProxy.GetZDO(obj);
			if (zdo == null)
			{
				LoggerFactory.Logger.Log($"DaSpawner {unit.Name} has no network data for damage");
				return;
			}

			zdo.Set(CharacterRPC_DamagePatcher.PlayerHitsMinId, unit.MinPlayerHits);
			zdo.Set(CharacterRPC_DamagePatcher.PlayerHitsMaxId, unit.MaxPlayerHits);
			zdo.Set(CharacterRPC_DamagePatcher.DamageModifierId, spawnDamageModifier / 100f);
		}

		/// <summary>
		/// Direct HP control. Uses SetMaxHealth-SetHealth order to keep current state valid.
		/// </summary>
		public static void ProcessAbsoluteHitPoints(GameObject obj, float health, int hitpointsModifier)
		{
			try
			{
				// Only the first Character in the object or its children is changed; an object
				// without one is left as it is.
				var character = obj.GetComponentInChildren<Character>();
				if (character != null)
				{
					// The modifier is a percentage: health 200 with modifier 150 gives 200 × 1.5 =
					// 300 for both max and current health.
					float hitsPercent = hitpointsModifier / 100f;
					float newHealth = health * hitsPercent;
					character.SetMaxHealth(newHealth);
					character.SetHealth(newHealth);

					if (GameProxy.IsDebugMode())
					{
						var message = $"ProcessAbsoluteHitPoints for spawn: name {character.m_name}";
						var message1 = $"level {character.GetLevel()}, new max hp {newHealth}, multiplier HP {hitsPercent}";
						LoggerFactory.Logger.LogDebugInfo($"{message}, {message1}");
					}
				}
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"ProcessAbsoluteHitPoints: {ex}");
			}
		}
	}

	/// <summary>
	/// Debug-only command that sets GameProxy.debugArmor from its first argument, or to -1 when
	/// none is given; validation accepts values from -1 to 1000.
	/// </summary>
	public class DaSpawnerDebugArmor : IConsoleCommand
	{
		public virtual string Id
		{
			get { return "da_spawn_debug_armor"; }
		}

		public virtual bool Execute(IEnumerable<string> args)
		{
			if (!GameProxy.IsDebugMode())
			{
				LoggerFactory.Logger.Log(Id + " works only in the debug mode");
				return false;
			}

			var reader = args?.GetEnumerator();
			GameProxy.debugArmor = CommandsArgsReader.ReadFloat(reader, -1);
			LoggerFactory.Logger.Log($"{Id} armor is set to {GameProxy.debugArmor}");
			return true;
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			var reader = args?.GetEnumerator();
			return CommandsValidator.IsValidFloat(reader, -1, 1000);
		}
	}
}
