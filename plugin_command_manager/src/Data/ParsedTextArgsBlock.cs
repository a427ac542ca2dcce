/*
 * Result holder: parsed arguments plus a parsed-symbol count.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Data
{
    public class ParsedTextArgsBlock
    {
        public IEnumerable<string> args;
        public int parsedSymbolsCount;
    }
}
