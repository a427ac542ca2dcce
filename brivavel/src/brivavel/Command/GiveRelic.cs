/*
 * Console command that reads its arguments in order from one enumerator: relic name, count,
 * equipped flag and non-common flag. It then hands all four to Game.GiveRelic.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class GiveRelic : IConsoleCommand
    {
        public virtual string Id => "give_relic";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var reader = CommandArgsReaderFactory.Reader;
            var iter = args?.GetEnumerator();

            var relic = Game.ParseEnum<RelicType>(reader.ReadString(iter));
            // The second argument to each read is the value the reader is given as a default, here
            // count 1 and equipped true.
            var count = reader.ReadInt(iter, 1);
            var isEquipped = reader.ReadBool(iter, true);
            var isNonCommon = reader.ReadBool(iter);

            LoggerFactory.Logger.Log($"GiveRelic found {relic}");
            Game.GiveRelic(relic, count, isEquipped, isNonCommon);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
