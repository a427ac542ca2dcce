/*
 * Spawns a random vehicle from vehicleList through HelperVehicles.SpawnVehForward, passing the
 * user name from the event data. The overload without data does nothing and returns false.
 */
using EventsIO.Interfaces;
using GTA;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class GiveVehicle : IStoryModeConsoleCommandWithData
    {
        public string Id => "give_vehicle";

        public bool Execute(IEnumerable<string> args)
        {
            return false;
        }

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            string vehicle = vehicleList[Tools.rnd.Next(vehicleList.Length)];
            Tools.Log("vehicle: " + vehicle);
            // Case-insensitive parse against VehicleHash member names. A name with no match is
            // logged and the command returns false.
            if (!Enum.TryParse(vehicle, true, out VehicleHash result))
            {
                Tools.Log("invalid vehicle name " + vehicle);
                return false;
            }

            HelperVehicles.SpawnVehForward(result, data.Username);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {

            return true;
        }

        /// <summary>
        /// Entries must spell VehicleHash member names for the parse to succeed.
        /// </summary>
        private readonly string[] vehicleList = new string[] { "ADDER", "BANSHEE2", "BULLET", "CHEETAH", "ENTITYXF", "FMJ", "INFERNUS", "OSIRIS", "REAPER", "T20", "TURISMOR", "VACCA", "VOLTIC", "ZENTORNO" };
    }

}
