/*
 * Spawns vehicles from keyed queues at a throttled rate, tracks each for a limited lifetime, and
 * pushes them with scripted forces on every update. Callers add SpawnInfo entries with
 * AddSpawnToQueue. When the main queue is empty, OnUpdate moves at most one entry from each keyed
 * queue into it, and SpawnNextVehicle then dequeues one entry per update, subject to delays and
 * the spawn limit. Spawned vehicles are appended to spawnedVehicles, so index 0 is the oldest; the
 * lifetime check, the limit eviction and all force passes read that list. Start registers the
 * update handler, and Stop deletes every tracked vehicle and clears all queues.
 */
using GardaTec.Data;
using GardaTec.Tools;
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GardaTec.Services
{
    class EntityService
    {
        /// <summary>
        /// Gates OnUpdate; Stop does not unregister the handler, so this flag is what halts
        /// spawning and forces.
        /// </summary>
        bool isActivated = false;

        private const float BASE_OVER_LIMIT_SPAWN_DELAY_IN_SEC = 0.3f;
        /// <summary>
        /// Armed when the limit is reached and the oldest vehicle cannot yet be evicted; it is
        /// decremented by dt and blocks spawning until it reaches zero, e.g. 0.3 s at 60 fps is
        /// about 18 updates.
        /// </summary>
        float waitBeforeSpawnOverLimitInSec = 0f;

        public const int BASE_SPAWN_DELAY_IN_MS = 30;
        public const float BASE_SPAWN_DELAY_IN_SEC = 0.03f;
        /// <summary>
        /// Loaded from each dequeued entry's delayAfterSpawnInSec and counted down before the next
        /// dequeue.
        /// </summary>
        float waitBeforeSpawnInSec = 0f;

        public const int VEHICLE_LIFE_TIME_IS_SEC = 30;
        /// <summary>
        /// A vehicle older than 6 counted seconds may be evicted by the spawn limit; past 30 it is
        /// deleted regardless.
        /// </summary>
        public const int VEHICLE_MARK_ALLOW_DELETE_TIME_IN_SEC = 6;

        public readonly Vector3 roadBackWayNorm;
        /// <summary>
        /// WorldSouth rotated by Euler angles (0, 20, 0); its normalized form is the push direction
        /// for forward forces and the offset argument of every ApplyForce call.
        /// </summary>
        public static readonly Vector3 roadBackWay = Quaternion.Euler(0, 20, 0) * Vector3.WorldSouth;

        float deleteTimer;

        /// <summary>
        /// Appended in spawn order, so SpawnNextVehicle can treat index 0 as the oldest vehicle.
        /// </summary>
        private readonly List<VehicleSpawnedInfo> spawnedVehicles = new List<VehicleSpawnedInfo>();
        private readonly Queue<SpawnInfo> vehiclesToSpawn = new Queue<SpawnInfo>();
        /// <summary>
        /// Keyed by the queueType given to AddSpawnToQueue; a key is created on first use and
        /// removed only by Stop.
        /// </summary>
        private readonly Dictionary<string, Queue<SpawnInfo>> vehiclesToSpawnSeparateQueues = new Dictionary<string, Queue<SpawnInfo>>();

        public EntityService()
        {
            roadBackWayNorm = roadBackWay.Normalized;
        }

        public void Start()
        {
            ServiceProvider.inst.eventEmitter.ReplaceOrAddOnUpdateHandler("entity_service", OnUpdate);
            isActivated = true;
        }

        public void Stop()
        {
            isActivated = false;

            // DeleteVeh runs each entry's onBeforeSpawnDeleted callback before deleting the game
            // vehicle.
            foreach(VehicleSpawnedInfo veh in spawnedVehicles)
            {
                veh.DeleteVeh();
            }

            spawnedVehicles.Clear();
            vehiclesToSpawn.Clear();
            vehiclesToSpawnSeparateQueues.Clear();

            // Resets the stacked spawn height so the next run starts with no extra height.
            customSpawnHeight = 0;
        }

        private static int SpawnLimit => ServiceProvider.inst.settingsService.Settings.SpawnLimit;

        private void OnUpdate(object sender, float dt)
        {
            if (!isActivated)
            {
                return;
            }

            // Order matters: expiry runs before the spawn step so the limit check sees freed
            // slots, the queue is refilled before SpawnNextVehicle reads it, and the one-time down
            // force runs after spawning so a new vehicle gets it in the same update.
            UpdateCustomSpawnHeight(dt);
            CheckDeleteVehicle(dt);
            UpdateVehiclesQueue();
            SpawnNextVehicle(dt);

            ForceVehicalesDownAtSpawn();
            ForceVehicalesDownEveryFrame();

            ForceVehicalesForward();
            ForceVehicalesForwardEveryFrame();
            ForceVehicalesForwardEveryFrameBySpeed();
        }

        private const float MAX_CUSTOM_HEIGHT = 100f;
        float customSpawnHeight = 0;
        float resetTimer = 0;

        private void UpdateCustomSpawnHeight(float dt)
        {
            // resetTimer is set to the spawn delay plus one second at each spawn; if no spawn
            // follows before it runs out, the height stack drops to zero.
            if(resetTimer > 0)
            {
                resetTimer -= dt;
            } else
            {
                customSpawnHeight = 0;
            }
        }

        private void CheckDeleteVehicle(float dt)
        {
            // dt accumulates and at most one second is subtracted per update, so lifetimes advance
            // by whole seconds and any remainder carries over.
            deleteTimer += dt;

            if(deleteTimer > 1)
            {
                deleteTimer -= 1;

                // Removal is deferred to a second loop because removing from spawnedVehicles
                // inside its own foreach would throw.
                List<VehicleSpawnedInfo> removeVehicles = new List<VehicleSpawnedInfo>();

                foreach(VehicleSpawnedInfo veh in spawnedVehicles)
                {
                    veh.lifeTimeInSec += 1;

                    // Example: on the 7th tick a vehicle is marked deletable, and on the 31st it
                    // is deleted.
                    if(veh.lifeTimeInSec > VEHICLE_LIFE_TIME_IS_SEC)
                    {
                        veh.DeleteVeh();
                        removeVehicles.Add(veh);
                    } else if(veh.lifeTimeInSec > VEHICLE_MARK_ALLOW_DELETE_TIME_IN_SEC)
                    {
                        veh.canBeDeletedByTime = true;
                    }
                }

                foreach(VehicleSpawnedInfo veh in removeVehicles)
                {
                    spawnedVehicles.Remove(veh);
                }
            }
        }

        private void UpdateVehiclesQueue()
        {
            // Refills only when empty, taking one entry from each non-empty key; with key A
            // holding 3 entries and key B holding 1, the first refill takes one from each, and the
            // next two take only from A.
            if(vehiclesToSpawn.Count == 0)
            {
                foreach(var queue in vehiclesToSpawnSeparateQueues)
                {
                    if(queue.Value.Count > 0)
                    {
                        vehiclesToSpawn.Enqueue(queue.Value.Dequeue());
                    }
                }
            }
        }

        private void SpawnNextVehicle(float dt)
        {
            if (vehiclesToSpawn.Count > 0)
            {
                // When full, the oldest vehicle is evicted only if it is marked deletable;
                // otherwise the over-limit wait is armed and nothing spawns. The Count > 0 check
                // keeps index 0 valid when SpawnLimit is zero or negative.
                if (spawnedVehicles.Count >= SpawnLimit && spawnedVehicles.Count > 0)
                {
                    VehicleSpawnedInfo oldestVehicle = spawnedVehicles[0];
                    if (oldestVehicle.canBeDeletedByTime)
                    {
                        oldestVehicle.DeleteVeh();
                        spawnedVehicles.RemoveAt(0);
                    } else
                    {
                        waitBeforeSpawnOverLimitInSec = BASE_OVER_LIMIT_SPAWN_DELAY_IN_SEC;
                        return;
                    }
                }

                // The over-limit wait and the normal per-spawn delay run one after the other, not
                // together.
                if (waitBeforeSpawnOverLimitInSec > 0)
                {
                    waitBeforeSpawnOverLimitInSec -= dt;
                    return;
                }

                if (waitBeforeSpawnInSec > 0)
                {
                    waitBeforeSpawnInSec -= dt;
                    return;
                }

                SpawnInfo spawnInfo = vehiclesToSpawn.Dequeue();
                waitBeforeSpawnInSec = spawnInfo.delayAfterSpawnInSec;
                // Gives the next spawn one second beyond this entry's delay to keep stacking
                // height before UpdateCustomSpawnHeight resets it.
                resetTimer = waitBeforeSpawnInSec + 1;

                GTA.VehicleHash hash = spawnInfo.hash;
                // Off road, a fixed offset of 30 replaces the entry's own offset.
                float offset = MathHelper.IsOnRoad() ? spawnInfo.offset : 30;
                string number = spawnInfo.number;

                var veh = HelperVehicles.SpawnVehForward(hash, number, offset, spawnInfo.offsetZ, spawnInfo.maxAngle);
                // If the spawn returns null, nothing is tracked and the height stack does not
                // grow, but the entry is still consumed and its delay still applies.
                if (veh != null)
                {
                    spawnedVehicles.Add(new VehicleSpawnedInfo
                    {
                        spawnInfo = spawnInfo,
                        veh = veh
                    });

                    spawnInfo.TriggerVehSpawned(veh);

                    // Example with the default offset of 10: successive spawns are raised by 0,
                    // 10, 20 … 100, after which the stack exceeds 100 and wraps to 0.
                    veh.Position += new Vector3(0, 0, customSpawnHeight);
                    customSpawnHeight += spawnInfo.customHeightOffset;

                    if (customSpawnHeight > MAX_CUSTOM_HEIGHT)
                    {
                        customSpawnHeight = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Fields are read at dequeue time and again on every update by the force passes through
        /// VehicleSpawnedInfo.spawnInfo, so changing them after a spawn changes the forces applied
        /// to that vehicle.
        /// </summary>
        public class SpawnInfo
        {
            public GTA.VehicleHash hash;
            public string number;
            public float offset;
            public float offsetZ;
            public float maxAngle;

            public float downForceAtSpawn = 0;
            public float downForceEveryFrame = 0;

            public Action<GTA.Vehicle> onSpawnCreated;
            public Action<GTA.Vehicle> onBeforeSpawnDeleted;

            public void TriggerVehSpawned(GTA.Vehicle veh)
            {
                // A throwing callback is logged and does not stop the spawn step; the vehicle is
                // already tracked at this point.
                try
                {
                    onSpawnCreated?.Invoke(veh);
                }
                catch (Exception e)
                {
                    ServiceProvider.inst.logger.LogError($"SpawnInfo->TriggerVehSpawned veh {veh.GetHashCode()}: {e}");
                }
            }

            public float delayAfterSpawnInSec = BASE_SPAWN_DELAY_IN_SEC;

            public float forwardForceOnCollide = 1f;
            public float forwardForceEveryFrame = 1f;
            /// <summary>
            /// Speed below which forwardForceEveryFrameBySpeed is applied; both values are compared
            /// as absolute values.
            /// </summary>
            public float forwardForceSpeedThreshold = 12;
            public float forwardForceEveryFrameBySpeed = 5f;

            /// <summary>
            /// Added to the shared stacked spawn height after this entry spawns successfully.
            /// </summary>
            public float customHeightOffset = 10;
        }

        /// <summary>
        /// Pairs a spawned vehicle with its SpawnInfo and the per-vehicle state for lifetime and
        /// one-time forces.
        /// </summary>
        public class VehicleSpawnedInfo
        {
            public SpawnInfo spawnInfo;
            public GTA.Vehicle veh;

            public int lifeTimeInSec = 0;
            public bool canBeDeletedByTime = false;

            /// <summary>
            /// Set on the first detected collision; it enables both per-frame forward passes.
            /// </summary>
            public bool isForwardForceOnCollideApplied = false;

            public bool isDownForceAtSpawnApplied = false;

            public void DeleteVeh()
            {
                try
                {
                    // The callback runs while the vehicle still exists; if it throws, the error is
                    // logged and the vehicle is deleted anyway.
                    spawnInfo.onBeforeSpawnDeleted?.Invoke(veh);
                } catch (Exception e)
                {
                    ServiceProvider.inst.logger.LogError($"EntityService->Stop delete veh {veh.GetHashCode()}: {e}");
                }
                veh.Delete();
            }
        }

        /// <summary>
        /// Entries under one key spawn in the order they were added; different keys are interleaved
        /// by UpdateVehiclesQueue.
        /// </summary>
        public void AddSpawnToQueue(string queueType, SpawnInfo spawnInfo)
        {
            if (!vehiclesToSpawnSeparateQueues.TryGetValue(queueType, out Queue<SpawnInfo> spawningQueue))
            {
                spawningQueue = new Queue<SpawnInfo>();
                vehiclesToSpawnSeparateQueues[queueType] = spawningQueue;
            }

            spawningQueue.Enqueue(spawnInfo);
        }

        private void ForceVehicalesForward()
        {
            foreach (VehicleSpawnedInfo veh in spawnedVehicles)
            {
                if (!veh.isForwardForceOnCollideApplied)
                {
                    // The flag is set before the force check, so a zero force still enables the
                    // per-frame passes and each vehicle gets at most one collision push.
                    if (veh.veh.PropCollidingWith != null)
                    {
                        veh.isForwardForceOnCollideApplied = true;

                        float force = veh.spawnInfo.forwardForceOnCollide;
                        if (force > 0)
                        {
                            var settings = ServiceProvider.inst.settingsService.Settings;
                            // Off road, a fixed factor of 3 replaces the ForceCoeff setting.
                            float resultForce = MathHelper.IsOnRoad() ? force * settings.ForceCoeff : force * 3;

                            ApplyForce(veh.veh, roadBackWayNorm * resultForce);
                        }
                    }
                }
            }
        }

        private void ForceVehicalesForwardEveryFrame()
        {
            foreach (VehicleSpawnedInfo veh in spawnedVehicles)
            {
                // After the first collision this push repeats on every update, scaled by
                // MathHelper.ScaleCoeffFPS.
                if (veh.isForwardForceOnCollideApplied)
                {
                    float force = veh.spawnInfo.forwardForceEveryFrame;
                    if (force > 0)
                    {
                        ApplyForceScaledFPS(veh.veh, roadBackWayNorm * force);
                    }
                }
            }
        }

        private void ForceVehicalesForwardEveryFrameBySpeed()
        {
            foreach (VehicleSpawnedInfo vehInfo in spawnedVehicles)
            {
                if (vehInfo.isForwardForceOnCollideApplied)
                {
                    var force = vehInfo.spawnInfo.forwardForceEveryFrameBySpeed;
                    if (force > 0)
                    {
                        var veh = vehInfo.veh;
                        float carSpeed = veh.Velocity.Length();
                        float targetSpeed = vehInfo.spawnInfo.forwardForceSpeedThreshold;

                        // Example with the default threshold of 12: at speed 10 the vehicle is
                        // pushed, at 13 it is not.
                        if (IsSpeedLower(carSpeed, targetSpeed))
                        {
                            ApplyForceScaledFPS(veh, roadBackWayNorm * force);
                        }
                    }
                }
            }
        }

        private void ForceVehicalesDownAtSpawn()
        {
            foreach (VehicleSpawnedInfo veh in spawnedVehicles)
            {
                if (!veh.isDownForceAtSpawnApplied)
                {
                    // The flag is set before the force check, so each vehicle is considered once,
                    // on the update it first appears.
                    veh.isDownForceAtSpawnApplied = true;

                    float force = veh.spawnInfo.downForceAtSpawn;
                    if (force > 0)
                    {
                        ApplyForce(veh.veh, Vector3.WorldDown * force);
                    }
                }
            }
        }

        private void ForceVehicalesDownEveryFrame()
        {
            foreach (VehicleSpawnedInfo veh in spawnedVehicles)
            {
                float force = veh.spawnInfo.downForceEveryFrame;
                if (force > 0)
                {
                    ApplyForceScaledFPS(veh.veh, Vector3.WorldDown * force);
                }
            }
        }

        void ApplyForceScaledFPS(GTA.Vehicle veh, Vector3 force)
        {
            ApplyForce(veh, force * MathHelper.ScaleCoeffFPS);
        }

        void ApplyForce(GTA.Vehicle veh, Vector3 force)
        {
            // Every force uses roadBackWayNorm as the offset argument and ForceType.MaxForceRot.
            veh.ApplyForce(force, roadBackWayNorm, GTA.ForceType.MaxForceRot);
        }

        bool IsSpeedLower(float speed, float targetSpeed)
        {
            return Math.Abs(speed) < Math.Abs(targetSpeed);
        }
    }
}
