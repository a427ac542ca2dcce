/*
 * Console command "player_heal" sets the local player's health to a random whole number between an
 * optional minimum and maximum. Both default to 100, so a call with no arguments gives exactly
 * 100.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using TheForest.Utils;
using forest_mod;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class ChangePlayerHP : IConsoleCommand
    {
        public virtual string Id => "player_heal";

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            float healthMax = CommandsArgsReader.ReadFloat(argsList, 100f);
            // The second argument is the minimum and defaults to the maximum. The upper bound gets
            // +1 because Random.Range(int, int) excludes its maximum. For example, "80 50" gives
            // 50..80.
            float healthAmount = UnityEngine.Random.Range((int)CommandsArgsReader.ReadFloat(argsList, healthMax), (int)healthMax + 1);
            SetPlayerHP(healthAmount);
            WriteLogsEverywhere.Log($"Health set to {healthAmount}");
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // The maximum comes first, then the minimum. Each must lie in 0..100 and may be
            // omitted.
            return CommandsValidator.IsValidFloat(argsList, 0f, 100f, true)
                && CommandsValidator.IsValidFloat(argsList, 0f, 100f, true);
        }

        public void SetPlayerHP(float healthAmount)
        {
            LocalPlayer.Stats.Health = healthAmount;
        }
    }
}
