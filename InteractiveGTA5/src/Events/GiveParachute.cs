/*
 * Gives the player character a parachute through the weapon inventory on each run; it takes no
 * arguments and always reports success.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class GiveParachute : IStoryModeConsoleCommand
    {
        public string Id => "give_parachute";

        public bool Execute(IEnumerable<string> args)
        {
            var player = GTA.Game.Player.Character;
            player.Weapons.Give(GTA.WeaponHash.Parachute, 1, true, true);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
