/*
 * Makes the player invulnerable for a duration read from the first argument, 120 seconds by
 * default. Activation fills health and registers an update handler; the damage proofs are switched
 * on by that handler every frame while IsActive is true, not once at start, and the timer's
 * finishAction switches them all off and clears IsActive.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class Immortal : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "immortal";
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argEnumerator, 120f);

            IsActive = true;
            ActivateImmortalTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateImmortalTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            var player = GTA.Game.Player.Character as GTA.Entity;
            // Health is filled once at the start; later frames only reapply proofs.
            player.Health = player.MaxHealth;

            var timerTask = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // SetProofs(false) clears all seven proofs unconditionally, including any the
                    // player had before the event.
                    SetProofs(false);
                    IsActive = false;
                    Tools.Log($"{Id} ends");
                }
            };
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTask, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            // Reapplying each frame means a proof cleared elsewhere during the window is switched
            // back on by the next update.
            if (IsActive)
                SetProofs(true);
        }

        private void SetProofs(bool state)
        {
            var player = GTA.Game.Player.Character as GTA.Entity;
            player.IsBulletProof = state;
            player.IsExplosionProof = state;
            player.IsFireProof = state;
            player.IsMeleeProof = state;
            player.IsCollisionProof = state;
            player.IsSmokeProof = state;
            player.IsSteamProof = state;
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
