/*
 * Sets mouse sensitivity to a given value for a given number of seconds (defaults 1 and 10), then
 * restores it through a scheduled timer task. The original sensitivity is saved only while no
 * change is active, so repeated calls before the timer fires still restore the value from before
 * the first call. The finish action clears isActive again.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;


namespace brivavel.Command
{
    class PlayerSens : IConsoleCommand
    {
        public string Id	{ get { return "player_sens"; } }

        private float basePlayerSens;
        private bool isActive = false;

		public bool Execute(IEnumerable<string> args)
		{
			IEnumerator<string> argEnumerator = (args != null) ? args.GetEnumerator() : null;
			CommandArgsReader reader = CommandArgsReaderFactory.Reader;

            float sens = reader.ReadFloat(argEnumerator, 1);
			int timer = reader.ReadInt(argEnumerator, 10);

            if (!isActive)
            {
                basePlayerSens = Helper.Game.Settings.controls.MouseSensitivity;
                isActive = true;
            }
            LoggerFactory.Logger.Log($"Player's basePlayerSens {basePlayerSens}");
            ChangeSens(sens, timer);
            return true;
		}

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ChangeSens(float sens, int timer)
        {
            Helper.Game.Settings.controls.MouseSensitivity = sens;
            LoggerFactory.Logger.Log($"Player's Sens set to {sens}");
            // A restore task is scheduled on every call, under this command's Id, even when a
            // change is already active.
            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    Helper.Game.Settings.controls.MouseSensitivity = basePlayerSens;
                    isActive = false;
                    LoggerFactory.Logger.Log($"Player's Sens set to {basePlayerSens}");
                }
            });
        }
    }
}
