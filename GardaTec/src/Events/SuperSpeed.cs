/*
 * Console command that speeds up the player for a timed period. Execute reads a duration (default
 * 30 seconds) and a multiplier (default 1), sets isActive, registers OnUpdate under "super_speed"
 * and appends a timer task that resets both multipliers to 1 and clears the flag. While active,
 * OnUpdate applies the multiplier to running and swimming each update. While sprinting on foot in
 * a plain stance, it also snaps a high ped down to the ground and pushes it forward.
 */
using GTA;
using GTA.Math;
using ModHelper;
using ModHelper.Interfaces;
using GardaTec.Services;
using System.Collections.Generic;
using GardaTec.Tools;
using Control = GTA.Control;

namespace GardaTec.Events
{
    internal class SuperSpeed : IConsoleCommand
    {
        public string Id => "super_speed";

        private readonly ServiceProvider serviceProvider = ServiceProvider.inst;

        private bool isActive = false;
        /// <summary>
        /// Shared by Execute and OnUpdate; a later Execute overwrites it even while the effect is
        /// running.
        /// </summary>
        private float speedCoeff = 1f;

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            var commandArgsReader = serviceProvider.commandArgsReader;

            var timer = commandArgsReader.ReadInt(argsEnumerator, 30);
            speedCoeff = commandArgsReader.ReadFloat(argsEnumerator, 1f);

            if (!isActive) isActive = true;
            ActivateSuperSpeedTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!isActive) return;

            var player = Game.Player;
            var ped = player.Character;

            player.SetRunSpeedMultThisFrame(speedCoeff);
            player.SetSwimSpeedMultThisFrame(speedCoeff);

            // The steps below run only while sprint is held and the ped is alive, out of any
            // vehicle, and not getting up, climbing, entering cover, falling, jumping or
            // parachuting.
            if (!Game.IsControlPressed(Control.Sprint)) return;
            
            if (ped.IsDead || ped.IsInVehicle()) 
                return;

            if (ped.IsGettingUp || ped.IsClimbing || ped.IsGoingIntoCover ||
                ped.IsInParachuteFreeFall || ped.IsFalling ||
                ped.ParachuteState == ParachuteState.Deploying ||
                ped.ParachuteState == ParachuteState.Gliding ||
                ped.ParachuteState == ParachuteState.LandingOrFallingToDoom ||
                ped.IsJumping) 
                return;

            // Above 2 units, a 10-unit downward raycast that ignores the ped looks for the ground.
            // On a hit, the ped is placed at the hit point raised by the model's bounding-box Y
            // size plus 0.05; a miss leaves it in place.
            var height = ped.HeightAboveGround;
            if (height > 2f)
            {
                var res = World.Raycast(ped.Position, new Vector3(0, 0, -1), 10f, IntersectFlags.Everything, ped);
                var dim = ped.Model.Dimensions;
                float playerHeight = Vector3.Subtract(dim.Item2, dim.Item1).Y;

                if (res.DidHit)
                {
                    ped.PositionNoOffset = res.HitPosition + new Vector3(0, 0, playerHeight + .05f); 
                }
            }

            // The force points along the normalized forward vector with size 0.3 × speedCoeff ×
            // ScaleCoeffFPS. For example, speedCoeff 2 gives 0.6 before the FPS scale.
            if (ped.IsOnFoot && !ped.IsInAir && height < 1.4f)
            {
                var unit = ped.ForwardVector.Normalized;
                ped.ApplyForce(unit * 0.3f * speedCoeff * MathHelper.ScaleCoeffFPS, Vector3.Zero, ForceType.MaxForceRot);
            }
        }

        public void ActivateSuperSpeedTimer(int timer)
        {
            serviceProvider.eventEmitter.ReplaceOrAddOnUpdateHandler("super_speed", OnUpdate);

            serviceProvider.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,

                finishAction = () =>
                {
                    var player = Game.Player;

                    player.SetRunSpeedMultThisFrame(1f);
                    player.SetSwimSpeedMultThisFrame(1f);
                    isActive = false;
                    serviceProvider.logger.LogInfo("Super speed timer ends");
                }
            });
        }
    }
}
