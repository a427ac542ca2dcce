/*
 * Creates the command argument reader used by the commands, wired to the mod's shared logger.
 */
using System.Collections.Generic;

namespace brivavel.Services
{
    internal static class ArgsReaderFactory
    {
        public static ModHelper.CommandArgsReader NewReader(IEnumerable<string> args)
        {
            return new ModHelper.CommandArgsReader(args, Utils.logger);
        }
    }
}
