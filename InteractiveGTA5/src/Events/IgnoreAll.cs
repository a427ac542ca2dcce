/*
 * Makes the player ignored by everyone for a duration read from the first argument, 120 seconds by
 * default. Activation sets the game flag and the shared EventsSharedData.GlobalFlagIsIgnoreAll
 * together, and the timer's finishAction clears both, so other code reading the shared flag sees
 * the same window. An update handler registered under Id keeps the wanted level at zero while
 * IsActive holds.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Sets the player to be ignored by natural creatures
    /// and makes him a stealth target, so they can't see him.
    /// </summary>
    public class IgnoreAll : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "ignore_all";
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argEnumerator, 120f);

            IsActive = true;
            ActivateIgnoreAllTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateIgnoreAllTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            GTA.Game.Player.IgnoredByEveryone = true;
            EventsSharedData.GlobalFlagIsIgnoreAll = true;

            var timerTask = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    GTA.Game.Player.IgnoredByEveryone = false;
                    EventsSharedData.GlobalFlagIsIgnoreAll = false;
                    Tools.Log($"{Id} ends");
                }
            };
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTask, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            // Reset every frame rather than once, so a wanted level gained during the window is
            // wiped on the next update.
            GTA.Game.Player.WantedLevel = 0;
        }

        /// <summary>
        /// Read from the scheduler by Id, so it reflects the timer appended in
        /// ActivateIgnoreAllTimer.
        /// </summary>
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            // Ending early goes through the scheduler, since the restore steps live only in the
            // timer's finishAction.
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
