/*
 * Spawns game enemies on demand by name and keeps the spawned ones in the level. Prefabs are
 * loaded from Resources under "Enemies/Enemy - <name>" and cached. A spawn creates the object
 * locally in single-player mode or as a Photon room object otherwise, marks it as set up, adds it
 * to the level's enemy bookkeeping and registers it with the spawn patchers. Enemies passed to
 * RegisterSpawnedEnemyFinished are tracked, and OnUpdate pushes their despawn timer back to 60
 * every half second. InteractiveMod calls OnUpdate only while a level is active and clears the
 * tracked list on level and menu changes.
 */
using HarmonyLib;
using ModHelper;
using Photon.Pun;
using REPO_standalone.Patchers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace REPO_standalone.Services
{
    public class ChaosEnemySpawner
    {
        /// <summary>
        /// A name "Foo" maps to the resource path "Enemies/Enemy - Foo", which is used both for
        /// Resources.Load and for the Photon spawn.
        /// </summary>
        private const string BASE_ENEMY_PATH = "Enemies/Enemy - ";
        public struct EnemyData
        {
            public GameObject prefab;
            public string name;
            public string path;
        }

        /// <summary>
        /// Cache keyed by the name the caller gave; an entry with a null prefab is loaded again on
        /// the next request.
        /// </summary>
        private readonly Dictionary<string, EnemyData> enemyPrefabs = new Dictionary<string, EnemyData>();
        private readonly List<EnemyParent> spawnedEnemies = new List<EnemyParent>();

        /// <summary>
        /// Grows by one per spawned enemy and makes each spawned object's name unique.
        /// </summary>
        private int spawnedCount;
        private float spawnsCheckInSec;

        /// <summary>
        /// Defers the lookup by one frame with a coroutine on the enemy itself, then stores its
        /// EnemyParent. If the enemy is destroyed first, the coroutine stops and nothing is added.
        /// </summary>
        public void RegisterSpawnedEnemyFinished(Enemy enemy)
        {
            CoroutineUtils.StartCoroutine(enemy, 0f, () =>
            {
                EnemyParent enemyParent = enemy.GetComponentInParent<EnemyParent>();
                if (enemyParent == null)
                {
                    Utils.logger.LogWarning("EnemyParent null. Fix despawning is skipped");
                    return;
                }
                spawnedEnemies.Add(enemyParent);
            });
        }

        public void ClearSpawnedEnemies()
        {
            spawnedEnemies.Clear();
        }

        /// <summary>
        /// Throttled by a countdown: at 60 frames per second (dt about 0.0167), the list is checked
        /// roughly every 30 frames.
        /// </summary>
        public void OnUpdate(float dtInSec)
        {
            spawnsCheckInSec -= dtInSec;
            if (spawnsCheckInSec > 0)
                return;

            spawnsCheckInSec = 0.5f;
            foreach (EnemyParent enemyParent in spawnedEnemies)
            {
                // Destroyed Unity objects compare equal to null; such entries are skipped but stay
                // in the list until ClearSpawnedEnemies.
                if (enemyParent == null)
                    continue;

                // Only a running timer (above zero) is reset to 60; an enemy whose timer is 0 is
                // left alone.
                if (enemyParent.DespawnedTimer > 0)
                    enemyParent.DespawnedTimer = 60;
            }
        }

        public Enemy SpawnEnemy(string enemyName, Vector3 spawnPoint)
        {
            if (string.IsNullOrEmpty(enemyName))
            {
                Utils.logger.LogError("SpawnEnemy invalid name");
                return null;
            }

            EnemyData enemyData = GetEnemyPrefab(enemyName);

            GameObject enemyPrefab = enemyData.prefab;
            if (enemyPrefab == null)
            {
                Utils.logger.LogError($"SpawnEnemy can't find enemy prefab: path '{enemyData.path}', name '{enemyName}'");
                return null;
            }

            if (RunManager.instance == null)
            {
                Utils.logger.LogError("error: SpawnEnemy RunManager.instance is null");
                return null;
            }

            // The spawn is wrapped in the RunManager's start and end calls. The end call is made
            // whether or not the spawn produced an Enemy.
            RunManager.instance.EnemiesSpawnedRemoveStart();

            Enemy spawnedEnemy = LevelGeneratorEnemySpawn(enemyPrefab, enemyData.path, spawnPoint);
            if (spawnedEnemy == null)
                Utils.logger.LogWarning("ChaosEnemySpawner->SpawnEnemy Enemy component is null");
            else
            {
                spawnedEnemy.name = $"Chaos Tricks custom mob [{enemyName}] [{spawnedCount++}]";

                // Tells the new enemy about each current player by photon view ID.
                foreach (var player in GameUtils.Players)
                    spawnedEnemy.PlayerAdded(player.photonView.ViewID);
            }

            SemiFunc_EnemySpawnPatcher.AddEnemyToBlockInGameSpawn(spawnedEnemy);
            EnemyParentPatcher.AddEnemy(spawnedEnemy);
            RunManager.instance.EnemiesSpawnedRemoveEnd();
            return spawnedEnemy;
        }

        /// <summary>
        /// gameMode 0 instantiates the cached prefab directly. Any other mode instantiates by
        /// resource path through Photon, which is why the path is kept with the prefab. The private
        /// SetupDone flag and the level's EnemiesSpawnTarget are changed through Harmony's
        /// Traverse. Returns the first Enemy found under the spawned object, which can be null.
        /// </summary>
        private Enemy LevelGeneratorEnemySpawn(GameObject prefab, string path, Vector3 position)
        {
            GameObject spawnedObj;
            if (GameManager.instance.gameMode == 0)
                spawnedObj = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            else
            {
                spawnedObj = PhotonNetwork.InstantiateRoomObject(path, position, Quaternion.identity, 0, null);
            }

            if (spawnedObj == null)
            {
                Utils.logger.LogError("LevelGeneratorEnemySpawn spawned enemy is null");
                return null;
            }

            EnemyParent enemyParent = spawnedObj.GetComponent<EnemyParent>();
            if (enemyParent)
            {
                Traverse.Create(enemyParent).Field<bool>("SetupDone").Value = true;
                Enemy firstEnemy = spawnedObj.GetComponentInChildren<Enemy>();

                if (firstEnemy != null)
                {
                    firstEnemy.EnemyTeleported(position);
                    // The spawn target and the first spawn point are updated only when an Enemy
                    // child exists.
                    Traverse.Create(LevelGenerator.Instance).Field<int>("EnemiesSpawnTarget").Value++;
                    EnemyDirector.instance.FirstSpawnPointAdd(enemyParent);
                }
                return firstEnemy;
            }
            else
            {
                Utils.logger.LogWarning($"LevelGeneratorEnemySpawn can't find EnemyParent component for '{path}'");
                return null;
            }
        }

        /// <summary>
        /// Returns the cached entry only when its prefab is loaded; otherwise it loads again and
        /// caches the result, even a null prefab, with the path still filled in for error messages.
        /// </summary>
        private EnemyData GetEnemyPrefab(string name)
        {
            if (enemyPrefabs.TryGetValue(name, out EnemyData enemyPrefab) && enemyPrefab.prefab != null)
                return enemyPrefab;

            string fullPath = GetEnemyPath(name);
            EnemyData enemyData = new EnemyData
            {
                name = name,
                path = fullPath,
                prefab = Resources.Load<GameObject>(fullPath)
            };
            enemyPrefabs[name] = enemyData;

            return enemyData;
        }

        private string GetEnemyPath(string name)
        {
            return BASE_ENEMY_PATH + name;
        }
    }
}
