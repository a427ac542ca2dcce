/*
 * Console command "earthquake" shakes the player's view repeatedly for a set time. Execute reads a
 * duration, an interval, a distance and a magnitude range. A periodic task triggers a silent shake
 * with a fresh random magnitude on each run. A timer task ends the periodic task when the duration
 * elapses.
 */
using System;
using ModHelper;
using System.Collections.Generic;
using forest_mod;
using forest_mod.Helpers;
using ModHelper.Interfaces;

namespace forest_mod.Commands
{
    class Earthquake : IConsoleCommand
    {
        public virtual string Id => "earthquake";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // Arguments in order, with defaults: duration 60, interval 3, distance 1, minimum
            // magnitude 0.2 and maximum magnitude 0.5.
            int timer = CommandsArgsReader.ReadInt(argsList, 60);
            float delay = CommandsArgsReader.ReadFloat(argsList, 3f);
            float dist = CommandsArgsReader.ReadFloat(argsList, 1f);
            float magnitudeMin = CommandsArgsReader.ReadFloat(argsList, 0.2f);
            float magnitudeMax = CommandsArgsReader.ReadFloat(argsList, 0.5f);
            var periodicData = new PeriodicTaskData
            {
                id = Id,
                periodInSec = delay,
                periodicAction = () =>
                {
                    // This is the float overload of Random.Range, so both ends of the range can be
                    // returned.
                    float magnitude = UnityEngine.Random.Range(magnitudeMin, magnitudeMax);
                    Game.TriggerEarthquakeAnimation(dist, magnitude, false);
                }
            };
            ScheduleFactory.Instance.NewPeriodicTask(periodicData);
            var timerData = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () => ScheduleFactory.Instance.FinishImmediatlyPeriodicTask(Id)
            };
            ScheduleFactory.Instance.AppendTimerTask(timerData);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Any arguments are accepted. Values the reader cannot parse fall back to their
            // defaults.
            return true;
        }
    }
}
