/*
 * Result holder: parsed text, symbol count and end-reached flag.
 */
namespace plugin_command_manager.Data
{
    public class ParsedTextWordBlock
    {
        public string text;
        public int parsedSymbolsCount;
        public bool isEndReached;
    }
}
