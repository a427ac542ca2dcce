/*
 * A reusable timed "rain" of meteor projectiles. The constructor sets its command id, projectile
 * and on-hit prefab names, weather name and optional projectile parameters. Execute reads a
 * duration in milliseconds and passes it to TriggerRainCommand. That method broadcasts the weather
 * change and, if no timer with this Id is running, starts three periodic spawn tasks after 4
 * seconds. It also registers a timer under Id whose finish resets isActive, stops the tasks and
 * clears the weather. The three spawn actions differ only in height, spread and accuracy passed to
 * MeteorSpawner.SpawnCustomMeteorForAllPlayers, and all steps are virtual for subclasses.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands {
    public class RainWeather : IConsoleCommand {
        /// <summary>
        /// The periodic task ids are built from the command id, so instances with different ids run
        /// separate tasks.
        /// </summary>
        protected readonly string periodicRareID;
        protected readonly string periodicCommonID;
        protected readonly string periodicCommonRangeID;

        protected readonly string prefabNameProj;
        protected readonly string prefabNameOnHit;
        protected readonly string weather;

        /// <summary>
        /// Divides every period in InitMakingRain; a higher value spawns more often.
        /// </summary>
        protected float spawnFrequency = 1f;

        protected MeteorSpawner.MeteorProjectileParameters meteorParameters;

        /// <summary>
        /// True from a trigger until the Id timer finishes. StandardWeather checks this flag on the
        /// shared rain instances before clearing the environment.
        /// </summary>
        public bool isActive;
        public virtual string Id { get; }

        public RainWeather(string cmdID, string prefabNameProj, string prefabNameOnHit, string weather, MeteorSpawner.MeteorProjectileParameters projParams = null, float spawnFrequency = 1f, float minDuration = 0f) {
            this.prefabNameProj = prefabNameProj;
            this.prefabNameOnHit = prefabNameOnHit;
            this.weather = weather;
            this.meteorParameters = projParams;
            // A frequency of zero is ignored and the default of 1 stays, which keeps the divisions
            // in InitMakingRain finite.
            if (spawnFrequency != 0f) {
                this.spawnFrequency = spawnFrequency;
            }
            this.Id = cmdID;
            periodicRareID = cmdID + "_rare";
            periodicCommonID = cmdID + "_common";
            periodicCommonRangeID = cmdID + "_common_range";
            isActive = false;
        }

        public virtual bool Execute(IEnumerable<string> args) {
            var timer = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 20000);
            TriggerRainCommand(timer);
            return true;
        }

        public virtual bool IsValidCommandArgs(IEnumerable<string> args) {
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000, false);
        }

        /// <summary>
        /// Rare wave: meteors start 40–60 units up within ±40 horizontally and aim straight at each
        /// player, with accuracy 80.
        /// </summary>
        protected virtual void SpawnRareMeteorsAction() {
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(
                nameProjectile: prefabNameProj,
                range: new MeteorSpawner.MeteorSpawnRange {
                    randomRangeMin = new Vector3(-40, 40, -40),
                    randomRangeMax = new Vector3(40, 60, 40),
                    targetRandomRangeMin = Vector3.zero,
                    targetRandomRangeMax = Vector3.zero,
                },
                onHitPrefabName: prefabNameOnHit,
                parameters: meteorParameters,
                isIgnoreClosePlayers: true,
                velocity: 10f,
                accuracy: 80f
           );
        }
        /// <summary>
        /// Common wave: meteors start 20–40 units up within ±20 and aim straight at each player,
        /// with accuracy 15.
        /// </summary>
        protected virtual void SpawnCommonMeteorsAction() {
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(
                nameProjectile: prefabNameProj,
                range: new MeteorSpawner.MeteorSpawnRange {
                    randomRangeMin = new Vector3(-20, 20, -20),
                    randomRangeMax = new Vector3(20, 40, 20),
                    targetRandomRangeMin = Vector3.zero,
                    targetRandomRangeMax = Vector3.zero,
                },
                onHitPrefabName: prefabNameOnHit,
                parameters: meteorParameters,
                isIgnoreClosePlayers: true,
                velocity: 10f,
                accuracy: 15f
           );
        }
        /// <summary>
        /// Two volleys per tick, aimed at random ground points within ±30 and ±10 of each player.
        /// The y range of 0 keeps each target at the player's height.
        /// </summary>
        protected virtual void SpawnCommonRangeMeteorsAction() {
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(
                nameProjectile: prefabNameProj,
                range: new MeteorSpawner.MeteorSpawnRange {
                    randomRangeMin = new Vector3(-30, 30, -30),
                    randomRangeMax = new Vector3(30, 50, 30),
                    targetRandomRangeMin = new Vector3(-30, 0, -30),
                    targetRandomRangeMax = new Vector3(30, 0, 30),
                },
                onHitPrefabName: prefabNameOnHit,
                parameters: meteorParameters,
                isIgnoreClosePlayers: true,
                velocity: 10f,
                accuracy: 30f
           );
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(
                nameProjectile: prefabNameProj,
                range: new MeteorSpawner.MeteorSpawnRange {
                    randomRangeMin = new Vector3(-30, 30, -30),
                    randomRangeMax = new Vector3(30, 50, 30),
                    targetRandomRangeMin = new Vector3(-10, 0, -10),
                    targetRandomRangeMax = new Vector3(10, 0, 10),
                },
                onHitPrefabName: prefabNameOnHit,
                parameters: meteorParameters,
                isIgnoreClosePlayers: true,
                velocity: 10f,
                accuracy: 30f
            );
        }

        /// <summary>
        /// The tasks have no trigger count and run until the Id timer's finish stops them. With
        /// spawnFrequency 2, for example, the rare wave runs every 7 s, the common wave every 4.5 s
        /// and the ranged wave every 3.5 s.
        /// </summary>
        protected virtual void InitMakingRain() {
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData {
                id = periodicRareID,
                periodInSec = 14f / spawnFrequency,
                periodicAction = SpawnRareMeteorsAction,
            });
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData {
                id = periodicCommonID,
                periodInSec = 9f / spawnFrequency,
                periodicAction = SpawnCommonMeteorsAction,
            });
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData {
                id = periodicCommonRangeID,
                periodInSec = 7f / spawnFrequency,
                periodicAction = SpawnCommonRangeMeteorsAction,
            });
        }
        protected virtual void TriggerRainCommand(int timer) {
            // Durations under 10 s are raised to 10 s; for example, 5000 ms becomes 10000.
            // Validation already limits the input to 0..500000.
            if (timer < 10000) {
                LoggerFactory.Logger.Log($"{Id} fix timer to 10000ms");
                timer = 10000;
            }

            ZPackage package = new ZPackage();
            package.Write(weather);
            // The weather is broadcast to peer id 0 on every trigger, including one that only
            // extends a running rain.
            ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_ChangePlayerDebugEnv", package);

            // Only a trigger with no Id timer present schedules the 4-second start of the spawn
            // tasks. A later call while the rain runs does not create a second set of tasks.
            if (!GameProxy.ScheduleManager.IsTaskExists(Id)) {
                GameProxy.ScheduleManager.NewTimerTask(new TimerTaskData {
                    durationInSec = 4f,
                    finishAction = () => {
                        InitMakingRain();
                    }
                });
            }
            isActive = true;
            // The timer is registered under Id, which is the task that IsTaskExists checks above.
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData {
                id = Id,
                durationInSec = timer / 1000f,
                finishAction = () => {
                    isActive = false;
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicRareID);
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicCommonID);
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicCommonRangeID);
                    ZPackage package2 = new ZPackage();
                    // An empty environment name is broadcast to clear the forced weather when the
                    // rain ends.
                    package2.Write(string.Empty);
                    ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_ChangePlayerDebugEnv", package2);
                }
            }, true);
        }
    }
}
