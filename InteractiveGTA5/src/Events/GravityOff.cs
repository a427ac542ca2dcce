/*
 * Makes entities struck by the player's last vehicle lose gravity and get pushed upward, for a
 * timed period. Execute registers OnUpdate and appends a schedule timer under this Id; the timer's
 * finish action clears IsActive, and ForceEnd finishes that timer early.
 */
using System.Collections.Generic;
using ModHelper;
using GTA;
using GTA.Math;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class GravityOff : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "gravity_off";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            // One optional argument, the duration in seconds, defaulting to 120.
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120f);
            IsActive = true;
            ActivateGravityOffTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void ActivateGravityOffTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log("gravity_off ends");
                }
            }, false);
        }

        private void OnUpdate(object sender, float dt)
        {
            // Does nothing while the event is inactive or the player is dead.
            if (!IsActive || GTA.Game.Player.IsDead)
            {
                return;
            }

            Vehicle veh = GTA.Game.Player.Character.LastVehicle;
            if (veh != null && veh.HasCollided)
            {
                // Uses the collision normal of the vehicle's last hit as the ray direction.
                var vehRot = GTA.Native.Function.Call<Vector3>(Hash.GET_COLLISION_NORMAL_OF_LAST_HIT_FOR_ENTITY, veh);
                var vehDimens = veh.Model.Dimensions;
                var vehSize = GTA.Math.Vector3.Subtract(vehDimens.Item2, vehDimens.Item1);

                // The ray length is the vehicle's Y extent plus 1, so a 5-unit-long vehicle probes
                // 6 units; the vehicle itself is excluded from the hit.
                RaycastResult rayResult = World.Raycast(veh.Position, vehRot, vehSize.Y + 1f, IntersectFlags.Everything, veh);
                Entity hited = rayResult.HitEntity;

                // Only a hit that returns an entity is affected; its vehicle gravity is turned off
                // and it receives an upward force.
                if (rayResult.DidHit && hited != null)
                {
                    Function.Call(Hash.SET_VEHICLE_GRAVITY, hited, false);
                    hited.ApplyForce(new GTA.Math.Vector3(0f, 0f, 1), GTA.Math.Vector3.Zero, ForceType.MaxForceRot);
                }
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
