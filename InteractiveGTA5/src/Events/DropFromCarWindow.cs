/*
 * Throws the player character out through a smashed window of a vehicle that
 * HelperVehicles.IsAirsVehicle does not class as air. Execute reads the forward, upward and extra
 * forces, caps the forward force at 100 and calls ActivateDropFromCarWindow. That method smashes
 * the window, moves the character forward, ragdolls it and pushes it relative to its own facing. A
 * 0.01 second timer then applies the extra push and clears IsActive. ForceEnd removes that timer,
 * so the extra push never happens.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using ModHelper;
using System.Collections.Generic;
using System.Linq;
using static GTA.Native.Function;
using static GTA.Native.Hash;
using static InteractiveGTA5.EventsSharedData;

namespace InteractiveGTA5.Events
{
    public class DropFromCarWindow : IStoryModeConsoleCommand, IForceEnd
    {
        public string Id => "drop_from_car_window";
        public bool IsActive { get; private set; }

        /// <summary>
        /// Forward push for the timer's finish action. It is read in Execute and kept here for the
        /// lambda.
        /// </summary>
        private float extraPower;

        public bool Execute(IEnumerable<string> args)
        {
            var argsIter = args?.GetEnumerator();
            var helper = HelperServices.inst.commandArgsReader;
            // Arguments in order: forward force (default 50), upward force (10), extra push (50).
            // Only the forward force is capped.
            var powerForward = helper.ReadFloat(argsIter, 50);
            var powerUp = helper.ReadFloat(argsIter, 10);
            extraPower = helper.ReadFloat(argsIter, 50);

            if (powerForward > 100) { powerForward = 100; }

            IsActive = true;
            ActivateDropFromCarWindow(powerForward, powerUp);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateDropFromCarWindow(float powerForward, float powerUp)
        {
            var ped = GTA.Game.Player.Character;
            if (ped.LastVehicle == null)
            {
                return;
            }
            // A ground vehicle is the negation of IsAirsVehicle. DropFromCarWindowAir uses the
            // same test with the opposite result.
            bool isQuad = !HelperVehicles.IsAirsVehicle(ped.LastVehicle);
            // if in quad
            if (ped.IsInVehicle() && isQuad)
            {
                int playerCarHandle = ped.LastVehicle.Handle;
                Call(Hash.SMASH_VEHICLE_WINDOW, playerCarHandle, 6);
                // prank to get off the car
                Vector3 extraDist = ped.ForwardVector.Normalized * 1.5f;
                // Zeroing Z keeps the 1.5 unit shift horizontal. For example, a forward vector of
                // (0, 0.8, 0.6) scales to (0, 1.2, 0.9) and becomes (0, 1.2, 0).
                extraDist.Z = 0;
                ped.Position += extraDist;
                // get off the car
                Call(Hash.SET_PED_TO_RAGDOLL, ped.Handle, 300, 2000, 1, true, false, false);
                // external force relative car
                ped.ApplyForceRelative(new Vector3(0, powerForward, powerUp) * Tools.ScaleCoeffFPS);
                // InputUnlocker.TargetVehicle is set to the vehicle just left before the
                // input_unlocker hook runs. This only happens when the enter control is disabled.
                if (!GTA.Game.IsControlEnabled(GTA.Control.Enter))
                {
                    InputUnlocker.TargetVehicle = ped.LastVehicle;
                    ExecuteEventHook("input_unlocker");
                }
            }

            // at the end add a little bit to throw faster
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = 0.01f,
                finishAction = () =>
                {
                    IsActive = false;
                    // Unlike the first force, this push is not multiplied by Tools.ScaleCoeffFPS.
                    // The task is scheduled even when the character was not in a ground vehicle,
                    // so IsActive is still cleared.
                    if (extraPower != 0)
                    {
                        ped?.ApplyForceRelative(new Vector3(0, extraPower, 0));
                    }
                    Tools.Log($"drop from car window ends");
                }

            }, false);
        }

        /// <summary>
        /// Remove timer and finish drop from car window
        /// </summary>
        public void ForceEnd()
        {
            // Removing the task means its finish action never runs, so the extra push is skipped.
            if (IsActive)
            {
                IsActive = false;
                HelperServices.inst.scheduleManager.RemoveTimerTask(Id);
                Tools.Log($"drop from car window ends");
            }
        }
    }
}
