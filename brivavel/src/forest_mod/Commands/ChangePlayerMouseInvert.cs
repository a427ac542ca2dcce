/*
 * Console command "change_user_mouse_invert" flips the mouse-invert setting for a limited time.
 * Execute reads the duration and captures the player's stored setting from PlayerPrefs. It applies
 * the opposite setting and schedules a timer task that restores the captured state.
 */
using ModHelper;
using ModHelper.Interfaces;
using forest_mod.Helpers;
using TheForest.Utils;
using System.Collections.Generic;

namespace forest_mod.Commands
{
    class ChangePlayerMouseInvert : IConsoleCommand
    {
        public virtual string Id => "change_user_mouse_invert";

        /// <summary>
        /// Only true is kept once captured. While the field is false, it is re-read on every
        /// Execute from PlayerPrefs "MouseInvert", where a stored int above 0 means on.
        /// </summary>
        private bool baseUserMouseInvertState = false;
        public bool BaseUserMouseInvertState => baseUserMouseInvertState;
        public bool IsEventWasActivated { get; set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            int timer = CommandsArgsReader.ReadInt(argsList, 10);
            baseUserMouseInvertState = baseUserMouseInvertState
                ? baseUserMouseInvertState
                : UnityEngine.PlayerPrefs.GetInt("MouseInvert", 0) > 0;
            IsEventWasActivated = true;
            // Applies the inverse of the captured state: a stored 0 gives inverted mouse for the
            // timer's duration.
            CreateRunTimer(timer, !baseUserMouseInvertState);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // Takes a single optional argument, the duration, accepted in 0..500.
            return CommandsValidator.IsValidFloat(argsList, 0f, 500f, true);
        }

        public void CreateRunTimer(int timer, bool newUserMouseInvert)
        {
            PlayerPreferences.MouseInvert = newUserMouseInvert;
            WriteLogsEverywhere.Log($"User's MouseInvert set to {newUserMouseInvert}");
            var timerData = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Reads the field when the timer finishes, not a value copied when the timer
                    // was created.
                    PlayerPreferences.MouseInvert = baseUserMouseInvertState;
                    WriteLogsEverywhere.Log($"User's MouseInvert set to {baseUserMouseInvertState}");
                }
            };
            ScheduleFactory.Instance.AppendTimerTask(timerData);
        }
    }
}
