/*
 * Holds static state that event scripts read and write: a name-keyed table of console-command
 * hooks, three global boolean flags and an optional callback. ExecuteEventHook looks up a hook by
 * name and runs it with the given arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using InteractiveGTA5.Events;

namespace InteractiveGTA5
{
    /**
     *  Data from EventsService used in events scripts
     */
    public static class EventsSharedData
    {
        public static Dictionary<string, IStoryModeConsoleCommand> EventsHook { get; set; }

        public static bool GlobalFlagIsIgnoreAll = false;
        public static bool GlobalAllAttack = false;
        public static bool GlobalAnimal = false;

        public static Action GlobalRemoveIsPersistentPedsFromAllAttack = null;

        /// <summary>
        /// A missing key, an unset hook table or an exception from Execute is caught and logged,
        /// and the call then reports false.
        /// </summary>
        public static bool ExecuteEventHook(string eventName, string[] args = null)
        {
            try
            {
                return EventsHook[eventName].Execute(args);
            }
            catch (Exception e)
            {
                Tools.LogError($"ExecuteEventHook error {e}");
            }

            return false;
        }
    }
}
