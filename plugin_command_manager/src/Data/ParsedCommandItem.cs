/*
 * Pairs a command id with its argument strings.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Data
{
    /// <summary>
    /// Plain holder for one parsed command: its id and arguments.
    /// </summary>
    public class ParsedCommandItem
    {
        public string id;
        public IEnumerable<string> args;

        public ParsedCommandItem(string id, IEnumerable<string> args)
        {
            this.id = id;
            this.args = args;
        }
    }
}
