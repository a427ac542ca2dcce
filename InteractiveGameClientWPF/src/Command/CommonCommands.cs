/*
 * Supplies WPF ICommand implementations and shared command instances. RelayCommand runs a
 * synchronous delegate and leaves requery timing to CommandManager. Both AsyncRelayCommand classes
 * await a delegate and use an isExecuting flag to refuse re-entry. They send failures to an
 * optional IErrorHandler or, without one, to HelperLog. They raise CanExecuteChanged through
 * DispatcherUtilityUI before and after each run, so bound controls disable while work is in
 * flight.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Feature.Popup.Notify;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Utility;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Command;

public class CommonCommands
{
    /// <summary>
    /// Expression-bodied, so every read of OpenUrl builds a new RelayCommand. A string parameter
    /// goes to Tools.SafeOpenUrl and then to NotifyWindow.CreateAndShow_CopyToClipboardPopup with
    /// 5000; any other parameter, null included, is only logged.
    /// </summary>
    public static RelayCommand OpenUrl => new RelayCommand(o =>
    {
        HelperLog.LogConsole("CmdOpenUrl start");
        if (o is string url)
        {
            Tools.SafeOpenUrl(url, true);
            NotifyWindow.CreateAndShow_CopyToClipboardPopup(url, 5000);
        }
        else
        {
            HelperLog.LogWithConsole($"CmdOpenUrl parameter is not url: {o}");
        }
    });
}

public class AsyncRelayCommand<T> : IAsyncRelayCommand<T>
{
    /// <summary>
    /// True only while one ExecuteAsync run is in progress; CanExecute reports false meanwhile, so
    /// a second invoke during the await returns early instead of overlapping.
    /// </summary>
    private bool isExecuting;
    private readonly Func<T, Task> execute;
    private readonly Func<T, bool> canExecute;
    private readonly IErrorHandler errorHandler;

    public event EventHandler CanExecuteChanged;

    public AsyncRelayCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IErrorHandler errorHandler = null)
    {
        this.execute = execute;
        this.canExecute = canExecute;
        this.errorHandler = errorHandler;
    }

    public bool CanExecute(T parameter)
    {
        return !isExecuting && (canExecute?.Invoke(parameter) ?? true);
    }

    public async Task ExecuteAsync(T parameter)
    {
        // A refused run still raises CanExecuteChanged so a control that missed the state change
        // re-reads it.
        if (!CanExecute(parameter)) { RaiseCanExecuteChanged(); return; }

        try
        {
            // The flag is set and listeners told before the await, so the control greys out while
            // the task runs; the finally block undoes both even when the delegate throws.
            isExecuting = true;
            RaiseCanExecuteChanged();
            await execute(parameter);
        }
        catch (Exception ex)
        {
            // Exceptions are consumed here, so the returned Task completes normally and only
            // errorHandler or the log sees the failure.
            if (errorHandler != null)
            {
                errorHandler.HandleError(ex);
            }
            else
            {
                HelperLog.LogWithConsole($"cmd execute error: {ex}");
            }
        }
        finally
        {
            isExecuting = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged()
    {
        DispatcherUtilityUI.RunNonBlockingDispatchedTask(InnerRaiseCanExecuteChanged);
    }

    public void InnerRaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    bool ICommand.CanExecute(object parameter)
    {
        return CanExecute((T)parameter);
    }

    void ICommand.Execute(object parameter)
    {
        // ICommand.Execute cannot be awaited, so the Task goes to FireAndForgetSafeAsync with the
        // same errorHandler; the object parameter is cast to T first.
        ExecuteAsync((T)parameter).FireAndForgetSafeAsync(errorHandler);
    }
}

public class AsyncRelayCommand : IAsyncRelayCommand
{
    private bool isExecuting;
    /// <summary>
    /// Holds either a Func&lt;Task&gt; or an Action, depending on which public constructor ran;
    /// ExecuteAsync tests the type to decide whether to await.
    /// </summary>
    private readonly object execute;
    private readonly Func<bool> canExecute;
    private readonly IErrorHandler errorHandler;

    public event EventHandler CanExecuteChanged;

    protected AsyncRelayCommand(Func<bool> canExecute = null, IErrorHandler errorHandler = null)
    {
        this.canExecute = canExecute;
        this.errorHandler = errorHandler;
    }

    public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null) : this(canExecute, errorHandler)
    {
        this.execute = execute;
    }

    public AsyncRelayCommand(Action execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null) : this(canExecute, errorHandler)
    {
        this.execute = execute;
    }

    public bool CanExecute()
    {
        return !isExecuting && (canExecute?.Invoke() ?? true);
    }

    public async Task ExecuteAsync()
    {
        if (!CanExecute()) { RaiseCanExecuteChanged(); return; }

        try
        {
            isExecuting = true;
            RaiseCanExecuteChanged();
            if (execute is Func<Task> funcExecute)
            {
                await funcExecute();
            }
            else if (execute is Action actionExecute)
            {
                // An Action runs synchronously inside the same try, so its exceptions take the
                // same path as a faulted task.
                actionExecute();
            }
        }
        catch (Exception ex)
        {
            if (errorHandler != null)
            {
                errorHandler.HandleError(ex);
            }
            else
            {
                HelperLog.LogWithConsole($"cmd execute error: {ex}");
            }
        }
        finally
        {
            isExecuting = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged()
    {
        DispatcherUtilityUI.RunNonBlockingDispatchedTask(InnerRaiseCanExecuteChanged);
    }

    public void InnerRaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    bool ICommand.CanExecute(object parameter)
    {
        return CanExecute();
    }

    void ICommand.Execute(object parameter)
    {
        ExecuteAsync().FireAndForgetSafeAsync(errorHandler);
    }
}

public class SystemCommands
{
    public static RoutedCommand Exit = new RoutedCommand("Exit", typeof(MainWindow)); 

    public static RoutedCommand Min = new RoutedCommand("Min", typeof(MainWindow));

    public static RoutedCommand Max = new RoutedCommand("Max", typeof(MainWindow));

    /// <summary>
    /// Reuses the name Exit but is owned by Changelog, so it is a separate command from
    /// SystemCommands.Exit.
    /// </summary>
    public static RoutedCommand ExitChangeLog = new RoutedCommand("Exit", typeof(Changelog));
}

public class RelayCommand : ICommand
{
    private readonly Action<object> execute;
    private readonly Func<object, bool> canExecute;

    /// <summary>
    /// Subscriptions go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own
    /// input and focus triggers; there is no manual raise.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

    public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
    {
        // A null execute is only logged, so a later Execute throws inside its try and is logged as
        // an execute error.
        if (execute == null)
        {
            HelperLog.LogWithConsole("RelayCommand null obj");
        }

        this.execute = execute;
        this.canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        try
        {
            // No predicate means always executable; a throwing predicate is logged and treated as
            // false, disabling the control.
            return canExecute == null || canExecute(parameter);
        }
        catch (Exception ex)
        {
            HelperLog.LogWithConsole($"RelayCommand CanExecute unexpected error: {ex}");
            return false;
        }
    }

    public void Execute(object parameter)
    {
        try
        {
            execute(parameter);
        } 
        catch(Exception ex)
        {
            HelperLog.LogWithConsole($"cmd execute error: {ex}");
        }

    }
}
