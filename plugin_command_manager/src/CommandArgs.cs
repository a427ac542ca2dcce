/*
 * Declares CommandArgs, an empty public class with no members.
 */
namespace plugin_command_manager
{
    public class CommandArgs
    {
    }
}
