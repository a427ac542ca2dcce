/*
 * Console command "player_feed" sets the local player's fullness to a random percentage between
 * optional minimum and maximum arguments, stored as a 0..1 fraction.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class ChangePlayerFullness : IConsoleCommand
    {
        public virtual string Id => "player_feed";

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            float fullnessMax = CommandsArgsReader.ReadFloat(argsList, 100f);
            // The minimum defaults to the maximum, and the +1 makes the maximum reachable under
            // the int overload of Random.Range.
            float fullnessAmount = UnityEngine.Random.Range((int)CommandsArgsReader.ReadFloat(argsList, fullnessMax), (int)fullnessMax + 1);
            // Converts a percentage to a fraction: 75 becomes 0.75.
            fullnessAmount /= 100f;
            SetPlayerFullness(fullnessAmount);
            WriteLogsEverywhere.Log($"Fullness set to {fullnessAmount}");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            return CommandsValidator.IsValidFloat(argsList, 0f, 100f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 100f, true);
        }

        public void SetPlayerFullness(float fullnessAmount)
        {
            // Receives the 0..1 value computed in Execute, not a percentage.
            TheForest.Utils.LocalPlayer.Stats.Fullness = fullnessAmount;
        }
    }
}
