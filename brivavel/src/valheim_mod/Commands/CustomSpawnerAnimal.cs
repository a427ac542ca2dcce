/*
 * Spawns a given number of copies of one named prefab around players, either locally or by
 * broadcasting a spawn package through a routed RPC when the all-players setting is on. Execute
 * reads positional args and picks the path. SpawnObjects spawns around every target player using
 * local settings, while RPC_SpawnObjects spawns around the current player using the values carried
 * in NetworkSpawnData. Both pass each instance through SpawnSingleObject and CustomSpawner's
 * level, drop, hit point, name and damage steps; ProcessDropItems and SpawnSingleObject are also
 * used by DaSpawner.
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod.Commands
{
	public class CustomSpawnerAnimal : IConsoleCommandWithData
	{
		public virtual string Id
		{
			get { return "custom_spawn_animal"; }
		}

		public virtual bool Execute(IEnumerable<string> args)
		{
			// Always fails; only the overload with event data spawns.
			return false;
		}

		public virtual bool Execute(IEnumerable<string> args, IEventsData data)
		{
			// Positional args with defaults: name, count 1, level 0, drop true, hit percent 1,
			// then damage ranges from the remaining args. Execute does not range-check them
			// itself; IsValidSpawnCommandArgs does.
			var reader = args?.GetEnumerator();
			string name = CommandsArgsReader.ReadString(reader, "");
			int count = CommandsArgsReader.ReadInt(reader, 1);
			int level = CommandsArgsReader.ReadInt(reader, 0);
			bool enableDrop = CommandsArgsReader.ReadBool(reader, true);
			float hitsPercent = CommandsArgsReader.ReadFloat(reader, 1);
			var damageRanges = new DamageRanges();
			damageRanges.ReadFromArgs(reader);

			var settings = InteractiveMod.Settings;
			if (settings.isAllPlayers)
			{
				ZRoutedRpc.instance.InvokeRoutedRPC(
					0L,
					"bft_CustomSpawnerAnimal",
					new object[] { CustomSpawner.GenerateSpawnPackage(name, count, level, hitsPercent, enableDrop, damageRanges, data) });
			}
			else
			{
				SpawnObjects(
					name,
					count,
					level,
					hitsPercent,
					damageRanges,
					enableDrop,
					data);
			}

			return true;
		}

		public static bool IsValidSpawnCommandArgs(IEnumerable<string> args)
		{
			var reader = args.GetEnumerator();
			// Checks args in the same order Execute reads them: the prefab must exist in a loaded
			// ZNetScene, then count 1 to 20, level 0 to 3, a bool, hit percent 0 to 50 and damage
			// ranges; && stops at the first failure.
			return CommandsValidator.IsValidString(
				reader,
				name => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(name),
				false) &&
				CommandsValidator.IsValidInt(reader, 1, 20) &&
				CommandsValidator.IsValidInt(reader, 0, 3) &&
				CommandsValidator.IsValidBool(reader) &&
				CommandsValidator.IsValidFloat(reader, 0, 50) &&
				DamageRanges.IsValidDamage(reader);
		}

		public bool IsValidCommandArgs(IEnumerable<string> args)
		{
			return IsValidSpawnCommandArgs(args);
		}

		public static void ProcessDropItems(GameObject obj, bool enableDrop)
		{
			// Only the first CharacterDrop in the object or its children is touched; an object
			// without one keeps its drops.
			var dropItems = obj.GetComponentInChildren<CharacterDrop>();
			if (dropItems != null)
			{
				if (enableDrop)
				{
					LoggerFactory.Logger.LogDebugInfo("drop items fixed");
					dropItems.SetDropsEnabled(true);
				}
				else
				{
					LoggerFactory.Logger.LogDebugInfo("drop items fixed");
					dropItems.SetDropsEnabled(false);
					// Disabling also swaps in an empty drop table, so nothing drops even if drops
					// are re-enabled on this instance.
					dropItems.m_drops = new List<CharacterDrop.Drop>();
				}
			}
		}

		public static GameObject SpawnSingleObject(GameObject prefab, Vector3 pos)
		{
			// Created with identity rotation; callers that need it to face the player call
			// MathUtility.LookAt afterwards.
			var spawnedPrefab = GameObject.Instantiate(prefab, pos, Quaternion.identity);
			CustomSpawner.ProcessDurability(spawnedPrefab);
			CustomSpawner.ProcessQuality(spawnedPrefab, 1);
			return spawnedPrefab;
		}

		public static void SpawnObjects(
			string name,
			int count,
			int level,
			float hitsPercent,
			DamageRanges damage,
			bool enableDrop,
			IEventsData data,
			string fxSpawnName = "vfx_spawn_small",
			Func<Player, Vector3> customPos = null)
		{
			var prefab = ZNetScene.instance.GetPrefab(name);
			if (prefab == null)
			{
				LoggerFactory.LogWithUI("Missing object " + name);
				return;
			}

			var fxSpawn = ZNetScene.instance.GetPrefab(fxSpawnName);
			if (fxSpawn == null)
			{
				LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
			}

			// Count applies per target player, so count 3 with two target players gives six
			// spawns.
			foreach (var player in GameProxy.TargetPlayers)
			{
				var playerTransform = player.transform;

				for (int i = 0; i < count; i++)
				{
					try
					{
						// When given, customPos replaces the default half-sphere point at distance
						// 6.5; the creature goes one unit above the point and the effect at it.
						Vector3 pointAtHalfOfSphere = customPos == null
							? CustomSpawner.GetPointAtHalfOfSphere(playerTransform.position, playerTransform.forward, 6.5f)
							: customPos.Invoke(player);
						var spawnedObject = SpawnSingleObject(prefab, pointAtHalfOfSphere + Vector3.up);
						MathUtility.LookAt(spawnedObject.transform, player.transform);

						CustomSpawner.ProcessLevel(spawnedObject, level);

						if (fxSpawn != null)
						{
							SpawnSingleObject(fxSpawn, pointAtHalfOfSphere);
						}

						ProcessDropItems(spawnedObject, enableDrop);
						// Hit points and damage use this machine's settings modifiers.
						CustomSpawner.ProcessHitPoints(spawnedObject, hitsPercent, InteractiveMod.Settings.hitpointsModifier);

						if (data != null && data.Username != null)
						{
							CustomSpawner.ProcessEnemyName(spawnedObject, data.Username, player);
						}

						CustomSpawner.ProcessEnemyDamage(spawnedObject, damage, InteractiveMod.Settings.spawnDamageModifier);
					}
					catch (Exception ex)
					{
						// Failures are caught per instance, and the loop continues with the next
						// index.
						LoggerFactory.Logger.Log($"SpawnObjects spawn {name} index {i} error: {ex}");
					}
				}
			}
		}

		public static void RPC_SpawnObjects(
			NetworkSpawnData data,
			string fxSpawnName = "vfx_spawn_small",
			Func<Player, Vector3> customPos = null)
		{
			// Receiving side of the broadcast package: level, drop, hit and damage values come
			// from data, not local settings, and spawns are placed around the current player only.
			if (data == null)
			{
				LoggerFactory.Logger.Log("RPC_SpawnObjects NetworkSpawnData is null");
				return;
			}

			var obj = ZNetScene.instance.GetPrefab(data.argName);
			if (obj == null)
			{
				LoggerFactory.LogWithUI("Missing object " + data.argName);
				return;
			}

			var fxSpawn = ZNetScene.instance.GetPrefab(fxSpawnName);
			if (fxSpawn == null)
			{
				LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
			}

			var player = GameProxy.CurrentPlayer;
			var playerTransform = player.transform;
			for (int i = 0; i < data.argCount; i++)
			{
				try
				{
					Vector3 pointAtHalfOfSphere = customPos == null
						? CustomSpawner.GetPointAtHalfOfSphere(playerTransform.position, playerTransform.forward, 6.5f)
						: customPos.Invoke(player);
					var spawnedObject = SpawnSingleObject(obj, pointAtHalfOfSphere + Vector3.up);
					MathUtility.LookAt(spawnedObject.transform, player.transform);

					CustomSpawner.ProcessLevel(spawnedObject, data.argLevel);

					if (fxSpawn != null)
					{
						SpawnSingleObject(fxSpawn, pointAtHalfOfSphere);
					}

					ProcessDropItems(spawnedObject, data.isSpawnsHaveDrop);
					CustomSpawner.ProcessHitPoints(
						spawnedObject,
						data.argHitsPercent,
						data.hitpointsModifier);

					if (data.username != null)
					{
						CustomSpawner.ProcessEnemyName(spawnedObject, data.username, player);
					}

					// Damage ranges are rebuilt from the package's flat fields.
					var damage = new DamageRanges
					{
						MaxElementalDamage = data.argMaxElementalDamage,
						MaxPhysicalDamage = data.argMaxPhysicalDamage,
						MinElementalDamage = data.argMinElementalDamage,
						MinPhysicalDamage = data.argMinPhysicalDamage
					};

					CustomSpawner.ProcessEnemyDamage(spawnedObject, damage, data.spawnDamageModifier);
				}
				catch (Exception ex)
				{
					LoggerFactory.Logger.Log($"SpawnObjects spawn {data.argName} index {i} error: {ex}");
				}
			}
		}
	}
}
