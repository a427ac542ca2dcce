/*
 * Explodes every vehicle returned by World.GetAllVehicles in one call, including any vehicle the
 * player is using. Arguments are ignored and it always returns true.
 */
using GTA;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class ExplodeCars : IStoryModeConsoleCommand
    {
        public string Id => "explode_cars";

        public bool Execute(IEnumerable<string> args)
        {
            var vehicles = World.GetAllVehicles();
            foreach (var vehicle in vehicles)
            {
                vehicle.Explode();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
