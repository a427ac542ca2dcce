/*
 * Console command that parses its first argument as an AbilityType, logs it and passes it to
 * Game.SetWeapon with a second argument of true. It always reports success.
 */
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class ChangeWeapon : IConsoleCommand
    {
        public virtual string Id => "change_weapon";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var abilityType = Game.ParseEnum<AbilityType>(args.First());

            LoggerFactory.Logger.Log($"ChangeWeapon found {abilityType}");
            Game.SetWeapon(abilityType, true);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
