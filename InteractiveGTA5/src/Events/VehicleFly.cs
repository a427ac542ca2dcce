/*
 * Lets the player's ground vehicle fly for a timed period. Each tick, while IsActive and the
 * player sits in a non-air vehicle, OnUpdate reads the steer, accelerate and brake controls. It
 * turns the heading, levels pitch and roll, and writes a new velocity made of horizontal speed
 * along the forward vector plus a separate vertical component. Gravity is switched off while
 * accelerating and back on when braking on the ground. The finish action restores gravity on the
 * last vehicle.
 */
using System.Collections.Generic;
using GTA;
using ModHelper;

namespace InteractiveGTA5.Events
{
    public class VehicleFly : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "vehicle_fly";

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 120f);
            IsActive = true;
            ActivateVehicleFlyTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleFlyTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(this.Id, OnUpdate);
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = this.Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    // Gravity is restored on whichever vehicle is the player's last when the timer
                    // finishes.
                    Vehicle veh = GTA.Game.Player.Character.LastVehicle;
                    if (veh != null)
                    {
                        veh.HasGravity = true;
                    }
                    Tools.Log("VehicleFly ends");
                }
            }, false);

        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }
            var p = GTA.Game.Player.Character;
            var veh = p.LastVehicle;
            // The player must be inside a vehicle that the helper does not treat as an air
            // vehicle; otherwise the tick does nothing.
            if (veh != null && p.IsInVehicle() && !HelperVehicles.IsAirsVehicle(veh))
            {
                float addVel = 0f;
                var rot = veh.Rotation;
                var vel = veh.Velocity;
                var addZVel = vel.Z;

                const float rotateFactor = 0.45f;

                if (Game.IsControlPressed(GTA.Control.VehicleMoveLeftOnly) || Game.IsControlPressed(GTA.Control.ScriptPadLeft))
                {
                    // Yaw changes by 0.45 scaled by the FPS coefficient on each tick the control
                    // is held.
                    rot.Z += rotateFactor * Tools.ScaleCoeffFPS;
                }

                if (Game.IsControlPressed(GTA.Control.VehicleMoveRightOnly) || Game.IsControlPressed(GTA.Control.ScriptPadRight))
                {
                    rot.Z -= rotateFactor * Tools.ScaleCoeffFPS;
                }

                const float moveFactor = 0.20f;
                if (Game.IsControlPressed(GTA.Control.VehicleAccelerate))
                {
                    veh.HasGravity = false;
                    // Accelerating adds 0.3 × ScaleCoeffFPS to both the climb rate and the forward
                    // speed.
                    addZVel += 0.3f * Tools.ScaleCoeffFPS;
                    addVel += 0.3f * Tools.ScaleCoeffFPS;
                }
                else
                {
                    if (Game.IsControlPressed(GTA.Control.VehicleBrake))
                    {
                        // Braking in the air subtracts moveFactor here and again at the shared
                        // step below. The climb rate therefore drops by 0.4 × ScaleCoeffFPS per
                        // tick, while forward speed drops by 0.2 × ScaleCoeffFPS.
                        if (veh.IsInAir == true)
                        {
                            addZVel -= moveFactor * Tools.ScaleCoeffFPS;
                            addVel -= moveFactor * Tools.ScaleCoeffFPS;
                        }
                        else
                        {
                            // On the ground, braking restores gravity and returns before the
                            // velocity is overwritten, so normal driving takes over.
                            veh.HasGravity = true;
                            return;
                        }
                    }
                    // Without accelerate, the vehicle sinks by 0.2 × ScaleCoeffFPS per tick.
                    addZVel -= moveFactor * Tools.ScaleCoeffFPS;
                }

                // Zeroing pitch and roll keeps the vehicle level, so the ForwardVector used below
                // stays horizontal.
                rot.X = 0f;
                rot.Y = 0f;
                veh.Rotation = rot;

                vel.Z = 0f;
                // Horizontal speed is the velocity length with its Z part removed, plus the change
                // from the controls.
                addVel = vel.Length() + addVel;

                // speed moderate for high speed on max height or for landing on the ground
                var maxSpeed = 90f;
                // For example, 89.9 of horizontal speed plus 0.3 from accelerating gives 90.2,
                // which is clamped to 90.
                if (addVel > maxSpeed)
                {
                    addVel = maxSpeed;
                }

                vel = veh.ForwardVector * addVel;
                // The vertical component is set separately, so the clamp limits only horizontal
                // speed.
                vel.Z = addZVel;

                veh.Velocity = vel;
            }
        }
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
