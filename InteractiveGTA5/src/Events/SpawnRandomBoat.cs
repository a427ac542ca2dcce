/*
 * Spawns a random boat in front of the player from the HelperVehicles.Boats list, passing the
 * requesting user's name from the event data.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Спавнит случайную лодку перед игроком
    /// </summary>
    public class SpawnRandomBoat : IStoryModeConsoleCommandWithData
    {
        public string Id => "spawn_random_boat";

        /// <summary>
        /// The data-less overload returns false and spawns nothing; only the overload with event
        /// data spawns.
        /// </summary>
        public bool Execute(IEnumerable<string> args) => false;

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            HelperVehicles.SpawnRandomVehForward(HelperVehicles.Boats, data.Username);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
