/*
 * Finds game prefabs by name in the Resources folders for items, removed items and valuables, and
 * caches each find in a name-keyed table of SpawnItem records. LoadAllObjects fills the table in
 * bulk. GetSpawnItem serves cached records and otherwise searches the folders for one name.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using UnityEngine;

namespace REPO_standalone.Services
{
	public class ChaosItemManager
	{
		public static readonly string itemsBasePath = "Items/";
		public static readonly string removedItemsBasePath = "Items/Removed Items/";
		public static readonly string valuablesBasePath = "Valuables/";
		public static readonly string[] valuableCategories =
		{
			"01 Tiny",
			"02 Small",
			"03 Medium",
			"04 Big",
			"05 Wide",
			"06 Tall",
			"07 Very Tall"
		};

		public struct SpawnItem
		{
			public GameObject prefab;
			public string name;
			public string path;
		}

		/// <summary>
		/// Keyed by prefab name only, so a name found in several folders keeps whichever record was
		/// written last.
		/// </summary>
		private readonly Dictionary<string, SpawnItem> prefabs;

		public ChaosItemManager()
		{
			prefabs = new Dictionary<string, SpawnItem>();
		}

		public SpawnItem GetSpawnItem(string name)
		{
			if (prefabs.TryGetValue(name, out var spawn)) {
				if (spawn.prefab != null) {
					return spawn;
				}

				// A cached record whose prefab now compares null is reloaded from its stored path
				// and written back to the table.
				spawn.prefab = Resources.Load<GameObject>(spawn.path);
				prefabs[spawn.name] = spawn;
				return spawn;
			}


			var objToSpawn = TryToFindObject(name);
			// On a miss the result is a default SpawnItem with null fields. It is logged but still
			// returned, so callers must check prefab.
			if (objToSpawn.prefab == null) {
				Utils.logger.LogError($"can't load prefab for '{name}'");
			}
			
			return objToSpawn;
		}

		private void LoadObjects(string basePath)
		{
			var allPrefabs = Resources.LoadAll<GameObject>(basePath);
			foreach (var prefab in allPrefabs) {
				var path = $"{basePath}{prefab.name}";
				prefabs[prefab.name] = new SpawnItem {
					prefab = prefab,
					name = prefab.name,
					path = path
				};
			}
		}

		public void LoadAllObjects()
		{
			try {
				// Each load overwrites records of the same name, so this order decides which
				// folder's record is kept. An exception stops the remaining folders and is only
				// logged.
				LoadObjects(removedItemsBasePath);
				LoadObjects(itemsBasePath);

				LoadObjects(valuablesBasePath);
				foreach (var category in valuableCategories) {
					LoadObjects($"{valuablesBasePath}{category}/");
				}
			} catch (Exception e) {
				Utils.logger.LogError($"ChaosItemManager->LoadAllObjects {e}");
			}
		}

		private SpawnItem LoadObjectWithFilter(string basePath, string targetName)
		{
			var allPrefabs = Resources.LoadAll<GameObject>(basePath);
			foreach (var prefab in allPrefabs) {
				if (targetName != prefab.name) continue;

				var path = $"{basePath}{prefab.name}";
				var item = new SpawnItem {
					prefab = prefab,
					name = prefab.name,
					path = path
				};
				prefabs[prefab.name] = item;
				return item;
			}

			return new SpawnItem();
		}

		private SpawnItem TryToFindObject(string targetName)
		{
			// The first match wins, searching the category folders, then Valuables/, then Items/,
			// then Removed Items/.
			foreach (var category in valuableCategories) {
				var spawnItem = LoadObjectWithFilter($"{valuablesBasePath}{category}/", targetName);
				if (spawnItem.prefab != null) {
					return spawnItem;
				}
			}

			var prefab = LoadObjectWithFilter(valuablesBasePath, targetName);
			if (prefab.prefab != null) {
				return prefab;
			}

			prefab = LoadObjectWithFilter(itemsBasePath, targetName);
			if (prefab.prefab != null) {
				return prefab;
			}
			
			return LoadObjectWithFilter(removedItemsBasePath, targetName);
		}
	}
}
