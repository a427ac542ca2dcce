/*
 * Group command that, when asked for its group, returns one of its argument strings chosen
 * uniformly at random, or an empty string when there are none.
 */
using System.Collections.Generic;
using System.Linq;

namespace plugin_command_manager.Commands
{
    public class RandomCommandLine : IGroupCommand
    {
        public const string COMMAND_ID = "random_command_line";
        public virtual string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }

        protected string[] rawArgs;

        public int VariantsCount => rawArgs.Length;
        public string[] RawArgs => rawArgs.ToArray();

        public RandomCommandLine(IEnumerable<string> args)
        {
            if (args == null)
            {
                rawArgs = new string[] { };
                return;
            }

            // Copied to an array once, so later changes to the source sequence have no effect;
            // RawArgs hands out copies.
            rawArgs = args.ToArray();
        }

        public virtual string GetGroup()
        {
            IsCompleted = true; // need to run it only once

            if (rawArgs.Length == 0)
            {
                return "";
            }

            // Next(n) yields 0 to n minus 1, so every entry has the same chance.
            var index = Utils.random.Next(rawArgs.Length);
            return rawArgs[index];
        }
    }
}
