/*
 * Console command "player_jump" multiplies the local player's jump height for a limited time.
 * Execute reads a factor and a duration, captures the unmodified jump height once, applies the
 * scaled height at once and schedules a timer task that puts the base height back. The cached base
 * makes repeated calls scale from the original height.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using forest_mod;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class ChangeJumpHeight : IConsoleCommand
    {
        public virtual string Id => "player_jump";

        /// <summary>
        /// Unmodified jump height, read from the player on the first Execute. 0 means it has not
        /// been captured yet, so a second call during a boost reuses this value instead of reading
        /// the boosted height.
        /// </summary>
        private float baseJumpHeight = 0f;

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // Both values come from one enumerator in order: the factor (default 1), then the
            // duration in seconds (default 10).
            float jumpFactor = CommandsArgsReader.ReadFloat(argsList, 1f);
            int timer = CommandsArgsReader.ReadInt(argsList, 10);
            baseJumpHeight = baseJumpHeight == 0f ? TheForest.Utils.LocalPlayer.FpCharacter.jumpHeight : baseJumpHeight;
            CreateJumpTimer(timer, jumpFactor, baseJumpHeight);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // Both checks share the enumerator, so the first checks the factor (0..10) and the
            // second checks the next argument (0..500). Missing arguments pass because isSkippable
            // is true.
            return CommandsValidator.IsValidFloat(argsList, 0f, 10f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 500f, true);
        }

        public void SetJumpHeight(float jumpFactor, float baseJumpHeight)
        {
            // The height is set outright, not added to: base 2 and factor 3 give 6 however often
            // this runs.
            TheForest.Utils.LocalPlayer.FpCharacter.jumpHeight = baseJumpHeight * jumpFactor;
        }

        public void CreateJumpTimer(int timer, float jumpFactor, float baseJumpHeight)
        {
            SetJumpHeight(jumpFactor, baseJumpHeight);
            WriteLogsEverywhere.Log($"JumpHeight set to {baseJumpHeight * jumpFactor}");
            var timerData = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // Restores with factor 1, which gives the base height this timer captured.
                    SetJumpHeight(1f, baseJumpHeight);
                    WriteLogsEverywhere.Log($"JumpHeight set to {baseJumpHeight}");
                }
            };
            ScheduleFactory.Instance.AppendTimerTask(timerData);
        }
    }
}
