/*
 * Console command that toggles a trait by the name in its first argument. It parses the argument
 * as a TraitType and, through the shared TraitService, removes the trait when it is already active
 * or adds it otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class AddTrait : IConsoleCommand
    {
        public virtual string Id => "add_trait";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var trait = Game.ParseEnum<TraitType>(args.First());
            if (TraitServiceFactory.Instance.IsTraitActive(trait))
            {
                TraitServiceFactory.Instance.RemoveTrait(trait);
            }
            else
            {
                TraitServiceFactory.Instance.AddTrait(trait);
            }

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
