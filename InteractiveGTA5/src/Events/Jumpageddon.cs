/*
 * Runs a timed event that makes peds and vehicles within 300 units of the player jump on every
 * update. Execute reads a duration, passing 90 as the default, sets IsActive and starts a timer
 * whose finish action clears IsActive. OnUpdate draws one upward force for all peds and a separate
 * one for all vehicles each update, so everything of one kind in range gets the same lift in that
 * frame. Only grounded targets that are not attached qualify, so each one is pushed again only
 * after it lands.
 */
using GTA;
using GTA.Math;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class Jumpageddon : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "jumpageddon";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();

            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 90f);

            IsActive = true;

            ActivateJumpageddonTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateJumpageddonTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            var timerTaskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log("Jumpageddon ends");
                }
            };

            HelperServices.inst.scheduleManager.AppendTimerTask(timerTaskData);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            // The ped lift is 2 to 2.5, shared by every ped this update and scaled by
            // ScaleCoeffFPS when applied.
            float forceZ = 2 + (float)Tools.rnd.NextDouble() * 0.5f;

            Ped player = Game.Player.Character;

            Ped[] peds = World.GetNearbyPeds(player, 300);

            foreach (var p in peds)
            {
                // Only on-foot, unattached, non-animal peds on the ground qualify; airborne peds
                // are left alone until they land.
                if (HelperPeds.PedIsAnimal(p) || p.IsAttached() || !p.IsOnFoot || p.IsInAir)
                {
                    continue;
                }

                // Below 1.1 units a ped also gets a jump task, and below 5 it gets the upward
                // push, so a standing ped gets both.
                if (p.HeightAboveGround < 1.1f)
                {
                    p.Task.Jump();
                }

                if (p.HeightAboveGround < 5)
                {
                    p.ApplyForce(new Vector3(0, 0, forceZ * Tools.ScaleCoeffFPS), Vector3.Zero, ForceType.MaxForceRot);
                }
            }

            // The vehicle lift is 40 to 90, one draw for all vehicles, applied without
            // ScaleCoeffFPS and with ForceType.MinForce.
            forceZ = 40 + (float)Tools.rnd.NextDouble() * 50f;

            Vehicle[]  vehs = World.GetNearbyVehicles(player, 300);

            foreach (var v in vehs)
            {
                // Requiring all wheels down means a vehicle is pushed again only once it is back
                // on the ground.
                if (v == player.CurrentVehicle || v.IsAttached() || !v.IsOnAllWheels)
                {
                    continue;
                }
                v.ApplyForce(new Vector3(0, 0, forceZ), Vector3.Zero, ForceType.MinForce);
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd() => HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
