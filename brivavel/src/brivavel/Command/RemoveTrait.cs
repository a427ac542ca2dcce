/*
 * Console command that parses its first argument as a TraitType and asks the shared TraitService
 * to remove it. Unlike add_trait, it never adds the trait.
 */
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class RemoveTrait : IConsoleCommand
    {
        public virtual string Id => "remove_trait";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var trait = Game.ParseEnum<TraitType>(args.First());
            TraitServiceFactory.Instance.RemoveTrait(trait);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
