/*
 * Reads one optional float from the console arguments and adds it to the sky system's current
 * hour, so change_daytime with no arguments moves the clock forward by six hours.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class ChangeDaytime : IConsoleCommand
    {
        public string Id => "change_daytime";

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            float hour = reader.ReadFloat(enumerator, 6f);
            SetDaytime(hour);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void SetDaytime(float hour)
        {
            // This adds rather than assigns: an argument of 2 moves hour 14 to 16.
            Helper.Game.AzureSky.timeOfDay.hour += hour;
        }
    }
}
