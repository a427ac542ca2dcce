/*
 * Plain data holder pairing an id string with one arg string.
 */
namespace plugin_command_manager.Commands
{
    public class CommandBlockRawData
    {
        public string id;
        public string arg;
    }
}
