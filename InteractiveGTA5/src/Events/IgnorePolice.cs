/*
 * Makes police ignore the player for a duration read from the first argument, 120 seconds by
 * default, using a scheduled timer whose finishAction turns the flag off again. While IsActive
 * holds, an update handler registered under Id also forces the wanted level to zero every frame,
 * so stars earned in the window do not stick.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class IgnorePolice : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "ignore_police";
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argEnumerator, 120f);

            IsActive = true;
            ActivateIgnorePoliceTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateIgnorePoliceTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            GTA.Game.Player.IgnoredByPolice = true;

            var timerTask = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    GTA.Game.Player.IgnoredByPolice = false;
                    Tools.Log($"{Id} ends");
                }
            };
            // The timer is keyed by Id, which DurationInSec and ForceEnd use to find it again.
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTask, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            GTA.Game.Player.WantedLevel = 0;
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
