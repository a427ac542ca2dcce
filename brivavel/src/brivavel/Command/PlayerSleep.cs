/*
 * Console command player_sleep that ignores its arguments, starts sleeping through the game's
 * sleep controller with null and true, and logs it.
 */
using System.Collections;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class PlayerSleep : IConsoleCommand
    {

        public string Id => "player_sleep";


        public bool Execute(IEnumerable<string> args)
        {
            StartSleep();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void StartSleep()
        {
            Helper.Game.SleepController.StartSleeping(null, true);
            Helper.LoggerFactory.Logger.Log("Player start sleep");
        }
    }
}
