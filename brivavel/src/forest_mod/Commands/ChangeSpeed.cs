/*
 * Console command "player_speed" multiplies the local player's run speed for a limited time.
 * Unlike the jump command, it writes the scaled value from a periodic task, so it is re-applied
 * for as long as that task runs. A timer task's finish action restores the base run speed and
 * removes the periodic task. The base speed is captured once and cached.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class ChangeSpeed : IConsoleCommand
    {
        public virtual string Id => "player_speed";

        /// <summary>
        /// Original runSpeed. 0 means it has not been captured, so later calls scale from the
        /// original rather than from a boosted value.
        /// </summary>
        private float baseRunSpeed = 0f;

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // The factor comes first (default 1), then the duration in seconds (default 10).
            float speedFactor = CommandsArgsReader.ReadFloat(argsList, 1f);
            int timer = CommandsArgsReader.ReadInt(argsList, 10);
            baseRunSpeed = baseRunSpeed == 0f ? TheForest.Utils.LocalPlayer.FpCharacter.runSpeed : baseRunSpeed;
            CreateRunTimer(timer, speedFactor, baseRunSpeed);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            return CommandsValidator.IsValidFloat(argsList, 0f, 10f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 500f, true);
        }

        public void CreateRunTimer(int timer, float speedFactor, float baseRunSpeed)
        {
            // The period is 0 seconds, so the scheduler may run this task every time it runs its
            // periodic tasks. The closure captures the factor and the base: base 6 and factor 1.5
            // write 9.
            var periodicData = new PeriodicTaskData
            {
                id = Id,
                periodInSec = 0f,
                periodicAction = () =>
                {
                    TheForest.Utils.LocalPlayer.FpCharacter.runSpeed = baseRunSpeed * speedFactor;
                }
            };
            ScheduleFactory.Instance.NewPeriodicTask(periodicData);
            WriteLogsEverywhere.Log($"Speed set to {baseRunSpeed * speedFactor}");
            var timerData = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Both tasks were registered under the same Id. This finish action resets
                    // runSpeed and removes the periodic writer that has that Id.
                    TheForest.Utils.LocalPlayer.FpCharacter.runSpeed = baseRunSpeed;
                    ScheduleFactory.Instance.RemovePeriodicTask(Id);
                    WriteLogsEverywhere.Log($"Speed set to {baseRunSpeed}");
                }
            };
            ScheduleFactory.Instance.AppendTimerTask(timerData);
        }
    }
}
