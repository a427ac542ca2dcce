/*
 * Makes the local character fall by calling its Fall method through Harmony's Traverse with the
 * arguments 8f and 0f, and always reports success.
 */
using HarmonyLib;
using ModHelper.Interfaces;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using System.Collections.Generic;

namespace peak_standalone.Commands
{
    // ReSharper disable once UnusedType.Global
    internal class Knockdown : SyncLocalCommand, IInternalStandaloneCommand, IConsoleCommand
    {
        public string Id => "knockdown";

        public bool Execute(IEnumerable<string> args)
        {
            Traverse.Create(Character.localCharacter).Method("Fall", 8f, 0f).GetValue();

            return true;
        }
    }
}
