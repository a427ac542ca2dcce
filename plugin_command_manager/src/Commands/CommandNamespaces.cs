// Namespaces DelayCommand and RepeatCommand import; nothing in them is used yet.
namespace plugin_command_manager.Commands.Interfaces
{
}

namespace plugin_command_manager.Commands.Validable
{
}
