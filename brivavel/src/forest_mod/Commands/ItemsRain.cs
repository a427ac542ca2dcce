/*
 * Makes items fall from the sky around the local player for a set time. Execute reads the item
 * list and the settings of two spawn rings. StartRain then starts one periodic task per ring, plus
 * a timer keyed by the event id that stops both. On each tick, SpawnMeteor picks a random item
 * name, finds a point in the ring raised by its height, and hands it to SpawnLog or SpawnItem. In
 * a Bolt session these send a DropItem event to the server; otherwise they instantiate the prefab
 * locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using forest_mod.Helpers;
using global::ModHelper;
using global::ModHelper.Interfaces;
using ModHelperUnity;
using TheForest.Items;
using TheForest.Items.Inventory;
using TheForest.Items.Special;
using TheForest.Utils;
using UnityEngine;

namespace forest_mod.Commands
{
    public class ItemsRain : IConsoleCommand
    {
        public string Id => eventId;

        /// <summary>
        /// Task ids for the two rings, built from the event id with the suffixes "_low" and
        /// "_high".
        /// </summary>
        private readonly string lowRangeId;

        private readonly string highRangeId;

        /// <summary>
        /// SpawnMeteor reads this field on every tick, so a later Execute changes the items dropped
        /// by ring tasks that are already running.
        /// </summary>
        private string[] itemNames;

        private int lowRangeSpawnHeight;

        private int lowRangeMin;

        private int lowRangeMax;

        private float lowRangePeriod;

        private int highRangeSpawnHeight;

        private int highRangeMin;

        private int highRangeMax;

        private float highRangePeriod;

        /// <summary>
        /// Static reflection handles to the inventory's private item view cache and to the log
        /// controller's private UpdateLogCount method. Every constructor call reassigns them.
        /// </summary>
        private static FieldInfo inventoryItemViewsCacheField;

        private static MethodInfo logControllerUpdate;

        private readonly string eventId = "rain_placeholder";

        public ItemsRain(string eventId)
        {
            this.eventId = eventId;
            lowRangeId = eventId + "_low";
            highRangeId = eventId + "_high";
            inventoryItemViewsCacheField = typeof(PlayerInventory).GetField("_inventoryItemViewsCache", BindingFlags.Instance | BindingFlags.NonPublic);
            logControllerUpdate = typeof(LogControler).GetMethod("UpdateLogCount", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            // Arguments are read in this order: duration (fallback 60), item names, then height,
            // min distance, max distance and period for the near ring, then the same four values
            // for the far ring.
            int time = CommandsArgsReader.ReadInt(argsIterator, 60);
            // Item names arrive as one argument separated by '|', and empty entries are dropped,
            // so "stick|rock|" yields two names.
            itemNames = CommandsArgsReader.ReadString(argsIterator, "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            lowRangeSpawnHeight = CommandsArgsReader.ReadInt(argsIterator, 10);
            lowRangeMin = CommandsArgsReader.ReadInt(argsIterator, 0);
            lowRangeMax = CommandsArgsReader.ReadInt(argsIterator, 10);
            lowRangePeriod = CommandsArgsReader.ReadFloat(argsIterator, 5f);
            highRangeSpawnHeight = CommandsArgsReader.ReadInt(argsIterator, 10);
            highRangeMin = CommandsArgsReader.ReadInt(argsIterator, 15);
            highRangeMax = CommandsArgsReader.ReadInt(argsIterator, 30);
            highRangePeriod = CommandsArgsReader.ReadFloat(argsIterator, 5f);
            StartRain(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public bool SpawnItem(InventoryItemView itemView, Vector3 pos)
        {
            // An item needs either a pickup or a world prefab to spawn. Otherwise the failure is
            // logged and false is returned.
            if ((bool)itemView.ItemCache._pickupPrefab || (bool)itemView._worldPrefab)
            {
                // In a Bolt session the multiplayer pickup prefab is preferred. If the chosen
                // prefab has no BoltEntity, control falls through to the local Instantiate below.
                if (BoltNetwork.isRunning)
                {
                    GameObject itemPrefub;

                    if ((bool)itemView.ItemCache._pickupPrefabMP)
                    {
                        itemPrefub = itemView.ItemCache._pickupPrefabMP.gameObject;
                    }
                    else
                    {
                        itemPrefub = itemView.ItemCache._pickupPrefab?.gameObject ?? itemView._worldPrefab;
                    }

                    BoltEntity boltEntity = itemPrefub.GetComponent<BoltEntity>();
                    if ((bool) boltEntity)
                    {
                        // The spawn is requested from the server by prefab id instead of being
                        // created locally.
                        DropItem dropItem = DropItem.Create(GlobalTargets.OnlyServer);
                        dropItem.PrefabId = boltEntity.prefabId;
                        dropItem.Position = pos;
                        dropItem.Rotation = Quaternion.identity;
                        dropItem.PreSpawned = null;
                        dropItem.Send();
                        return true;
                    }
                }
                
                UnityEngine.Object.Instantiate(
                    itemView.ItemCache._pickupPrefab?.gameObject ?? itemView._worldPrefab,
                    pos, 
                    Quaternion.identity);

                return true;
            }

            LoggerFactory.Logger.Log(ItemDatabase.ItemById(itemView._itemId)._name + ": can't find a correct prefab");
            return false;
        }

        public bool SpawnLog(Vector3 pos)
        {
            // The log is turned 90 degrees about the vertical axis, relative to the player's
            // facing.
            Quaternion rotation = LocalPlayer.Transform.rotation * Quaternion.AngleAxis(90f, Vector3.up);
            if (BoltNetwork.isRunning)
            {
                DropItem dropItem = DropItem.Create(GlobalTargets.OnlyServer);
                dropItem.PrefabId = BoltPrefabs.Log;
                dropItem.Position = pos;
                dropItem.Rotation = rotation;
                dropItem.PreSpawned = null;
                dropItem.Send();
            }
            else
            {
                UnityEngine.Object.Instantiate(
                    LocalPlayer.Inventory.Logs._logPrefab,
                    pos,
                    rotation);
            }
            // After spawning, the controller's private UpdateLogCount is invoked through
            // reflection. This method always returns false.
            DelegateSupport.FastInvoke(logControllerUpdate, LocalPlayer.Inventory.Logs, new object[0]);
            return false;
        }

        protected void SpawnMeteor(int min, int max, int height)
        {
            try
            {
                var itemName = itemNames.GetRandomItemFromList();          
                // Only the database side is lowercased, so a match needs a lowercase name. If
                // nothing matches, FirstOrDefault returns null and reading _id throws, which the
                // catch below logs.
                var itemId = ItemDatabase.Items.FirstOrDefault((item) => item._name.ToLower() == itemName)._id;
                Vector3 spawnPoint = LocalPlayer.Transform.position;
                // The spawn point is a random point between min and max distance from the player,
                // then lifted by height. With the near ring defaults, that is 0 to 10 units away
                // and 10 units up.
                spawnPoint = MathUtility.FindRandomSpawnPointNearPosition(spawnPoint, min, max);
                spawnPoint.y += height;
                // Logs go through the log controller instead of the item view cache.
                if (itemId == LocalPlayer.Inventory.Logs._logItemId)
                {
                    SpawnLog(spawnPoint);
                    return;
                }
                var itemCache = inventoryItemViewsCacheField.GetValue(LocalPlayer.Inventory) as Dictionary<int, List<InventoryItemView>>;
                if (itemCache.ContainsKey(itemId))
                {
                    // The first cached view for the item supplies its prefabs.
                    SpawnItem(itemCache[itemId][0], spawnPoint);
                }
                else
                {
                    LoggerFactory.Logger.Log($"Spawn meteor cache hasn't id {itemId}");
                }
            } catch(Exception e)
            {
                LoggerFactory.Logger.Log($"Spawn meteor error: {e}");
            }
        }

        protected void InitRangeTask(string id, int min, int max, float preiod, int height)
        {
            // A ring task is created only when none with this id exists. An existing ring keeps
            // the min, max, period and height it captured when it was created.
            if (!ScheduleFactory.Instance.IsTaskExists(id))
            {
                ScheduleFactory.Instance.NewPeriodicTask(new PeriodicTaskData
                {
                    id = id,
                    periodInSec = preiod,
                    periodicAction = delegate
                    {
                        SpawnMeteor(min, max, height);
                    }
                });
            }
        }

        public void StartRain(int duration)
        {
            LoggerFactory.Logger.Log($"StartRain {itemNames.FirstOrDefault()} rain for {duration}");
            InitRangeTask(lowRangeId, lowRangeMin, lowRangeMax, lowRangePeriod, lowRangeSpawnHeight);
            InitRangeTask(highRangeId, highRangeMin, highRangeMax, highRangePeriod, highRangeSpawnHeight);
            ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData
            {
                id = eventId,
                durationInSec = duration,
                finishAction = delegate
                {
                    // When the duration timer ends, both ring tasks are stopped at once.
                    ScheduleFactory.Instance.FinishImmediatlyPeriodicTask(lowRangeId);
                    ScheduleFactory.Instance.FinishImmediatlyPeriodicTask(highRangeId);
                    LoggerFactory.Logger.Log(itemNames.FirstOrDefault() +" rain is finished");
                }
            });
        }
    }
}
