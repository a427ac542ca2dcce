/*
 * Console command, with an id given by the caller, that spawns random floating items around the
 * raft for a set time. Execute reads the duration, spawn range, period and a '|'-separated list of
 * pool names. StartRain then registers a periodic task that spawns one item per period and a timer
 * task that ends the periodic task when the time is up. Each spawn finds the named object among
 * the scene's object spawners, spawns it locally and sends a matching spawn message over the
 * network.
 */
using HarmonyLib;
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class ItemsRain : IConsoleCommand
    {
        /// <summary>
        /// Pool names, one picked at random for each spawn. Because it is read from the field at
        /// spawn time, a later Execute changes the names used by a rain that is already running.
        /// </summary>
        private string[] itemNames;
        /// <summary>
        /// Height passed to the position helper; Execute always sets it to 10.
        /// </summary>
        private int rangeSpawnHeight;
        private int maxRange;
        private float rangePeriod;
        public string Id { get; set; }

        public ItemsRain(string customId)
        {
            Id = customId;
        }

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            var reader = CommandArgsReaderFactory.Reader;
            // Arguments in order: duration in seconds, maximum range, period in seconds and item
            // names. The reader is given fallbacks of 60, 10, 5 and an empty string.
            var time = reader.ReadInt(argEnu, 60);
            maxRange = reader.ReadInt(argEnu, 10);
            rangePeriod = reader.ReadFloat(argEnu, 5f);
            // For example, 'plank|plastic||rope' splits into three names, because empty pieces are
            // dropped. An empty argument gives an empty array.
            itemNames = reader.ReadString(argEnu, "").Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);

            rangeSpawnHeight = 10;

            StartRain(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Counts down from 50, so LimitedLog writes at most 50 messages over the life of this
        /// instance and repeated spawn failures cannot flood the log.
        /// </summary>
        private int logLimnit = 50;
        protected void LimitedLog(string msg)
        {
            if (logLimnit > 0)
            {
                logLimnit -= 1;
                LoggerFactory.Logger.Log(msg);
            }
        }

        protected void SpawnItem(string itemName, Vector3 pos)
        {
            var spawnerManager = ComponentManager<ObjectSpawnerManager>.Value;

            ObjectSpawner objectSpawner = null;
            SpawnableFloatingObject objectToSpawn = null;
            // Spawners are scanned in order and the first spawnable object whose poolName equals
            // itemName wins. The inner break leaves that spawner's list, and the check at the top
            // of the outer loop then stops the scan.
            foreach (var spawner in spawnerManager.spawners)
            {
                if ((objectSpawner != null && objectToSpawn != null))
                {
                    break;
                }
                if (spawner == null || spawner.spawnableObjects == null) 
                {
                    continue;
                }
                foreach (var floatObj in spawner.spawnableObjects)
                {
                    if (floatObj is not null && floatObj.poolName == itemName)
                    {
                        objectToSpawn = floatObj;
                        objectSpawner = spawner;
                        break;
                    }
                }

            }
            // A name that matches no spawner's pool ends here: a capped log entry is written and
            // nothing is spawned.
            if (objectToSpawn is null)
            {
                LimitedLog("Rain SpawnItem objectToSpawn null (for " + itemName + ")");
                return;
            }
            if (objectSpawner == null)
            {
                LimitedLog("Rain SpawnItem spawner null (for " + itemName + ")");
                return;
            }

            // New object and behaviour indices are taken here and reused in both the local spawn
            // and the network message, so both refer to the same item.
            var objectIndex = SaveAndLoad.GetUniqueObjectIndex();
            var networkedBehaviourIndex = NetworkUpdateManager.GetUniqueBehaviourIndex();
            // When the pool holds several variants, one is picked from 0 to poolDuplicateCount -
            // 1, because the integer form of Random.Range excludes the maximum. For example, a
            // count of 3 gives 0, 1 or 2.
            var poolVariation = (objectToSpawn.poolDuplicateCount > 1) ? UnityEngine.Random.Range(0, objectToSpawn.poolDuplicateCount) : 0;
            
            objectSpawner.SpawnItem(pos, Vector3.zero, objectToSpawn, objectIndex, networkedBehaviourIndex, poolVariation);
            // The message repeats every value used in the local SpawnItem call, including
            // position, indices and variant, so receivers can create the same item.
            Message_ObjectSpawner_SpawnItem message = new Message_ObjectSpawner_SpawnItem(Messages.ObjectSpawner_SpawnItem, spawnerManager, pos, 
                Vector3.zero, objectSpawner.UniqueIndex, objectIndex, networkedBehaviourIndex, objectToSpawn.uniqueIndex, poolVariation);
            // Harmony's Traverse reads the spawner's network field by reflection, and the message
            // is sent with Target.Other.
            Traverse.Create(objectSpawner).Field("network").GetValue<Raft_Network>().RPC(message, Target.Other, (Steamworks.EP2PSend)2);
        }

        protected void SpawnRandomItem(int maxRange, int height)
        {
            // Any exception while picking a name, computing a position or spawning is logged here
            // and does not propagate into the scheduler's periodic action.
            try
            {
                var itemName = itemNames.GetRandomItemFromList();
                var position = UnityHelper.GetRandomOutOfRaft(maxRange, height);

                SpawnItem(itemName, position);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"Spawn items rain error: {ex}");
            }
        }

        // define a ranged infinit task based on max and period
        protected void InitRangeTask(string id, int max, float period, int height)
        {
            // A periodic task with this id is created only once. While it exists, a new Execute
            // only adds another timer, and the running task keeps the range and height it was
            // created with.
            if (ScheduleFactory.Instance.IsTaskExists(id) == false)
            {
                ScheduleFactory.Instance.NewPeriodicTask(new()
                {
                    id = id,
                    periodInSec = period,
                    periodicAction = () =>
                    {
                        SpawnRandomItem(max, height);
                    }
                }, false);
            }
        }

        public void StartRain(int duration)
        {
            LoggerFactory.Logger.Log($"Start rain for {duration}");
            InitRangeTask(Id, maxRange, rangePeriod, rangeSpawnHeight);
            // When the timer ends, the periodic task with the same id is finished at once, which
            // stops the rain.
            ScheduleFactory.Instance.AppendTimerTask(new()
            {
                id = Id,
                durationInSec = duration,
                finishAction = () =>
                {
                    ScheduleFactory.Instance.FinishImmediatlyPeriodicTask(Id);
                    LoggerFactory.Logger.Log("Rain is finished");
                }
            }, false);
        }
    }
}
