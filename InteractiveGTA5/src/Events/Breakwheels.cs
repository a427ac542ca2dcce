/*
 * Bursts every tire of the player's last vehicle, if there is one, after allowing its tires to
 * burst.
 */
using System.Collections.Generic;
using GTA;
using GTA.Native;

namespace InteractiveGTA5.Events
{
    public class Breakwheels : IStoryModeConsoleCommand
    {
        public string Id => "break_wheels";

        public bool Execute(IEnumerable<string> args)
        {
            Vehicle veh = Game.Player.Character.LastVehicle;

            if (veh != null)
            {
                veh.CanTiresBurst = true;

                // Tire indices 0 through 7 are passed to the burst native, whatever the vehicle's
                // actual wheel count.
                for (int i = 0; i < 8; i++)
                {
                    Function.Call(Hash.SET_VEHICLE_TYRE_BURST, veh, i, 1, 1000f);
                }
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
