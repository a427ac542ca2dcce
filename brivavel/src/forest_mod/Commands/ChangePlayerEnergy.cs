/*
 * Console command "player_energy" sets the local player's energy to a random whole value between
 * an optional minimum and maximum given as arguments.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using TheForest.Utils;
using forest_mod;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class ChangePlayerEnergy : IConsoleCommand
    {
        public virtual string Id => "player_energy";

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            float energyMax = CommandsArgsReader.ReadFloat(argsList, 100f);
            // The second argument is the minimum and defaults to the maximum. The int overload of
            // Random.Range excludes its upper bound, hence the +1. Example: max 100 and min 40
            // give 40..100, and "100" alone gives exactly 100.
            float energyAmount = UnityEngine.Random.Range((int)CommandsArgsReader.ReadFloat(argsList, energyMax), (int)energyMax + 1);
            SetPlayerEnergy(energyAmount);
            WriteLogsEverywhere.Log($"Energy set to {energyAmount}");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // When given, both the maximum and the minimum must lie in 0..100.
            return CommandsValidator.IsValidFloat(argsList, 0f, 100f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 100f, true);
        }

        public void SetPlayerEnergy(float energyAmount)
        {
            LocalPlayer.Stats.Energy = energyAmount;
        }
    }
}
