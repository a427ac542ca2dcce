/*
 * Gives the player's vehicle hydraulics-like hops on key presses for a set time. Execute sets
 * IsActive, registers the key handler under Id and appends a timer task whose finish action only
 * clears IsActive. After that the handler returns at once. Hops happen only while the player is in
 * a vehicle with all wheels on the ground.
 */
using GTA;
using GTA.Math;
using InteractiveGTA5.Mod;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using System.Windows.Forms;

namespace InteractiveGTA5.Events
{
    public class VehicleHydraulics : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id { get { return "vehicle_hydraulics"; } }
        public bool IsActive { get; private set; }
        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120);

            IsActive = true;
            ActivateVehicleHydraulicsTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleHydraulicsTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnKeyDownHandler(Id, OnKeyDown);

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log("VehicleHydraulics ends");
                },
            }, false);
        }

        /// <summary>
        /// Space gives a straight upward push of 10. Shift plus D/A or W/S gives a smaller upward
        /// push applied at an offset point, which tilts the vehicle sideways or front to back.
        /// </summary>
        private void OnKeyDown(object sender, Keys key)
        {
            if (!IsActive)
                return;

            var ped = GTA.Game.Player.Character;
            var veh = ped.LastVehicle;
            if (veh == null || !ped.IsInVehicle())
                return;

            // Requiring all wheels on the ground stops repeated presses from stacking hops in
            // mid-air.
            if (!veh.IsOnAllWheels)
                return;

            if (key == Keys.Space)
            {
                veh.ApplyForce(new Vector3(0, 0, 10), new Vector3(0, 0, 0), ForceType.MaxForceRot);
                return;
            }

            if (!Game.IsKeyPressed(Keys.ShiftKey))
                return;

            // Each key sets a single axis. Any other key pressed with Shift does nothing.
            Vector2 axis = new Vector2();
            if (key == Keys.D)
                axis.X = 1;
            else if (key == Keys.A)
                axis.X = -1;
            else if (key == Keys.W)
                axis.Y = 1;
            else if (key == Keys.S)
                axis.Y = -1;
            else
                return;

            if (axis.X != 0)
            {
                // The offset sign is opposite the axis. For example, D (X = 1) lifts with 2 at X =
                // -1.5, and W (Y = 1) lifts with 2.5 at Y = -1.8.
                veh.ApplyForce(new Vector3(0, 0, 2), new Vector3(axis.X * -1.5f, 0, 0), ForceType.MaxForceRot);
            }
            else if (axis.Y != 0)
            {
                veh.ApplyForce(new Vector3(0, 0, 2.5f), new Vector3(0, axis.Y * -1.8f, 0), ForceType.MaxForceRot);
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
