/*
 * Runs a timed event that repeatedly hands a fixed list of vehicle models and a shared tracked
 * list to HelperVehicles while the player is alive. Execute reads a duration, passing 90 as the
 * default, sets IsActive and starts a timer whose finish action clears IsActive and the tracked
 * list. OnUpdate keeps two separate accumulators. Every 0.35 s it calls CreateVehGeddon with the
 * model list and the tracked list, on every update it passes the tracked list to
 * FallingCalcVehGeddon, and every 8 s it empties that list. The vehicles list is the only state
 * the two helper calls share.
 */
using GTA;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class Carmageddon : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id { get; } = "carmageddon";
        public bool IsActive { get; private set; }

        private const float checkCreatePeriod = 0.35f;
        private const float checkClearPeriod = 8f;
        private float lastCheckCreateTime;
        private float lastCheckClearTime;

        /// <summary>
        /// Shared by both HelperVehicles calls; clearing it only drops the references held here,
        /// and nothing in this class deletes the vehicles.
        /// </summary>
        private readonly List<Vehicle> vehicles = new List<Vehicle>(40);

        private List<VehicleHash> Cars { get; } = new List<VehicleHash>()
        {
            VehicleHash.FireTruck,
            VehicleHash.Bulldozer,
            VehicleHash.Daemon,
            VehicleHash.Thrust,
            VehicleHash.Blade,
            VehicleHash.Dukes,
            VehicleHash.Picador,
            VehicleHash.Stalion,
            VehicleHash.Marshall,
            VehicleHash.Rebel,
            VehicleHash.Baller,
            VehicleHash.Cavalcade,
            VehicleHash.Granger,
            VehicleHash.Asea,
            VehicleHash.Emperor,
            VehicleHash.Taxi,
            VehicleHash.Alpha,
            VehicleHash.Minivan
        };

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 90f);
            IsActive = true;
            ActivateCarmageddonTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateCarmageddonTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // Starting the create counter at the period makes the first active update call
            // CreateVehGeddon at once; the clear counter starts at zero, so the first clear comes
            // 8 s in.
            lastCheckCreateTime = checkCreatePeriod;
            lastCheckClearTime = 0;

            var timerTaskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    vehicles.Clear();
                    Tools.Log("Carmageddon ends");
                }
            };

            HelperServices.inst.scheduleManager.AppendTimerTask(timerTaskData);
        }

        private void OnUpdate(object sender, float dt)
        {
            Ped player = Game.Player.Character;
            // While the player is missing or dead these accumulators stop advancing, so nothing is
            // created or cleared until the player is back.
            if (!IsActive || !player.Exists() || !player.IsAlive)
            {
                return;
            }

            Tools.Debug($"{World.VehicleCount}", 1500);

            // Accumulate-then-fire: at dt of about 0.0167 (60 fps) the counter reaches 0.35 after
            // about 21 frames, the next frame calls the helper, and the counter restarts at 0.
            if (lastCheckCreateTime < checkCreatePeriod)
            {
                lastCheckCreateTime += dt;
            }
            else
            {
                Tools.DebugLog("CreateVeh");
                HelperVehicles.CreateVehGeddon(Cars, vehicles);
                lastCheckCreateTime = 0;
            }

            // Runs on every active update, independent of both counters.
            HelperVehicles.FallingCalcVehGeddon(vehicles);

            if (lastCheckClearTime < checkClearPeriod)
            {
                lastCheckClearTime += dt;
                return;
            }
            else
            {
                vehicles.Clear();
                lastCheckClearTime = 0;
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd() => HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
