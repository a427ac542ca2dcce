/*
 * Makes the player's vehicle far tougher for a timed period. It reads a duration and a power,
 * repairs the last vehicle, and sets the player vehicle damage and defense modifiers to that
 * power. While IsActive, OnUpdate repairs any damage and reapplies both modifiers every tick, and
 * the finish action resets both modifiers to 1.
 */
using System.Collections.Generic;
using GTA.Math;
using GTA.Native;
using ModHelper;

namespace InteractiveGTA5.Events
{
    public class VehicleAsTank : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        /// <summary>
        /// The multiplier read in Execute and used by both the start-up call and OnUpdate.
        /// </summary>
        private float power;
        public string Id => "vehicle_as_tank";

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            ModHelper.CommandArgsReader reader = HelperServices.inst.commandArgsReader;
            // Arguments are read in order, duration first (default 120) and then power (default
            // 999), so power cannot be given without a duration before it.
            float timer = reader.ReadFloat(enumerator, 120f);
            this.power = reader.ReadFloat(enumerator, 999f);
            IsActive = true;
            ActivateVehicleAsTankTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateVehicleAsTankTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(this.Id, OnUpdate);
            var player = GTA.Game.Player;
            // The repair is skipped when the player has no last vehicle.
            var v = player.Character.LastVehicle;
            v?.Repair();
            Function.Call(Hash.SET_PLAYER_VEHICLE_DAMAGE_MODIFIER, player.Handle, power);
            Function.Call(Hash.SET_PLAYER_VEHICLE_DEFENSE_MODIFIER, player.Handle, power);
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = this.Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // The player object was captured when the timer was set up, so the reset
                    // targets that same player handle.
                    IsActive = false;
                    Function.Call(Hash.SET_PLAYER_VEHICLE_DAMAGE_MODIFIER, player.Handle, 1f);
                    Function.Call(Hash.SET_PLAYER_VEHICLE_DEFENSE_MODIFIER, player.Handle, 1f);
                    Tools.Log("VehicleAsTank ends");
                }
            }, false);

        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }
            var player = GTA.Game.Player;
            var v = player.Character.LastVehicle;
            // Repairs only when damaged, so an intact vehicle is not repaired again every frame.
            if (v != null && v.IsDamaged)
                v.Repair();
            Function.Call(Hash.SET_PLAYER_VEHICLE_DAMAGE_MODIFIER, player.Handle, power);
            Function.Call(Hash.SET_PLAYER_VEHICLE_DEFENSE_MODIFIER, player.Handle, power);
        }
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
