/*
 * Creates CommandArgsReader instances for command arguments, all sharing Utils.logger for their
 * messages.
 */
using ModHelper;
using ModHelper.Interfaces;

namespace peak_standalone.Services
{
    internal static class ArgsReaderFactory
    {
        public static CommandArgsReader NewReader(System.Collections.Generic.IEnumerable<string> args)
        {
            return new CommandArgsReader(args, Utils.logger);
        }
    }
}
