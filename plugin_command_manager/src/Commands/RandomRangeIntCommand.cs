/*
 * Parser command that returns a random integer between two bounds read from its arguments, both
 * bounds inclusive, as invariant-culture text.
 */
using System.Collections.Generic;
using System.Globalization;

namespace plugin_command_manager.Commands
{
    public class RandomRangeIntCommand : IParserCommand
    {
        public const string COMMAND_ID = "random_range_int";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true; // always instant
        protected readonly IEnumerable<string> rawArgs;

        public RandomRangeIntCommand(IEnumerable<string> args)
        {
            rawArgs = args;
        }

        public string GetCommandParameter()
        {
            return GetCommandParameterWithCustomArgs(rawArgs);
        }

        public string GetCommandParameterWithCustomArgs(IEnumerable<string> args)
        {
            var conv = new CommandArgsConverter();
            var en = args?.GetEnumerator();
            var fromRange = conv.ReadInt(en);
            var toRange = conv.ReadInt(en);

            // Reversed bounds are swapped first.
            if (toRange < fromRange)
            {
                var temp = toRange;
                toRange = fromRange;
                fromRange = temp;
            }

            // Next excludes its upper limit, hence the +1. Example: bounds 5 and 2 become 2 and 5,
            // and Next(2, 6) yields 2, 3, 4 or 5.
            var rand = Utils.random.Next(fromRange, toRange + 1);
            return rand.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }
    }
}
