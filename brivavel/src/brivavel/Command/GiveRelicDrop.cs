/*
 * Console command that reads a relic name and then a flag from one argument enumerator. It asks
 * Game.GiveRelicDrop for that relic with a mod type chosen from the flag.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class GiveRelicDrop : IConsoleCommand
    {
        public virtual string Id => "give_relic_drop";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var reader = CommandArgsReaderFactory.Reader;
            var iter = args?.GetEnumerator();

            var relic = Game.ParseEnum<RelicType>(reader.ReadString(iter));
            var modType = reader.ReadBool(iter);

            LoggerFactory.Logger.Log($"GiveRelicDrop found {relic}");
            // The flag chooses between only two mod types: true gives Legendary and false gives
            // Common.
            Game.GiveRelicDrop(relic, modType ? RelicModType.Legendary : RelicModType.Common);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
