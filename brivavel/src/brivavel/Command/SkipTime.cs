/*
 * Console command env_time that moves the time of day to a given hour, 8 by default, advancing the
 * day when that hour is not later than the current one, and then pushes the changed cycle back to
 * the level.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class SkipTime : IConsoleCommand
    {
        public string Id => "env_time";

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsIter = args?.GetEnumerator();

            int hours = Helper.CommandArgsReaderFactory.Reader.ReadInt(argsIter, 8);
            SetHours(hours);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }


        public void SetHours(int hours)
        {
            Helper.LoggerFactory.Logger.Log(
				$"GetCurrentTimeMinutes: {Helper.Game.MainLevel.GetCurrentTimeMinutes()} hour: {Helper.Game.MainLevel.m_TODSky.Cycle.Hour} day {Helper.Game.MainLevel.m_TODSky.Cycle.Day}"
			);
            float oldHour = Helper.Game.MainLevel.m_TODSky.Cycle.Hour;
            Helper.Game.MainLevel.m_TODSky.Cycle.Hour = hours;
            // Time only moves forward. At hour 14.5, setting 8 lands on 8 the next day; at hour 6,
            // setting 8 stays on the same day. Setting the current hour exactly also advances a
            // day.
            if ((hours - oldHour) <= 0)
            {
                Helper.Game.MainLevel.m_TODSky.Cycle.Day += 1;
            }
            // The edited cycle is applied through SetTimeConnected before the current minutes are
            // recomputed, so the second log reports the result.
            Helper.Game.MainLevel.SetTimeConnected(Helper.Game.MainLevel.m_TODSky.Cycle);
            Helper.Game.MainLevel.UpdateCurentTimeInMinutes();

            Helper.LoggerFactory.Logger.Log(
                                            $"GetCurrentTimeMinutes after: {Helper.Game.MainLevel.GetCurrentTimeMinutes()} hour: {Helper.Game.MainLevel.m_TODSky.Cycle.Hour} day {Helper.Game.MainLevel.m_TODSky.Cycle.Day}"
			);
        }

        public void SkipHalfDay()
        {
            int newTime = (int)Helper.Game.MainLevel.m_TODSky.Cycle.Hour + 12;
            Helper.Game.MainLevel.SetDayTime(newTime, 0);
        }

    }
}
