/*
 * Plugin contract: list the command ids, validate a command with its arguments, and execute it
 * with an event id.
 */
namespace plugin_command_manager
{
    using jalterix;
    using System.Collections.Generic;

    public interface ICommandPlugin : IBasePlugin
    {
        string[] GetCommandIdList();

        bool ExecuteCommand(string commandId, IEnumerable<string> args, string eventId);

        bool IsValidCommand(string commandId, IEnumerable<string> args);
    }
}
