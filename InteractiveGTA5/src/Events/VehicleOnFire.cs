/*
 * Sets the player's last vehicle's engine health to -350 and, through a 6 second timer task,
 * explodes the tracked vehicle. A call that finds a different vehicle first explodes the
 * previously tracked one at once, then tracks the new one. The timer task is appended on every
 * call, whether or not a new vehicle was picked.
 */
using GTA;
using InteractiveGTA5.Mod;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class VehicleOnFire : IStoryModeConsoleCommand, IForceEnd
    {
        /// <summary>
        /// Last vehicle targeted. It is not cleared after exploding, so a later call on the same
        /// vehicle skips the engine-health step.
        /// </summary>
        private Vehicle vehicle;

        public string Id { get { return "vehicle_on_fire"; } }
        public bool IsActive { get; private set; }
        public bool Execute(IEnumerable<string> args)
        {
            ActivateVehicleOnFireTimer();

            return false;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleOnFireTimer()
        {
            var veh = GTA.Game.Player.Character.LastVehicle;
			// The check uses the == operator on Vehicle objects.
			if (veh != null && veh != vehicle)
            {
                if (vehicle != null && vehicle.Exists())
                    vehicle.Explode();

                IsActive = true;
                veh.EngineHealth = -350;
                vehicle = veh;
            }

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = 6,
                finishAction = () =>
                {
                    if (vehicle != null && vehicle.Exists())
                        vehicle.Explode();

                    IsActive = false;
                    Tools.Log("VehicleOnFire ends");
                },
            }, false);
        }

        public void ForceEnd()
        {
            // Clears IsActive here and removes the task, instead of calling
            // FinishImmediatlyTimerTask as the other events do.
            IsActive = false;
            HelperServices.inst.scheduleManager.RemoveTimerTask(Id);
        }
    }
}
