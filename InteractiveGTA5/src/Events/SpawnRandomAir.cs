/*
 * Spawns a random air vehicle in front of the player from the HelperVehicles.Airs list, passing
 * the requesting user's name from the event data.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Спавнит случайный воздушный транспорт перед игроком
    /// </summary>
    public class SpawnRandomAir : IStoryModeConsoleCommandWithData
    {
        public string Id => "spawn_random_air";

        /// <summary>
        /// The data-less overload returns false and spawns nothing; only the overload with event
        /// data spawns.
        /// </summary>
        public bool Execute(IEnumerable<string> args) => false;

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            HelperVehicles.SpawnRandomVehForward(HelperVehicles.Airs, data.Username);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
