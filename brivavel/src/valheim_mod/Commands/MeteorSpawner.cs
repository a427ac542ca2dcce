/*
 * Spawns projectile "meteors" that start at a random point above a player and fly toward a target,
 * and holds the helpers that the rain commands reuse. Every spawn goes through
 * GameProxy.SpawnProjectile and then GameProxy.SetupProjectilePhysics. SetupMeteorProjectile then
 * sets the on-hit prefab and area of effect, marks the object's ZDO with MeteorSourceId and writes
 * damage through CustomSpawner.ProcessDamageZDO. The console command spawns one meteor per target
 * player with fixed ranges. SpawnCustomMeteorForAllPlayers takes caller-supplied ranges and can
 * skip players standing near ones already handled.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using UnityEngine;

namespace valheim_mod.Commands {
    public class MeteorSpawner : IConsoleCommand {
        const string constID = "spawn_meteor";

        /// <summary>
        /// Key written as true into each meteor's ZDO by SetupMeteorProjectile, marking objects
        /// spawned through these helpers.
        /// </summary>
        public static readonly string MeteorSourceId = "telvidex_meteor_source";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args) {
            var name = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");
            SpawnMeteor(name);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) {
            bool isPrefabExists(string name) => ZNetScene.instance != null && ZNetScene.instance.GetPrefab(name);
            return CommandsValidator.IsValidString(args?.GetEnumerator(), isPrefabExists, false);
        }

        /// <summary>
        /// For each target player, the start offset is random with x and z in -20..20 and y in
        /// 20..30. For example, (5, 25, -12) starts the meteor 25 units up and aims it back at the
        /// player's position. An empty on-hit name leaves the prefab's own on-hit object unchanged.
        /// </summary>
        public void SpawnMeteor(string name) {
            var rangeMinVector3 = new Vector3(-20, 20, -20);
            var rangeMaxVector3 = new Vector3(20, 30, 20);
            foreach (Player player in GameProxy.TargetPlayers) {
                var targetPos = player.transform.position;
                var rangeVector3 = MathUtility.GetRandomVector(rangeMinVector3, rangeMaxVector3);
                SpawnCustomMeteor(name, targetPos, rangeVector3, "");
            }
        }

        /// <summary>
        /// Used when the parameters or their damage are null: a fixed 8 physical damage.
        /// </summary>
        static readonly DamageRanges defaultDamage = new DamageRanges() {
            MinPhysicalDamage = 8, MaxPhysicalDamage = 8
        };

        public class MeteorSpawnRange {
            public Vector3 randomRangeMin;
            public Vector3 randomRangeMax;
            public Vector3 targetRandomRangeMin;
            public Vector3 targetRandomRangeMax;
        }

        public class MeteorProjectileParameters {
            public DamageRanges damage;
            public float aoe;
        }

        /// <summary>
        /// A null projectile returns silently. A null or whitespace on-hit name keeps the prefab's
        /// m_spawnOnHit, while a name given with no loaded scene clears it. Null parameters keep
        /// the prefab's own aoe. Without a ZDO the object is neither marked nor given damage.
        /// </summary>
        public static void SetupMeteorProjectile(Projectile projectile, string onHitPrefabName, MeteorProjectileParameters parameters) {
            if (projectile == null) {
                return;
            }
            if (!string.IsNullOrWhiteSpace(onHitPrefabName)) {
                if (ZNetScene.instance != null) {
                    projectile.m_spawnOnHit = ZNetScene.instance.GetPrefab(onHitPrefabName);
                } else {
                    projectile.m_spawnOnHit = null;
                }
            }
            if (parameters != null) {
                projectile.m_aoe = parameters.aoe;
            }
            var zdo = GameProxy.GetZDO(projectile.gameObject);
            if (zdo == null) {
                LoggerFactory.Logger.Log($"{nameof(MeteorSpawner)}: {projectile.name} has no network data");
                return;
            }
            zdo.Set(MeteorSourceId, true);
            CustomSpawner.ProcessDamageZDO(zdo, parameters?.damage ?? defaultDamage, 100);
        }

        /// <summary>
        /// For each target player, the meteor starts at the player position plus a random offset
        /// from randomRange and is aimed at the player position plus a random offset from
        /// targetRandomRange. With isIgnoreClosePlayers set, a player within 30 units of one
        /// already handled is skipped, so a group standing together gets one meteor per call. The
        /// closePlayers list only grows when that flag is set.
        /// </summary>
        public static void SpawnCustomMeteorForAllPlayers(string nameProjectile, MeteorSpawnRange range, string onHitPrefabName, MeteorProjectileParameters parameters, bool isIgnoreClosePlayers, float velocity = 10f, float accuracy = 5f) {
            List<Player> closePlayers = new List<Player>();
            foreach (Player player in GameProxy.TargetPlayers) {
                if (isIgnoreClosePlayers) {
                    if (GameProxy.IsPlayerCloseToOthers(player, closePlayers, 30f)) {
                        continue;
                    }
                    closePlayers.Add(player);
                }
                Vector3 randomRangeVector3 = MathUtility.GetRandomVector(range.randomRangeMin, range.randomRangeMax);
                Vector3 randomRangeTarget = MathUtility.GetRandomVector(range.targetRandomRangeMin, range.targetRandomRangeMax);
                // When both target ranges are zero, the offset is zero and the meteor aims exactly
                // at the player.
                Vector3 targetPos = player.transform.position + randomRangeTarget;
                var projectileGO = GameProxy.SpawnProjectile(player.transform.position + randomRangeVector3, nameProjectile);
                var projectile = GameProxy.SetupProjectilePhysics(null, projectileGO, targetPos, velocity, accuracy);
                SetupMeteorProjectile(projectile, onHitPrefabName, parameters);
            }
        }

        /// <summary>
        /// Starts the meteor at target + offset and aims it at target. Damage is fixed at 8–12
        /// physical plus 8–12 elemental with aoe 5, so defaultDamage never applies here.
        /// </summary>
        public static void SpawnCustomMeteor(string nameProjectile, Vector3 target, Vector3 offset, string onHitPrefabName, float velocity = 10f, float accuracy = 5f) {
            var projectileGO = GameProxy.SpawnProjectile(target + offset, nameProjectile);
            var projectile = GameProxy.SetupProjectilePhysics(null, projectileGO, target, velocity, accuracy);
            SetupMeteorProjectile(projectile, onHitPrefabName, new MeteorProjectileParameters() {
                damage = new DamageRanges() {
                    MinPhysicalDamage = 8,
                    MaxPhysicalDamage = 12,
                    MinElementalDamage = 8,
                    MaxElementalDamage = 12,
                },
                aoe = 5f,
            });
        }
    }
}
