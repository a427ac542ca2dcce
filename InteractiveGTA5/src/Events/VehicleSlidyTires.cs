/*
 * Toggles reduced grip on the player's last vehicle back and forth for a set time, drawing a
 * particle effect at each wheel while grip is reduced. Activation turns the reduction on at once.
 * OnUpdate then flips it every checkPeriod seconds, and the finish action turns it off and resets
 * the interval counter. state mirrors the last value sent to a vehicle, so the flips and the wheel
 * effects stay in step.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using InteractiveGTA5.Mod;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class VehicleSlidyTires : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        /// <summary>
        /// Seconds between flips. For example, grip is reduced for about 3, normal for about 3, and
        /// so on.
        /// </summary>
        private const float checkPeriod = 3;
        private float lastCheckTime;
        /// <summary>
        /// Changed only when a vehicle was present. If Toggle finds no vehicle, state stays as it
        /// was and the next flip tries the same direction again.
        /// </summary>
        private bool state;

        public string Id { get { return "vehicle_slidy_tires"; } }
        public bool IsActive { get; private set; }
        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsEnumerator, 120);

            IsActive = true;
            ActivateVehicleSlidyTiresTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleSlidyTiresTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            Toggle(true);

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    Toggle(false);
                    IsActive = false;
                    lastCheckTime = 0;
                    Tools.Log("VehicleSlidyTires ends");
                },
            }, false);
        }
        
        private void Toggle(bool isOn)
        {
            // Acts on the last vehicle at call time. A vehicle the player has left keeps whatever
            // grip setting it last received.
            var veh = GTA.Game.Player.Character.LastVehicle;
            if (veh != null)
            {
                Function.Call(Hash.SET_VEHICLE_REDUCE_GRIP, veh.Handle, isOn);
                state = isOn;
            }
        }

        private void DrawWheelEffect(Entity veh, Vector3 pos)
        {
            var vr = veh.Rotation;
            // The effect is turned 90 degrees about Z from the vehicle's rotation and placed 0.34
            // below the wheel bone.
            vr.Z -= 90;
            pos.Z -= 0.34f;
            HelperFX.CreatePTFXAtPoint("scr_carsteal4", "scr_carsteal5_car_muzzle_flash", pos, vr, 1f);
        }
        
        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;
            
            if (state)
            {
                var veh = GTA.Game.Player.Character.LastVehicle;
                if (veh != null)
                {
                    foreach (var wheel in HelperVehicles.WheelBones)
                    {
                        Vector3 vbc = veh.GetBoneCoord(wheel);
                        if (vbc != Vector3.Zero)
                            DrawWheelEffect(veh, vbc);
                    }
                }
            }

            // dt adds up until it reaches checkPeriod. The next frame resets the counter and flips
            // state.
            if (lastCheckTime < checkPeriod)
            {
                lastCheckTime += dt;
                return;
            }

            lastCheckTime = 0;
            Toggle(!state);           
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
