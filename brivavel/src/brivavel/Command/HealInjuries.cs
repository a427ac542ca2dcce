/*
 * Clears every injury on the player through the injury module when run, ignoring any arguments and
 * always returning true.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

/// <summary>
/// Command to heal player injuries
/// </summary>
namespace brivavel.Command
{
    class HealInjuries : IConsoleCommand
    {
        public string Id => "heal_all_injuries";

        public bool Execute(IEnumerable<string> args)
        {
            HealAllInjuries();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void HealAllInjuries()
        {
            // Resetting is left entirely to the game's injury module; this command adds only the
            // log line below.
            Game.PlayerInjuryModule.ResetInjuries();
            LoggerFactory.Logger.Log("All injuries are healed");
        }
    }
}
