/*
 * Command that reads one float from its arguments and adds that amount to the local character
 * through AddExtraStamina. The value is passed on as read, with no range check; ReadFloat is given
 * 0.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using peak_standalone.Services;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Commands.Base;
using Zorro.Core;

namespace peak_standalone.Commands
{
    internal class AddBonusStamina : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "add_bonus_stamina";

        public bool Execute(IEnumerable<string> args)
        {
            float bonus = ArgsReaderFactory.NewReader(args).ReadFloat(0);
            Character.localCharacter.AddExtraStamina(bonus);
            return true; // exit fast
        }
    }
}
