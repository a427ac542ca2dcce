/*
 * Raises the player's wanted level by a count read from the first argument, 1 by default, one star
 * per loop pass.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class WantedUp : IStoryModeConsoleCommand
    {
        public string Id => "wanted_up";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnumerator = args?.GetEnumerator();
            var addCount = HelperServices.inst.commandArgsReader.ReadInt(argEnumerator, 1);

            // A count of zero or less skips the loop and leaves the level unchanged.
            for (int i = 0; i < addCount; i++)
            {
                var player = GTA.Game.Player;
                player.WantedLevel++;
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
