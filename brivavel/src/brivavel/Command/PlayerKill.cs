/*
 * Console command player_kill that ignores its arguments, ends any timer task registered as
 * player_god, and then kills the player.
 */
using System.Collections;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace brivavel.Command
{
    internal class PlayerKill : IConsoleCommand
    {

        public string Id => "player_kill";


        public bool Execute(IEnumerable<string> args)
        {
            KillPlayer();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void KillPlayer()
        {
            // The player_god task is finished before Kill is called, so that task is ended by the
            // time the player dies.
            Helper.ScheduleFactory.Instance.FinishImmediatlyTimerTask("player_god");
            Helper.Game.Player.Kill();
            Helper.LoggerFactory.Logger.Log("This player is dead");
        }
    }
}
