/*
 * Lowers the player's wanted level by one star per run; it takes no arguments and always reports
 * success.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class WantedDown : IStoryModeConsoleCommand
    {
        public string Id => "wanted_down";

        public bool Execute(IEnumerable<string> args)
        {
            var player = GTA.Game.Player;

            player.WantedLevel--;

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
