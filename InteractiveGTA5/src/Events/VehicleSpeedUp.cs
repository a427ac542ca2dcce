/*
 * Boosts the player's vehicle for a set time by applying extra relative forces each frame: a
 * forward push while accelerating, a backward kick when braking starts, and a sideways push while
 * steering at speed. Execute reads up to four numbers in order: duration (default 120),
 * acceleration (45), brake strength (30) and steering strength (70). A value of zero or less turns
 * that part off. Forces are scaled by Tools.ScaleCoeffFPS and apply only while the player sits in
 * the vehicle with all wheels down.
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
    public class VehicleSpeedUp : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        /// <summary>
        /// Forward force per frame is acc / 75. For example, the default 45 gives 0.6 before FPS
        /// scaling.
        /// </summary>
        private float acc;
        private float brakes;
        private float hand;

        public string Id { get { return "vehicle_speed_up"; } }
        public bool IsActive { get; private set; }
        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var helperReader = HelperServices.inst.commandArgsReader;
            var timer = helperReader.ReadFloat(argsEnumerator, 120);
            acc = helperReader.ReadFloat(argsEnumerator, 45);
            brakes = helperReader.ReadFloat(argsEnumerator, 30);
            hand = helperReader.ReadFloat(argsEnumerator, 70);

            IsActive = true;
            ActivateVehicleSpeedUpTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleSpeedUpTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // timer event
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log("VehicleSpeedUp ends");
                },
            }, false);
        }
        
        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            var ped = GTA.Game.Player.Character;
            var veh = ped.LastVehicle;
			if (veh != null && ped.IsInVehicle() && veh.IsOnAllWheels)
			{
                if (acc > 0 && Game.IsControlPressed(GTA.Control.VehicleAccelerate))
                {
                    veh.ApplyForceRelative(new Vector3(0, acc / 75f * Tools.ScaleCoeffFPS, 0), new Vector3(0, 0, 0), ForceType.MaxForceRot);
                }
                // IsControlJustPressed holds only on the frame the press starts, so braking gives
                // a single backward push of brakes rather than a continuous one.
                if (brakes > 0 && Game.IsControlJustPressed(GTA.Control.VehicleBrake))
                {
                    veh.ApplyForceRelative(new Vector3(0, -brakes * Tools.ScaleCoeffFPS, 0), new Vector3(0, 0, 0), ForceType.MaxForceRot);
                }
                // Steering help is added only while forward speed along the car's heading exceeds 2.
                if (hand > 0 && Vector3.Dot(veh.Velocity, veh.ForwardVector) > 2)
                {
                    SetHandling(veh);
                }
            }
        }
        
        /// <summary>
        /// Pushes along the vehicle's X axis with strength hand / 220. For example, 70 gives about
        /// 0.32 before scaling. Pressing both directions applies both pushes, and they cancel.
        /// </summary>
        private void SetHandling(Vehicle veh)
        {
            if (Game.IsControlPressed(GTA.Control.ScriptPadRight) || Game.IsKeyPressed(Keys.D))
            {
                veh.ApplyForceRelative(new Vector3(hand / 220f * Tools.ScaleCoeffFPS, 0, 0), new Vector3(0, 0, 0), ForceType.MaxForceRot);
            }
            if (Game.IsControlPressed(GTA.Control.ScriptPadLeft) || Game.IsKeyPressed(Keys.A))
            {
                veh.ApplyForceRelative(new Vector3(-hand / 220f * Tools.ScaleCoeffFPS, 0, 0), new Vector3(0, 0, 0), ForceType.MaxForceRot);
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
