/*
 * A single async entry point, TriggerFromCommand, which takes no arguments and returns a Task.
 */
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.Menu.InstallMenu
{
    public interface ITriggerAction
    {
        Task TriggerFromCommand();
    }
}
