/*
 * Empties the world of ambient life for a timed period. At start it clears the wanted level,
 * forces blizzard weather and a blackout, and turns off random events, cops and traffic
 * generation. It also deletes non-persistent vehicles and peds, sparing the player and the
 * player's last vehicle. The density and budget natives last only a frame, so OnUpdate reapplies
 * them every tick while IsActive is true, along with stopping the prison alarm and terminating
 * several ambient scripts. The timer task's finish action clears IsActive and restores the flags,
 * densities, budgets and blackout.
 */
using System.Collections.Generic;
using GTA.Native;
using ModHelper;

namespace InteractiveGTA5.Events
{
    public class PedsVanish : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "peds_vanish";

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            // The duration defaults to 120 when no argument is read.
            float timer = HelperServices.inst.commandArgsReader.ReadFloat(enumerator, 120f);
            IsActive = true;
            ActivatePedsVanishTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivatePedsVanishTimer(float timer)
        {
            // OnUpdate is registered before the world is emptied, so per-frame suppression begins
            // on the next tick.
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(this.Id, OnUpdate);
            GTA.Game.Player.WantedLevel = 0;
            Function.Call(Hash.SET_WEATHER_TYPE_NOW_PERSIST, "BLIZZARD");
            Function.Call(Hash.SET_RANDOM_EVENT_FLAG, false);
            Function.Call(Hash.SET_GARBAGE_TRUCKS, false);
            Function.Call(Hash.SET_RANDOM_BOATS, false);
            Function.Call(Hash.SET_CREATE_RANDOM_COPS, false);
            Function.Call(Hash.SET_PED_PATHS_IN_AREA, 0f, 0f, 0f, 0f, 0f, 0f, false);
            // These THIS_FRAME multipliers last a single frame, which is why OnUpdate keeps
            // setting them to zero.
            Function.Call(Hash.SET_SCENARIO_PED_DENSITY_MULTIPLIER_THIS_FRAME, 0f, 0f);
            Function.Call(Hash.SET_PED_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.SET_RANDOM_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.SET_ALL_VEHICLE_GENERATORS_ACTIVE_IN_AREA, 0f, 0f, 0f, 0f, 0f, 0f, 0, 0);

            // The alarm zone and scenario groups are enabled here. OnUpdate then stops the alarm
            // and terminates the same-named scripts each tick, and the finish action disables them
            // again.
            Function.Call(Hash.SET_ZONE_ENABLED, "PRISON_ALARMS", true);
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_prison");
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_prisonerlift");
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "am_prison");
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_lossantosintl");
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_armybase");
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "golf_ai_foursome");
            Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "golf_ai_foursome_putting");
            Function.Call(Hash.SET_PED_NON_CREATION_AREA, 0f, 0f, 0f, 0f, 0f, 0f);
            Function.Call(Hash.CLEAR_PED_NON_CREATION_AREA);
            Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, false);
            GTA.World.Blackout = true;
            var playerPed = GTA.Game.Player.Character;
            // When the player has no last vehicle, the comparison handle falls back to 0.
            var lastVehId = playerPed.LastVehicle?.Handle ?? 0;
            var vehList = GTA.World.GetAllVehicles();
            foreach (var veh in vehList)
            {
                if (lastVehId != veh.Handle)
                {
                    // A vehicle is deleted when it is fully empty or carries passengers. A vehicle
                    // with a driver and no passengers is kept, and persistent vehicles are kept in
                    // every case; for example, driver only means kept, while driver plus one
                    // passenger means deleted.
                    if ((veh.PassengerCount == 0 && veh.Driver == null) || veh.PassengerCount > 0)
                    {
                        if (!veh.IsPersistent)
                        {
                            veh.Delete();
                        }

                    }
                }
            }
            var pedList = GTA.World.GetAllPeds();

            // Every non-persistent ped except the player is removed, including the drivers of the
            // vehicles kept above.
            foreach (var ped in pedList)
            {
                if (!ped.IsPersistent && playerPed != ped)
                {
                    ped.Delete();
                }
            }
            // The shared callback is invoked only if some other code has assigned it.
            EventsSharedData.GlobalRemoveIsPersistentPedsFromAllAttack?.Invoke();
            // The finish action undoes the start-up settings, setting ped and vehicle budgets back
            // to 3 and density multipliers back to 1.
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = this.Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    Function.Call(Hash.SET_RANDOM_EVENT_FLAG, true);
                    Function.Call(Hash.SET_GARBAGE_TRUCKS, true);
                    Function.Call(Hash.SET_RANDOM_BOATS, true);
                    Function.Call(Hash.SET_CREATE_RANDOM_COPS, true);
                    Function.Call(Hash.SET_SCENARIO_PED_DENSITY_MULTIPLIER_THIS_FRAME, 1f, 1f);
                    Function.Call(Hash.SET_PED_DENSITY_MULTIPLIER_THIS_FRAME, 1f);
                    Function.Call(Hash.SET_RANDOM_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 1f);
                    Function.Call(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 1f);
                    Function.Call(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 1f);
                    Function.Call(Hash.SET_VEHICLE_POPULATION_BUDGET, 3);
                    Function.Call(Hash.SET_PED_POPULATION_BUDGET, 3);
                    Function.Call(Hash.SET_ALL_VEHICLE_GENERATORS_ACTIVE_IN_AREA, false);
                    Function.Call(Hash.SET_ZONE_ENABLED, "PRISON_ALARMS", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_prison", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_prisonerlift", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "am_prison", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_lossantosintl", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "re_armybase", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "golf_ai_foursome", false);
                    Function.Call(Hash.SET_SCENARIO_GROUP_ENABLED, "golf_ai_foursome_putting", false);
                    Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, false);
                    GTA.World.Blackout = false;
                    Tools.Log("PedsVanish ends");
                }
            });

        }
        /// <summary>
        /// Runs every frame while the event is active, reasserting blackout and a zero wanted level
        /// so neither can come back during the event.
        /// </summary>
        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
            {
                return;
            }
            GTA.World.Blackout = true;
            GTA.Game.Player.WantedLevel = 0;
            // Budgets of 0 and zero densities keep replacements for the deleted peds and vehicles
            // from spawning.
            Function.Call(Hash.SET_VEHICLE_POPULATION_BUDGET, 0);
            Function.Call(Hash.SET_PED_POPULATION_BUDGET, 0);
            Function.Call(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.SET_RANDOM_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 0f);
            Function.Call(Hash.STOP_ALARM, "PRISON_ALARMS", true);
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "re_prison");
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "re_prisonerlift");
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "am_prison");
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "re_lossantosintl");
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "re_armybase");
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "golf_ai_foursome");
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "golf_ai_foursome_putting");
            // These suppressions cover only the next frame, so they are issued on every tick.
            Function.Call(Hash.SUPPRESS_SHOCKING_EVENTS_NEXT_FRAME);
            Function.Call(Hash.SUPPRESS_AGITATION_EVENTS_NEXT_FRAME);
        }

        /// <summary>
        /// The duration comes from the schedule manager's timer task under Id.
        /// </summary>
        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        /// <summary>
        /// Ending the timer task early leads into the same finish action that restores the world.
        /// </summary>
        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
