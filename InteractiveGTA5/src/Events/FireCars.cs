/*
 * Runs a timed event that, about once a second, lowers the engine health of every vehicle in the
 * world to -700, skipping the player's last vehicle. Each handle is recorded in ignored after its
 * first pass, so a vehicle is handled once per activation and a later repair is not undone.
 * Execute reads a duration, passing 90 as the default, creates a fresh ignored list and starts the
 * timer. The finish action clears IsActive and nulls the list, and the IsActive guard in OnUpdate
 * keeps it from reading the null list.
 */
using GTA;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class FireCars : IStoryModeConsoleCommand, IConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "fire_cars";
        public bool IsActive { get; private set; }

        private const int checkPeriod = 1;
        private float lastCheckTime;

        /// <summary>
        /// Handles already processed in this activation; null before the first activation and after
        /// each finish.
        /// </summary>
        private List<int> ignored;

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> enumerator = args?.GetEnumerator();
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 90f);
            IsActive = true;

            ActivateFireCarsTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void ActivateFireCarsTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            ignored = new List<int>(30);

            // Starting at the period makes the first active update run a pass immediately.
            lastCheckTime = checkPeriod;

            var timerTaskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    ignored = null;
                    Tools.Log("FireCars ends");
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

            if (lastCheckTime < checkPeriod)
            {
                lastCheckTime += dt;
                return;
            }

            lastCheckTime = 0;

            // LastVehicle rather than CurrentVehicle, so the car the player has just left is
            // spared as well.
            Vehicle playerVeh = Game.Player.Character.LastVehicle;

            var vehs = World.GetAllVehicles();

            foreach (var veh in vehs)
            {
                if (veh == playerVeh || ignored.Contains(veh.Handle))
                {
                    continue;
                }

                // Only lowers health; a vehicle already at or below -700 keeps its value.
                if (veh.EngineHealth > -700)
                {
                    veh.EngineHealth = -700;
                }

                // Recorded even when health was already low enough, so the vehicle is not checked
                // again.
                ignored.Add(veh.Handle);
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd() => HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }
}
