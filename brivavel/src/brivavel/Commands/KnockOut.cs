/*
 * Puts the local player's movement into the knockout state by calling SetKnockOutState through
 * Harmony reflection; knock_out takes no arguments and always reports success.
 */
using HarmonyLib;
using System.Collections.Generic;

namespace brivavel.Commands
{
    class KnockOut : Interfaces.IInternalStandaloneCommand, ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "knock_out";

        public bool Execute(IEnumerable<string> args)
        {
            Traverse.Create(GameUtils.GetCurrentPlayer().Movement).Method("SetKnockOutState", KnockoutState.Knockout).GetValue();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
