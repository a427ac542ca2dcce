/*
 * Group command that returns one of its argument strings chosen uniformly at random, or an empty
 * string when there are none, and is completed after the first pick.
 */
using System.Collections.Generic;
using System.Linq;

namespace plugin_command_manager.Commands
{
    public class RandomGroupCommand : IGroupCommand
    {
        public const string COMMAND_ID = "random_group";
        public virtual string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        protected string[] rawArgs;

        public int VariantsCount => rawArgs.Length;
        public string[] RawArgs => rawArgs.ToArray();

        /// <summary>
        /// Args are copied once, and null becomes an empty array. The weighted subclass rewrites
        /// rawArgs in place after this constructor runs.
        /// </summary>
        public RandomGroupCommand(IEnumerable<string> args)
        {
            if (args == null)
            {
                rawArgs = new string[] { };
                return;
            }

            rawArgs = args.ToArray();
        }

        public virtual string GetGroup()
        {
            IsCompleted = true; // need to run it only once

            if (rawArgs.Length == 0)
            {
                return "";
            }

            var index = Utils.random.Next(rawArgs.Length);
            return rawArgs[index];
        }
    }
}
