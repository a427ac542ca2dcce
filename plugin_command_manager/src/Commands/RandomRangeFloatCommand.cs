/*
 * Parser command that returns a random float between two bounds read from its arguments, formatted
 * with the invariant culture so the decimal separator is always a dot.
 */
using System.Collections.Generic;
using System.Globalization;

namespace plugin_command_manager.Commands
{
    public class RandomRangeFloatCommand : IParserCommand
    {
        public const string COMMAND_ID = "random_range_float";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true; // always instant
        protected readonly IEnumerable<string> rawArgs;

        public RandomRangeFloatCommand(IEnumerable<string> args)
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
            var fromRange = conv.ReadFloat(en);
            var toRange = conv.ReadFloat(en);

            // Bounds given in reverse order are swapped, so 5 and 2 behave like 2 and 5.
            if (toRange < fromRange)
            {
                var temp = toRange;
                toRange = fromRange;
                fromRange = temp;
            }

            // NextDouble lies in [0, 1), so the result lies in [from, to) and equals from when
            // both bounds match.
            var rand = fromRange + (toRange - fromRange) * Utils.random.NextDouble();
            return rand.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }
    }
}
