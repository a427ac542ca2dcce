/*
 * Spawns a random work or service vehicle in front of the player, chosen from the local cars list
 * and tagged with the requesting user's name from the event data.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class SpawnRandomIndustrial : IStoryModeConsoleCommandWithData
    {
        public string Id => "spawn_random_industrial";

        /// <summary>
        /// Without event data the command returns false and spawns nothing.
        /// </summary>
        public bool Execute(IEnumerable<string> args) => false;

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            HelperVehicles.SpawnRandomVehForward(cars, data.Username);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        /// <summary>
        /// Candidate pool of 22 model hashes handed to SpawnRandomVehForward; adding or removing an
        /// entry changes what can appear. It is protected, so a subclass can read it.
        /// </summary>
        protected readonly List<GTA.VehicleHash> cars = new List<GTA.VehicleHash>
        {
            GTA.VehicleHash.Airbus,
            GTA.VehicleHash.Airtug,
            GTA.VehicleHash.Brickade,
            GTA.VehicleHash.Bulldozer,
            GTA.VehicleHash.Bus,
            GTA.VehicleHash.CableCar,
            GTA.VehicleHash.Caddy,
            GTA.VehicleHash.Caddy2,
            GTA.VehicleHash.Coach,
            GTA.VehicleHash.Forklift,
            GTA.VehicleHash.Mower,
            GTA.VehicleHash.RentalBus,
            GTA.VehicleHash.Ripley,
            GTA.VehicleHash.TourBus,
            GTA.VehicleHash.Tractor,
            GTA.VehicleHash.Tractor2,
            GTA.VehicleHash.Tractor3,
            GTA.VehicleHash.Trash,
            GTA.VehicleHash.Trash2,
            GTA.VehicleHash.UtilityTruck,
            GTA.VehicleHash.UtilityTruck2,
            GTA.VehicleHash.UtilityTruck3,
        };
    }
}
