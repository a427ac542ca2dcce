/*
 * Console command that ignores its arguments and asks the shared TraitService to clear both saved
 * character traits. It always reports success.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class RemoveAllTraits : IConsoleCommand
    {
        public virtual string Id => "remove_all_traits";

        public virtual bool Execute(IEnumerable<string> args)
        {
            TraitServiceFactory.Instance.ClearTraits();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
