/*
 * Runs a short knockdown on the player: on foot the character is ragdolled at once and the event
 * ends, while inside an air vehicle character control is taken away for two seconds by a scheduled
 * timer. During that window an update handler watches the vehicle and kills the player if it is
 * destroyed with them still inside. When the Enter control is disabled, the InputUnlocker event is
 * started, with its static TargetVehicle assigned first because InputUnlocker reads that field
 * rather than taking arguments. IsActive gates the update handler between runs.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Ensures that player ragdolls or destroys inside a vehicle
    /// </summary>
    public class DropOrRagdoll : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd
    {
        public string Id => "drop_or_ragdoll";
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            IsActive = true;
            // IsActive is set before activation because the helper clears it again on every path
            // that does not start a timer.
            ActivateDropOrRagdollTimer();

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateDropOrRagdollTimer()
        {
            var ped = GTA.Game.Player.Character;

            if (!ped.IsInVehicle())
            {
                GTA.Native.Function.Call(GTA.Native.Hash.SET_PED_TO_RAGDOLL, ped.Handle, 600, 2000, 0, true, false, false);
                // The ragdoll is a one-shot native call, so nothing stays pending and the event
                // ends here.
                IsActive = false;
                return;
            }

            var vehicle = ped.LastVehicle;
            // Only air vehicles get the timed lock. Other vehicles return without a timer.
            if (!HelperVehicles.IsAirsVehicle(vehicle))
            {
                IsActive = false;
                return;
            }

            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // Control is given back only in the timer's finishAction below, two seconds later.
            GTA.Game.Player.CanControlCharacter = false;

            if (!GTA.Game.IsControlEnabled(GTA.Control.Enter))
            {
                //Controlls are disabled for using. Activate auto input unlocker
                InputUnlocker.TargetVehicle = ped.CurrentVehicle;
                // TargetVehicle must be assigned before the hook fires, because InputUnlocker ends
                // once the player sits in that vehicle.
                EventsSharedData.ExecuteEventHook(InputUnlocker.EVENT_ID, null);
            }

            var timer = new ModHelper.TimerTaskData
            {
                id = Id,
                durationInSec = 2f,
                finishAction = () =>
                {
                    IsActive = false;
                    GTA.Game.Player.CanControlCharacter = true;
                    Tools.Log($"{Id} ends");
                }
            };
            HelperServices.inst.scheduleManager.AppendTimerTask(timer, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            var player = GTA.Game.Player.Character;
            var vehicle = player.LastVehicle;

            if (vehicle == null)
                return;

            if (vehicle.IsDead && player.IsInVehicle(vehicle) && HelperVehicles.IsAirsVehicle(vehicle))
            {
                // The timer is finished before the kill, so the two-second window closes in the
                // same frame the destroyed vehicle is detected.
                ForceEnd();
                player.Kill();
                Tools.LogInfo("veh is destroyed, need to kill ped inside veh");
            }
        }

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
