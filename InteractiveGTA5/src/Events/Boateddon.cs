/*
 * Runs a timed rain of boats around the player. Execute reads a duration, marks the event active,
 * registers OnUpdate under Id and gives the duration to the schedule manager as a timer task.
 * While the player character exists and is alive, each update spawns boats from Boats into the
 * vehicles list about every 0.35 seconds and runs the falling logic over that list. The list is
 * emptied every 8 seconds. The timer's finish action clears IsActive and the list, so OnUpdate
 * returns at its first check from then on.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using ModHelper;
using System.Collections.Generic;
using static GTA.Native.Function;
using static GTA.Native.Hash;
using static InteractiveGTA5.EventsSharedData;

namespace InteractiveGTA5.Events
{
    public class Boateddon : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "boateddon";
        public bool IsActive { get; private set; }

        /// <summary>
        /// Models handed to HelperVehicles.CreateVehGeddon on each spawn tick.
        /// </summary>
        private List<VehicleHash> Boats { get; } = new List<VehicleHash>()
        {
            VehicleHash.Predator ,
            VehicleHash.Jetmax ,
            VehicleHash.Squalo ,
            VehicleHash.Suntrap ,
            VehicleHash.Tropic ,
            VehicleHash.Seashark ,
            VehicleHash.Speeder ,
            VehicleHash.Toro
        };
        /// <summary>
        /// Boats spawned since the last clear. CreateVehGeddon adds to this list and
        /// FallingCalcVehGeddon reads it. Clearing it only removes entries from the list.
        /// </summary>
        private readonly List<Vehicle> vehicles = new List<Vehicle>(40);

        private const float checkCreatePeriod = 0.35f;
        private const float checkClearPeriod = 8.00f;
        private float lastCheckCreateTime;
        private float lastCheckClearTime;

        public bool Execute(IEnumerable<string> args)
        {
            var argsIter = args?.GetEnumerator();
            // Duration in seconds, 120 when no argument is given.
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsIter, 120);
            // The counters are reset only on a fresh start. A repeat command while active keeps
            // the current spawn rhythm and only appends another timer task.
            if (!IsActive)
            {
                IsActive = true;
                // Starting the counter at the period makes the first eligible update spawn at once
                // instead of after 0.35 seconds.
                lastCheckCreateTime = checkCreatePeriod;
                lastCheckClearTime = 0f;
            }

            ActivateBoateddonTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateBoateddonTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    vehicles.Clear();
                    Tools.Log("Boateddon ends");
                }

            }, false);

        }

        private void OnUpdate(object sender, float dt)
        {
            var ped = GTA.Game.Player.Character;
            if (!IsActive || !ped.Exists() || !ped.IsAlive) { return; }
            // by period check and create boats
            if (lastCheckCreateTime < checkCreatePeriod)
            {
                lastCheckCreateTime += dt;
            }
            else
            {
                HelperVehicles.CreateVehGeddon(Boats, vehicles);
                lastCheckCreateTime = 0;
            }

            HelperVehicles.FallingCalcVehGeddon(vehicles);

            // Emptying the list every 8 seconds means FallingCalcVehGeddon only ever receives
            // boats spawned since the last clear.
            if (lastCheckClearTime >= checkClearPeriod)
            {
                vehicles.Clear();
                lastCheckClearTime = 0;
            }
            else
            {
                lastCheckClearTime += dt;
            }
        }
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }

    }
}
