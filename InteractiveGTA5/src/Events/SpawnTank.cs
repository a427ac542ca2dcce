/*
 * Spawns a Rhino in front of the player through HelperVehicles.SpawnVehForward, passing the
 * requesting user's name; the data-less Execute overload returns false and spawns nothing.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    /// <summary>
    /// Спавнит танк перед игроком
    /// </summary>
    public class SpawnTank : IStoryModeConsoleCommandWithData
    {
        public string Id => "spawn_tank";

        public bool Execute(IEnumerable<string> args) => false;

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            HelperVehicles.SpawnVehForward(GTA.VehicleHash.Rhino, data.Username, 5f, 90f);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
