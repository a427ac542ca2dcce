/*
 * Parser command that yields one of its arguments, chosen uniformly at random, as text; it always
 * reports itself as completed.
 */
using System.Collections.Generic;
using System.Linq;

namespace plugin_command_manager.Commands
{
    public class RandomCommand : IParserCommand
    {
        public const string COMMAND_ID = "random";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true; // always instant
        protected readonly IEnumerable<string> rawArgs;
        /// <summary>
        /// Enumerates the stored arguments on each read, and RawArgs returns a fresh copy.
        /// </summary>
        public int VariantsCount => rawArgs.Count();
        public string[] RawArgs => rawArgs.ToArray();

        public RandomCommand(IEnumerable<string> args)
        {
            rawArgs = args ?? new string[] { };
        }

        public string GetCommandParameter()
        {
            return GetCommandParameterWithCustomArgs(rawArgs);
        }

        /// <summary>
        /// Uses only the given args, not the stored ones; null or empty input gives an empty
        /// string. Example: with three values, index 0, 1 or 2 is picked with equal chance.
        /// </summary>
        public string GetCommandParameterWithCustomArgs(IEnumerable<string> args)
        {
            var arr = (args ?? new string[] { }).ToArray();
            if (arr.Length == 0)
            {
                return "";
            }

            var index = Utils.random.Next(arr.Length);
            return arr[index];
        }
    }
}
