/*
 * Console command "player_thirst" sets the local player's thirst stat to a random percentage
 * between optional minimum and maximum arguments, converted to a 0..1 fraction.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using TheForest.Utils;
using forest_mod;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class ChangePlayerThirst : IConsoleCommand
    {
        public virtual string Id => "player_thirst";

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            float thirstMax = CommandsArgsReader.ReadFloat(argsList, 100f);
            // The minimum defaults to the maximum, and the +1 includes the maximum under the int
            // overload of Random.Range. For example, "100 20" gives 20..100 before scaling.
            float thirstAmount = UnityEngine.Random.Range((int)CommandsArgsReader.ReadFloat(argsList, thirstMax), (int)thirstMax + 1);
            // Converts the percentage to a fraction: 60 becomes 0.6.
            thirstAmount /= 100f;
            SetPlayerThirst(thirstAmount);
            WriteLogsEverywhere.Log($"Thirst set to {thirstAmount}");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            return CommandsValidator.IsValidFloat(argsList, 0f, 100f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 100f, true);
        }

        public void SetPlayerThirst(float thirstAmount)
        {
            LocalPlayer.Stats.Thirst = thirstAmount;
        }
    }
}
