/*
 * Async command contracts that add awaitable execution and parameter-typed CanExecute to ICommand,
 * implemented by AsyncRelayCommand.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Command;

public interface IAsyncRelayCommand : ICommand
{
    Task ExecuteAsync();
    bool CanExecute();

    void RaiseCanExecuteChanged();
}

public interface IAsyncRelayCommand<in T> : ICommand
{
    Task ExecuteAsync(T parameter);

    bool CanExecute(T parameter);
}
