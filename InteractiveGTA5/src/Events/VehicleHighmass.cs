/*
 * Makes the player's last vehicle shove the other vehicles it touches for a set time, and keeps
 * its driver from being dragged out or knocked off. Execute sets IsActive, registers a per-frame
 * handler and appends a timer task, all under the same Id. OnUpdate does the work each frame while
 * IsActive holds. The finish action clears the flag, calls the same native on the vehicle with 1
 * instead of 100, and reverses the player's flags.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using InteractiveGTA5.Mod;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace InteractiveGTA5.Events
{
    public class VehicleHighmass : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id { get { return "vehicle_highmass"; } }
        public bool IsActive { get; private set; }
        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120);

            IsActive = true;
            ActivateVehicleHighmassTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleHighmassTimer(float timer)
        {
            // The finish action only clears IsActive, which is why OnUpdate checks the flag first.
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;

                    var veh = GTA.Game.Player.LastVehicle;
                    if (veh != null)
                        Function.Call((Hash)1745056329391671738L, veh.Handle, 1);

                    var player = GTA.Game.Player.Character;
                    if (player != null && player.Exists())
                    {
                        // Reverses the driver settings from OnUpdate, here for the player's own
                        // character only.
                        player.CanBeDraggedOutOfVehicle = true;
                        player.CanBeKnockedOffBike = true;
                        player.SetConfigFlag(32, true);
                    }

                    Tools.Log("VehicleHighmass ends");
                },
            }, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            var veh = GTA.Game.Player.Character.LastVehicle;
            if (veh == null || !veh.Exists())
                return;

            var spd = veh.Speed;
            // Below a speed of 0.4 nothing is applied, so a parked or barely moving vehicle
            // neither resists nor pushes.
            if (spd < 0.4f)
                return;

            // resist
            Function.Call((Hash)1745056329391671738L, veh.Handle, 100);

            // Whoever sits in the driver seat is held in place. Because this runs every frame, it
            // follows a change of driver.
            if (!veh.IsSeatFree(VehicleSeat.Driver))
            {
                var ped = veh.GetPedOnSeat(VehicleSeat.Driver);
                ped.CanBeDraggedOutOfVehicle = false;
                ped.CanBeKnockedOffBike = false;
                ped.SetConfigFlag(32, false);
            }

            // Push strength grows with speed. For example, speed 10 gives 40 times the forward
            // vector.
            var power = spd * 4f;
            // Only vehicles within 8 units are considered. Of those, only ones touching the
            // player's vehicle are pushed, and a vehicle's own handle is skipped.
            var nearVehs = World.GetNearbyVehicles(veh.Position, 8, Array.Empty<Model>());

            var getForwardVec = unchecked((Hash)(-1988949827418411406L));

            foreach (var vehFar in nearVehs)
            {
                if (vehFar.Handle != veh.Handle && veh.IsTouching(vehFar))
                {
                    var ovvec = Function.Call<Vector3>(getForwardVec, veh.Handle);
                    vehFar.ApplyForce(ovvec * power, default, ForceType.MaxForceRot2);
                }
            }
        }

        public float DurationInSec
        {
            get
            {
                return HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);
            }
        }
        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
