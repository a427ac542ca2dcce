/*
 * Repairs the player's last vehicle once and does nothing when there is none. Any arguments are
 * accepted and no timer is used.
 */
using GTA;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class VehicleRepair : IStoryModeConsoleCommand
    {
        public string Id { get { return "vehicle_repair"; } }
        public bool Execute(IEnumerable<string> args)
        {
            GTA.Game.Player.Character.LastVehicle?.Repair();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
