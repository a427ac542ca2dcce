/*
 * Forwards a command id and its arguments to a plugin, optionally with an event id, and counts as
 * completed as soon as it is executed.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class PluginCommand : IInstantCommandWithEventId
    {
        protected ICommandPlugin plugin;
        public bool IsCompleted { get; protected set; }
        public string Id { get; protected set; }
        public IEnumerable<string> Args { get; protected set; }

        public PluginCommand(ICommandPlugin plugin, string id, IEnumerable<string> args)
        {
            this.plugin = plugin;
            Id = id;
            Args = args;
        }

        public void Execute()
        {
            // The parameterless form passes a null event id.
            Execute(null);
        }

        public void Execute(string eventId)
        {
            IsCompleted = true;
            // With no plugin the call is skipped, yet the command is still marked completed.
            plugin?.ExecuteCommand(Id, Args, eventId);
        }
    }
}
