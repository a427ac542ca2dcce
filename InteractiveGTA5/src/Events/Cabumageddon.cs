/*
 * Runs a timed chaos event that, while active, throws everything around the player on every
 * update. Execute reads a duration, passing 90 as the default, sets IsActive and starts a timer
 * whose finish action clears IsActive. Nothing in this class unregisters OnUpdate, so that flag is
 * what makes it do nothing afterwards. Each update ragdolls and shoves nearby non-animal peds and
 * shoves nearby vehicles other than the player's current one. It then sets off a pair of train
 * explosions through DoExplosions. DurationInSec and ForceEnd both go through the schedule manager
 * entry keyed by Id.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class Cabumageddon : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "cabumageddon";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 90f);

            IsActive = true;

            ActivateCabumageddonTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateCabumageddonTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            var timerTaskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Tools.Log("cabumageddon ends");
                }
            };

            // The timer task shares Id with the update handler, which is how DurationInSec and
            // ForceEnd find this activation.
            HelperServices.inst.scheduleManager.AppendTimerTask(timerTaskData);
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }

            Ped player = Game.Player.Character;

            // The 50-unit radius is fetched fresh each update, so peds walking into range are
            // caught on the next frame.
            Ped[] peds = World.GetNearbyPeds(player, 50);

            foreach (var p in peds)
            {
                if (HelperPeds.PedIsAnimal(p))
                {
                    continue;
                }

                // Ragdoll is switched on first for peds that have it disabled, so the ragdoll call
                // below can act on them.
                if (!p.CanRagdoll)
                {
                    p.CanRagdoll = true;
                }

                Function.Call(Hash.SET_PED_TO_RAGDOLL, p.Handle, 5000, -1, 1, 1, 1, 0);
                Function.Call(Hash.SET_PED_TO_RAGDOLL_ON_COLLISION, false, 1);
                Function.Call(Hash.SET_PED_CAN_RAGDOLL_FROM_PLAYER_IMPACT, 286);
                Function.Call(Hash.SET_PED_RAGDOLL_ON_COLLISION, p.Handle);

                // The linear force has random x and y in [1, 9) and z in [1, 6). For example,
                // draws of 0.5 give (5, 5, 3.5). Both it and the fixed offset (5, 13, 6.5) are
                // then scaled by ScaleCoeffFPS and halved.
                p.ApplyForce(new Vector3((1 + (float)Tools.rnd.NextDouble() * 8), (1 + (float)Tools.rnd.NextDouble() * 8), (1 + (float)Tools.rnd.NextDouble() * 5))* Tools.ScaleCoeffFPS * 0.5f, new Vector3(5, 13, 6.5f) * Tools.ScaleCoeffFPS * 0.5f, ForceType.MaxForceRot);
            }

            Vehicle[] vehs = World.GetNearbyVehicles(player, 50);

            foreach (var v in vehs)
            {
                if (v == player.CurrentVehicle)
                {
                    continue;
                }
                v.ApplyForce(new Vector3((1 + (float)Tools.rnd.NextDouble() * 8), (1 + (float)Tools.rnd.NextDouble() * 8), (1 + (float)Tools.rnd.NextDouble() * 5))* Tools.ScaleCoeffFPS * 0.5f, new Vector3(5, 13, 6.5f) * Tools.ScaleCoeffFPS * 0.5f, ForceType.MaxForceRot);
            }

            // Even odds each update: a weak blast (power 0.2, shake 0.02) on the positive-X side
            // of the player, or a strong one (power 4, shake 0.05) mirrored by sign -1.
            if (Tools.rnd.NextDouble() > 0.5)
            {
                DoExplosions(player, 0.2f, 0.02f, 1);
            }
            else
            {
                DoExplosions(player, 4f, 0.05f, -1);
            }
        }

        /// <summary>
        /// Places two explosions relative to the ped's position and heading. X is 25 to 50 units
        /// times sign and Z is 0.4 to 20 up. Y is +25 to +50 for the first and -25 to -50 for the
        /// second, so one lands ahead and one behind. Example: all draws at 0.5 with sign 1 give
        /// offsets (37.5, 37.5, 10.2) and (37.5, -37.5, 10.2).
        /// </summary>
        private void DoExplosions(Ped pp, float power, float shake, int sign)
        {
            World.AddExplosion(pp.GetOffsetPosition(new Vector3((25 + (float)Tools.rnd.NextDouble() * 25) * sign, 25 + (float)Tools.rnd.NextDouble() * 25, 0.4f + (float)Tools.rnd.NextDouble() * (20 - 0.4f))), ExplosionType.Train, power, shake, null, false, false);
            World.AddExplosion(pp.GetOffsetPosition(new Vector3((25 + (float)Tools.rnd.NextDouble() * 25) * sign, (-25) - (float)Tools.rnd.NextDouble() * 25, 0.4f + (float)Tools.rnd.NextDouble() * (20 - 0.4f))), ExplosionType.Train, power, shake, null, false, false);
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd() => HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
