/*
 * Console command that runs one command line picked at random from a named group. The groups are
 * loaded once in the constructor from random_commands.data in the settings base folder, as a map
 * from group name to command lines. Execute with event data reads the group name, picks a line and
 * runs it through the mod console with the same data. The plain Execute does nothing and returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using brivavel.Helper;

namespace brivavel.Command
{
    public class RandomEvent : IConsoleCommandWithData, IConsoleCommand
    {
        private readonly Dictionary<string, string[]> hashGroups;
        /// <summary>
        /// Seeded with the current millisecond, so the seed is always between 0 and 999.
        /// </summary>
        private readonly Random rnd = new Random(DateTime.Now.Millisecond);

        public virtual string Id => "random_event";

        public RandomEvent()
        {
            try
            {
                var json = UtilityJson.Generate(LoggerFactory.Logger);
                var path = Path.Combine(UtilitySettings.BaseFolder, "random_commands.data");
                hashGroups = json.FromFile<Dictionary<string, string[]>>(path);
                LoggerFactory.Logger.Log("random_commands read success");
            }
            catch (Exception e)
            {
                // On any load failure the map is left empty, so every later call logs an unknown
                // group and returns false.
                hashGroups = new Dictionary<string, string[]>();
                LoggerFactory.Logger.Log($"random_commands error: {e}");
            }
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            return false;
        }

        public virtual bool Execute(IEnumerable<string> args, IEventsData data)
        {
            var iter = args?.GetEnumerator();
            var groupId = CommandArgsReaderFactory.Reader.ReadString(iter);
            string[] list = null;
            // A missing name, an unknown group or an empty list all return before the list is
            // indexed.
            if (groupId == null || !hashGroups.TryGetValue(groupId, out list) || list.Length == 0)
            {
                LoggerFactory.Logger.Log("Unknown random group: " + groupId);
                return false;
            }

            // The upper bound is exclusive, so for a three-line group the index is 0, 1 or 2.
            var index = rnd.Next(0, list.Length);
            var commandLine = list[index];
            LoggerFactory.Logger.Log("Random commandline is: " + commandLine);

            InteractiveMod.console.RunCommand(commandLine, data, InteractiveMod.ProcessUnknownCommand);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
