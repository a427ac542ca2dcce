/*
 * Lifts the local player upward for a number of seconds. It registers a per-tick position update
 * and a timer that removes that update, both under the command's id. A counter allows at most
 * three launches until the timer's finish action resets it.
 */
using System.Collections.Generic;
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    class KickToSky : IConsoleCommand
    {

        public string Id => "kick_to_sky";

        /// <summary>
        /// Counts launches since the last timer finished; only the finish action resets it to zero.
        /// </summary>
        int stackCount = 0;

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();

            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            int timer = reader.ReadInt(enumerator, 1);
            float speed = reader.ReadFloat(enumerator, 35);

            // The fourth and later calls only log until a timer finishes and resets the counter.
            if(stackCount < 3)
            {
                ++stackCount;
                AddSpeedToKick(timer, speed);
            }
            else
            {
                Helper.LoggerFactory.Logger.Log($"Kick in sky limit is reached: count {stackCount}");
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddSpeedToKick(int timer, float speed)
        {
            Helper.ScheduleFactory.Instance.NewPeriodicTask(new ModHelper.PeriodicTaskData
            {
                id = Id,
                periodInSec = 0,
                periodicAction = () =>
                {
                    Vector3 newPos = Helper.Game.Player.transform.position;
                    // Multiplying by Time.deltaTime makes speed a rate per second of frame time
                    // rather than a distance per tick.
                    newPos.y += speed * Time.deltaTime;
                    Helper.Game.Player.transform.position = newPos;
                }
            });

            Helper.ScheduleFactory.Instance.AppendTimerTask(new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // The counter is reset before the log line, so the logged count is always
                    // zero.
                    stackCount = 0;
                    Helper.ScheduleFactory.Instance.RemovePeriodicTask(Id);
                    Helper.LoggerFactory.Logger.Log($"Kick in sky finished, count {stackCount}");
                }
            });
        }
    }
}
