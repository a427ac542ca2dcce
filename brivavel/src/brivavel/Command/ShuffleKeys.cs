/*
 * Console command with the id shuffle_wasd. Its Execute and argument check both return true
 * without reading the arguments or changing any game state.
 */
using HarmonyLib;
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace brivavel.Command
{
    class ShuffleKeys : IConsoleCommand
    {
        public string Id => "shuffle_wasd";

        public bool Execute(IEnumerable<string> args)
        {
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
