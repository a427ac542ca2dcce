/*
 * Randomizes the local character's cosmetics. It ignores its arguments and always returns true.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;

namespace peak_standalone.Commands
{
    internal class RandomizeCustomization : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "randomize_cosmetics";

        public bool Execute(IEnumerable<string> args)
        {
            Character.localCharacter.refs.customization.RandomizeCosmetics();
            return true;
        }
    }
}
