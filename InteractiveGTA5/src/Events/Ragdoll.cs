/*
 * Knocks the player into ragdoll once, and refuses with false when the player is an animal or in a
 * vehicle.
 */
namespace InteractiveGTA5.Events
{
    using GTA;
    using GTA.Native;

    using ModHelper;
    using ModHelper.Interfaces;

    using System.Collections.Generic;

    public class Ragdoll : IStoryModeConsoleCommand, IConsoleCommand
    {
        public string Id { get { return "ragdoll"; } }

        public bool Execute(IEnumerable<string> args)
        {
            var ped = Game.Player.Character;
            if (EventsSharedData.GlobalAnimal || ped.IsInVehicle())
            {
                Tools.LogWarning("command " + Id + ", ped in veh or animal");
                return false;
            }

            // The native's ragdoll times are 600 and 2000 ms, with ragdoll type 0.
            Function.Call(Hash.SET_PED_TO_RAGDOLL, ped.Handle, 600, 2000, 0, true, false, false);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
