/*
 * Inverts movement and driving input for a duration read from the first argument, 90 seconds by
 * default. A timer keyed by Id marks the end by clearing IsActive, and an update handler writes
 * opposite control values each frame while the event is active and the player is alive. The
 * finishAction restores no controls: once IsActive is false the handler stops writing and the
 * player's own input takes over again.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Sets opposite values for common used controls. Forward becomes backward, left becomes right,
    /// accelerate becomes brake and vice versa
    /// </summary>
    public class MixedKeys : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "mixed_keys";
        public bool IsActive { get; private set; } = false;


        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argEnumerator, 90f);

            IsActive = true;
            ActivateMixedKeysTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateMixedKeysTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            var timerTask = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log($"{Id} ends");
                }
            };
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTask, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive || GTA.Game.Player.IsDead)
                return;

            // For each axis the combined control gets the end opposite the pressed side: left-only
            // pressed writes +1, right-only writes -1. When both are pressed, the left branch wins
            // because of the else-if.
            if (GTA.Game.IsControlPressed(GTA.Control.MoveLeftOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.MoveLeftRight, 1f);
            else if (GTA.Game.IsControlPressed(GTA.Control.MoveRightOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.MoveLeftRight, -1f);

            // Same swap for on-foot up/down: up-only writes +1 and down-only writes -1 to
            // MoveUpDown.
            if (GTA.Game.IsControlPressed(GTA.Control.MoveUpOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.MoveUpDown, 1f);
            else if (GTA.Game.IsControlPressed(GTA.Control.MoveDownOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.MoveUpDown, -1f);

            // Vehicle steering and pitch use the vehicle-specific controls with the same +1/-1
            // mapping.
            if (GTA.Game.IsControlPressed(GTA.Control.VehicleMoveLeftOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.VehicleMoveLeftRight, 1f);
            else if (GTA.Game.IsControlPressed(GTA.Control.VehicleMoveRightOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.VehicleMoveLeftRight, -1f);

            if (GTA.Game.IsControlPressed(GTA.Control.VehicleMoveUpOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.VehicleMoveUpDown, 1f);
            else if (GTA.Game.IsControlPressed(GTA.Control.VehicleMoveDownOnly))
                GTA.Game.SetControlValueNormalized(GTA.Control.VehicleMoveUpDown, -1f);

            // Accelerate is swapped only while brake is enabled; the real accelerate input is
            // disabled for the frame so only the written brake value acts.
            if (GTA.Game.IsControlPressed(GTA.Control.VehicleAccelerate) && GTA.Game.IsControlEnabled(GTA.Control.VehicleBrake))
            {
                GTA.Game.DisableControlThisFrame(GTA.Control.VehicleAccelerate);
                GTA.Game.SetControlValueNormalized(GTA.Control.VehicleBrake, 1f);
            }
            else if (GTA.Game.IsControlPressed(GTA.Control.VehicleBrake))
            {
                // Reached when accelerate is not pressed or brake is disabled; the brake input is
                // suppressed for the frame and full acceleration is written instead.
                GTA.Game.DisableControlThisFrame(GTA.Control.VehicleBrake);
                GTA.Game.SetControlValueNormalized(GTA.Control.VehicleAccelerate, 1f);
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
