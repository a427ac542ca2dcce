/*
 * Slows the game to half speed for a duration read from the first argument, 120 seconds by
 * default, and returns it to normal speed in the timer's finishAction. No update handler is used,
 * so the time scale is set once and not reapplied if something else changes it.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Замедление игры
    /// </summary>
    public class TimeSpeedDown : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "time_speed_down";
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argEnumerator, 120f);

            IsActive = true;
            ActivateTimeSpeedDownTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateTimeSpeedDownTimer(float timer)
        {
            // TimeScale is assigned, not multiplied, so running again while active keeps 0.5
            // rather than slowing further.
            GTA.Game.TimeScale = 0.5f;

            var timerTask = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    // Restores the fixed value 1 rather than any scale that was in place before.
                    GTA.Game.TimeScale = 1f;
                    Tools.Log("explosive bullets ends");
                }
            };
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTask, false);
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
