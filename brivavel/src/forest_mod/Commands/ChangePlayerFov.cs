/*
 * Console command "change_user_fov" sets the player's field of view for a limited time. Execute
 * reads the new FOV and a duration and captures the stored FOV from PlayerPrefs once. It then sets
 * PlayerPreferences.Fov and schedules a timer task that restores the captured value.
 */
using ModHelper;
using ModHelper.Interfaces;
using forest_mod.Helpers;
using TheForest.Utils;
using System.Collections.Generic;

namespace forest_mod.Commands
{
    class ChangePlayerFov : IConsoleCommand
    {
        public virtual string Id => "change_user_fov";

        /// <summary>
        /// 0 means the base FOV has not been captured. After the first read from PlayerPrefs key
        /// "Fov" (default 75) the value is kept, so overlapping calls restore the original FOV
        /// rather than a temporary one.
        /// </summary>
        private float baseUsersFov = 0;
        public float BaseUsersFov => baseUsersFov;
        /// <summary>
        /// Execute sets this to true, and it is exposed publicly together with BaseUsersFov.
        /// </summary>
        public bool IsEventWasActivated { get; set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            float newUsersFov = CommandsArgsReader.ReadFloat(argsList, 75f);
            int timer = CommandsArgsReader.ReadInt(argsList, 10);

            baseUsersFov = baseUsersFov == 0 ? UnityEngine.PlayerPrefs.GetFloat("Fov", 75f) : baseUsersFov;
            IsEventWasActivated = true;
            CreateRunTimer(timer, newUsersFov);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // The FOV must lie in 0..300 and the next argument in 0..500. Both are optional.
            return CommandsValidator.IsValidFloat(argsList, 0f, 300f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 500f, true);
        }

        public void CreateRunTimer(int timer, float newUsersFov)
        {
            PlayerPreferences.Fov = newUsersFov;
            WriteLogsEverywhere.Log($"User's FOV set to {newUsersFov}");
            var timerData = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Reads the field when the timer finishes, not a copy taken when the timer was
                    // created.
                    PlayerPreferences.Fov = baseUsersFov;
                    WriteLogsEverywhere.Log($"User's FOV set to {baseUsersFov}");
                }
            };
            ScheduleFactory.Instance.AppendTimerTask(timerData);
        }
    }
}
