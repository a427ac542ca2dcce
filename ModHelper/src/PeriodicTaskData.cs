/*
 * Holds the settings of a repeating task: its id, period, trigger count, an infinite-repeat flag
 * that starts true, and the actions to run each period and at the end. ToString formats these
 * values for logs.
 */
using System;

namespace ModHelper
{
    public class PeriodicTaskData
    {
        public string id;
        public float periodInSec;
        internal float periodCalculatedInSec;
        public int triggerTimes;
        public bool isInfiniteRepeates = true;
        public Action periodicAction;
        public Action finishAction;

        public override string ToString()
        {
            return "id=" + id + ", " +
                $"period={periodInSec}s, " +
                $"calc_period={periodCalculatedInSec}s, " +
                $"triggerTimes={triggerTimes}, " +
                $"isInfiniteRepeates={isInfiniteRepeates}";
        }
    }
}
