/*
 * Console command rain_items that spawns random items above and around the player at a fixed
 * period for a number of seconds. Execute stores the range and period in fields and fixes the
 * height at 13. StartRain then creates a periodic spawning task and a timer task under one id
 * built from the item list, and the timer's finish action ends the periodic task.
 */
using System;
using System.Collections.Generic;
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class RainItems : IConsoleCommand
    {
        public string Id => "rain_items";
        private int maxRange;
        private float rangePeriod;
        /// <summary>
        /// Added to the player's y for every spawn point, independent of the random sphere point.
        /// </summary>
        private int rangeSpawnHeight;

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();
            CommandArgsReader reader = Helper.CommandArgsReaderFactory.Reader;

            int duration = reader.ReadInt(argsIter, 60);
            // Arguments in order are duration in seconds (60), horizontal range (30), period in
            // seconds (1) and a |-separated list of item names.
            maxRange = reader.ReadInt(argsIter, 30);


            rangePeriod = reader.ReadFloat(argsIter, 1f);

            string items = reader.ReadString(argsIter, "");
            rangeSpawnHeight = 13;
            StartRain(items, duration);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public static Vector3 GetPointOfSphere(Vector3 basePos, int height, float radius)
        {
            // A random unit-sphere point is scaled by radius and its y is replaced by height. For
            // radius 30 and height 13, the item appears 13 units above the player and up to 30
            // units away horizontally.
            Vector3 pos = UnityEngine.Random.onUnitSphere * radius;
            pos.y = height;
            return basePos + pos;
        }

        protected void SpawnRandomItem(string[] itemsArr, int maxRange, int height)
        {
            // Any exception from picking or spawning is logged here and does not propagate out of
            // the periodic action.
            try
            {
                string spawn = ModHelper.UtilityRandom.GetRandomItemFromList(itemsArr);
                Vector3 pos = GetPointOfSphere(Helper.Game.Player.transform.position, height, maxRange);
                GiveItem.SpawnItem(spawn, pos, true, false);
            }
            catch (Exception e)
            {
                Helper.LoggerFactory.Logger.Log($"Spawn items rain error: {e}");
            }
        }

        protected void InitRangeTask(string items, int max, float period, int height)
        {
            // The id includes the raw item list, so the same list reuses one task while a
            // different list runs its own rain alongside.
            string taskId = Id + "_" + items;
            string[] itemsArr = items.Split('|');

            // An existing task for this list is left running and not duplicated, but StartRain
            // still appends a timer under the same id.
            if (!Helper.ScheduleFactory.Instance.IsTaskExists(taskId))
            {
                Helper.ScheduleFactory.Instance.NewPeriodicTask(new PeriodicTaskData()
                {
                    id = taskId,
                    periodInSec = period,
                    periodicAction = () =>
                    {
                        // The lambda captures the parameters, so later writes to the fields by
                        // another Execute do not change a running task.
                        SpawnRandomItem(itemsArr, max, height);
                    }
                }, false);
            }
        }

        public void StartRain(string items, int duration)
        {
            Helper.LoggerFactory.Logger.Log($"Start rain for {duration}");
            InitRangeTask(items, maxRange, rangePeriod, rangeSpawnHeight);
            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id + "_" + items,
                durationInSec = duration,
                finishAction = () =>
                {
                    Helper.ScheduleFactory.Instance.FinishImmediatlyPeriodicTask(Id + "_" + items);
                    Helper.LoggerFactory.Logger.Log("Rain is finished");
                }
            }, false);
        }

    }
}
