/*
 * Drops random items behind the player for a limited time. Execute stores range and period in
 * fields and calls StartPook, which registers a periodic task that spawns one item chosen from a
 * '|'-separated list at that distance behind the player. It also adds a timer with the same id
 * that stops the periodic task when it ends. Both tasks are keyed by the command id joined with
 * the item list.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Command to POOK items on player's isobaric line around
/// </summary>
namespace brivavel.Command
{
    class PookItems : IConsoleCommand
    {
        public string Id => "pook_items";

        private float range;
        private float rangePeriod;
        private float rangeSpawnHeight;

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;
            // Arguments are read in order: duration in seconds, distance from the player, spawn
            // period in seconds, then the item list.
            int time = reader.ReadInt(argValues, 60);
            this.range = reader.ReadFloat(argValues, 30.0f);
            this.rangePeriod = reader.ReadFloat(argValues, 1.0f);
            string items = reader.ReadString(argValues, "");

            // Do not spawn items on player :)
            this.rangeSpawnHeight = 0.9f;

            StartPook(items, time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Get you a point on player's back isobaric line
        /// </summary>
        /// <param name="forward"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static Vector3 GetBackPoint(Vector3 forward, float radius)
        {
            Vector3 direction = forward;
            // Dropping the vertical part keeps the point level with the player; the height is set
            // later by SpawnRandomItem.
            direction.y = 0;
            direction = direction.normalized;
            Vector3 position;

            position = default(Vector3);

            // Atan2 recovers the facing angle so cos and sin rebuild a horizontal vector of length
            // radius; facing +z with radius 30 gives (0, 0, 30), and subtracting it puts the point
            // 30 units behind the player. A straight-up forward normalizes to zero, giving angle 0
            // and a point along -x.
            float touchAngle = Mathf.Atan2(direction.z, direction.x);
            position.x = radius * Mathf.Cos(touchAngle);
            position.z = radius * Mathf.Sin(touchAngle);

            return Game.Player.transform.position - position;
        }

        /// <summary>
        /// Spawn random item from the array on position on player's isobaric line with height
        /// </summary>
        /// <param name="itemsArr"></param>
        /// <param name="maxRange"></param>
        /// <param name="height"></param>
        protected void SpawnRandomItem(string[] itemsArr, float maxRange, float height)
        {
            // Any exception from picking or spawning is logged here rather than thrown out of the
            // periodic action.
            try
            {
                string randomItem = UtilityRandom.GetRandomItemFromList(itemsArr);

                Transform playerTransform = Game.Player.transform;
                Vector3 isobaricLinePoint = GetBackPoint(playerTransform.forward, maxRange);
                isobaricLinePoint.y = playerTransform.position.y + height;

                LoggerFactory.Logger.Log(string.Format("Player pos: {0} pook pos: {1}", Game.Player.transform.position, isobaricLinePoint));
                Command.GiveItem.SpawnItem(randomItem, isobaricLinePoint, false, true);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log(string.Format("Spawn items rain error: {0}", e));
            }
        }

        /// <summary>
        /// Register new periodic task for NewPeriodicTask
        /// </summary>
        /// <param name="items"></param>
        /// <param name="range"></param>
        /// <param name="period"></param>
        /// <param name="height"></param>
        protected void InitRangeTask(string items, float range, float period, float height)
        {
            string taskId = Id + "_" + items;
            // A list such as "a|b" splits into two candidates; the default empty list becomes a
            // single empty name.
            string[] itemsArr = items.Split('|');

            // The existence check keeps a repeated command with the same list from registering a
            // second periodic task while the first one exists.
            if (!ScheduleFactory.Instance.IsTaskExists(taskId))
            {
                ScheduleFactory.Instance.NewPeriodicTask(new PeriodicTaskData()
                {
                    id = taskId,
                    periodInSec = period,
                    periodicAction = () =>
                    {
                        SpawnRandomItem(itemsArr, range, height);
                    }
                }, false);
            }
        }

        /// <summary>
        /// Start pook for the given duration
        /// </summary>
        /// <param name="items"></param>
        /// <param name="duration"></param>
        public void StartPook(string items, int duration)
        {
            LoggerFactory.Logger.Log(string.Format("Start pook for {0}", duration));

            // Range, period and height are passed as values, so the periodic closure keeps the
            // values from the call that registered it even if a later Execute changes the fields.
            InitRangeTask(items, this.range, this.rangePeriod, this.rangeSpawnHeight);

            ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id + "_" + items,
                durationInSec = duration,
                finishAction = () =>
                {
                    // Finish pook periodic task
                    ScheduleFactory.Instance.FinishImmediatlyPeriodicTask(Id + "_" + items);

                    LoggerFactory.Logger.Log("Pook is finished");
                }
            }, false);
        }
    }
}
