/*
 * Runs the application's main window: the constructor logs environment details, hooks four global
 * unhandled-exception sources, builds the UI and its ComplexVM, and wires the window events.
 * Startup continues in OnLoaded, which runs a single-instance check, the view-model after-load
 * actions and log pruning, and then in OnRendered, which may open the changelog on the first
 * render. A background loop decides whether the settings scroll bar is visible and pauses briefly
 * after each size change. Closing runs in two passes guarded by lockerIsClosing. While a game
 * session runs, the first Close asks for confirmation, cancels itself, awaits the view-model close
 * actions, sets isAsyncClosingFinished and calls Close again, and that second call goes straight
 * through base.OnClosing.
 */
using HelperIO;
using ProcessUtility;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Feature.Popup.GetResult;
using InteractiveGameClientWPF.Feature.Popup.ShowTextAnimation;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set in OnLoaded when another instance is found, so OnRendered never opens the changelog
        /// while the app is shutting down.
        /// </summary>
        private bool needSuppressShowChangelog = false;
        /// <summary>
        /// Changelog popup owned by this window. It is null until OnRendered creates it and again
        /// after OnMainWindowActivated dismisses it. OnLocationChanged recenters it and OnClosing
        /// closes it.
        /// </summary>
        private Changelog changelog;
        /// <summary>
        /// Makes the changelog check in OnRendered run only on the first ContentRendered event.
        /// </summary>
        private bool isFirstCheckShowChangelog = true;

        /// <summary>
        /// Guards isClosing and isAsyncClosingFinished, which are read in OnClosing and written
        /// again in the dispatcher continuation of RunAsyncClosingTask.
        /// </summary>
        private readonly object lockerIsClosing = new object();
        /// <summary>
        /// True while a close is in progress, so repeated close requests are cancelled. It is reset
        /// to false when the user declines to close during a session.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// Once true, the next OnClosing call skips every check and completes the close through
        /// base.OnClosing.
        /// </summary>
        private bool isAsyncClosingFinished;
        public bool needSkipCustomClose = false;

        /// <summary>
        /// Budget shared by all four unhandled-exception handlers. Each handled exception
        /// decrements it, and the check is "&gt;= 0", so 21 exceptions (20 down to 0) are logged
        /// and shown before later ones are only suppressed or ignored.
        /// </summary>
        private int unhandledExceptionLimit = 20;

        private readonly string corruptedMsgMethodNotFound =
            "Some app files are corrupted. Please reinstall the app or contact us.";

        /// <summary>
        /// Each stage has its own try/catch. Failures in the diagnostic logging are only logged,
        /// and a failure while building the UI shows an error box and requests shutdown. The
        /// ShutdownMode change is still attempted either way.
        /// </summary>
        public MainWindow()
        {
            HelperLog.LogConsole("MainWindow");

            try
            {
                HookHotReload.SetWindow(this);

                HelperLog.LogWithConsole($"System time: {DateTime.Now}, UTC {DateTime.UtcNow}");
                HelperLog.LogWithConsole("Local dir: " + HelperUpdater.AppRootFolder);
                HelperLog.LogWithConsole("App version: " + AppSettingsProvider.GetInstance().AppVersion.Version);
                HelperLog.LogWithConsole($"OS info: {Environment.OSVersion}");
                // Registry.GetValue returns null when the key is missing, which is logged as
                // "empty". When only the value is missing it returns the "" default instead.
                HelperLog.LogWithConsole(
                    "OS build: " + (Microsoft.Win32.Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "")
                        ?.ToString() ?? "empty"));
                HelperLog.LogWithConsole("Framework build version: " + Tools.GetFrameworkBuildVersion());
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"MainWindow error: {ex}");
            }

            // Runs before any other setup, so the verbose-log setting applies to everything logged
            // after it.
            InitDebugMode();

            try
            {
                // Hooks the window dispatcher, the application dispatcher, unobserved task
                // exceptions and the AppDomain. All four share unhandledExceptionLimit and show
                // the same error UI.
                Dispatcher.UnhandledException += OnDispatcherUnhandledException;
                TaskScheduler.UnobservedTaskException += OnTaskSchedulerException;
                Application.Current.DispatcherUnhandledException += OnCurrentDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;

                HelperLog.LogWithConsole("dispatchers are initiated");

                // Creates the named elements (settingsListSelecter, settingsContainerScroll,
                // WindowTitle), so the handlers below that use them must be attached after this
                // call.
                InitializeComponent();
                HelperLog.LogWithConsole("InitializeComponent is finished");
                WindowStyleHelper.SetWindowNotRound(this);

                InitSystemCommands();

                // WPF raises Loaded before ContentRendered, so OnLoaded can set
                // needSuppressShowChangelog before OnRendered reads it.
                Loaded += OnLoaded;
                Closed += CustomOnClosed;
                InitFixScrollBarHiding();

                ContentRendered += OnRendered;
                LocationChanged += OnLocationChanged;
                Activated += OnMainWindowActivated;
                MouseUp += OnMainWindowMouseUp;

                settingsListSelecter.SelectionChanged += SettingsListSelecter_SelectionChanged;

                HelperLog.Log("app window events are initiated");

                // OnLoaded and OnRendered act only when DataContext is a ComplexVM, which is
                // assigned here.
                DataContext = new ComplexVM();

                CheckInvalidPath();
            }
            catch (Exception ex)
            {
                HelperLog.Log($"MainWindow unexpected error: {ex}");
                ShowStartingAppError(ex);

                // Shutdown is only requested here; the constructor still continues into the
                // ShutdownMode block below.
                Application.Current?.Shutdown();
            }

            try
            {
                // With OnMainWindowClose the app exits when this window closes, even if the
                // changelog or other windows are still open.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"MainWindow, change ShutdownMode error: {ex}");
            }
        }

        /// <summary>
        /// Logs the server mode and switches verbose logging on or off from the debug settings. Any
        /// error is only logged, so startup continues.
        /// </summary>
        private void InitDebugMode()
        {
            try
            {
                HelperLog.LogWithConsole($"App custom server mode {DebugSettingsFactory.GetSettings().UseTestServer}");
                HelperLog.SetDebugLog(DebugSettingsFactory.IsDebug);
                HelperLog.LogWithConsole($"Verbose mode {DebugSettingsFactory.IsDebug}");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"InitDebugMode error: {ex}");
            }
        }

        /// <summary>
        /// Warns when the install path may cause problems. A failure of the check itself is
        /// reported in an error box instead of only being logged, and startup continues in both
        /// cases.
        /// </summary>
        private void CheckInvalidPath()
        {
            try
            {
                if (EnvironmentAnalyzer.IsPathMayBeInvalid())
                {
                    MessageBox.Show(
                        "The Chaos Tricks app may work incorrectly. The app installing path may cause issues for working some features. We recommend place the app into an empty folder (where the path is not part of Desktop or any system path)",
                        "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to validate the Chaos Tricks app installing path. Unexpected error: {ex}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Only the first added item matters, and it is ignored unless it is a GameSettingsVM.
        /// Games still in development open the installing menu; all others open the preview menu.
        /// </summary>
        private void SettingsListSelecter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    if (e.AddedItems[0] is GameSettingsVM selectedGameSettings)
                    {
                        selectedGameSettings.OnSelectedByWheel();
                        if (selectedGameSettings.IsInDeveloping)
                        {
                            selectedGameSettings.MenuViewModel?.SelectInstallingMenu(true);
                        }
                        else
                        {
                            selectedGameSettings.MenuViewModel?.SelectPreviewMenu(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"SettingsListSelecter_SelectionChanged error: {ex}");
            }
        }

        /// <summary>
        /// Starts an endless background loop that checks every 100 ms, on the dispatcher, whether
        /// the settings scroll bar should be visible. Each SizeChanged sets changingSizeTimer to
        /// 100, and the loop then waits in 20 ms steps until the layout settles.
        /// </summary>
        private void InitFixScrollBarHiding()
        {
            HelperLog.LogWithConsole("main->InitFixScrollBarHiding");
            // Closure state shared across loop iterations and with the SizeChanged handler below,
            // so it survives between checks.
            double heightBeforeShow = 0;
            double extentHeightBeforeShow = 0;
            var changingSizeTimer = 0;
#pragma warning disable CS4014
            Task.Run(async () =>
#pragma warning restore CS4014
            {
                while (true)
                {
                    await Task.Delay(100);
                    // After a resize sets 100, the loop waits five 20 ms steps before checking
                    // again. A further resize during that wait restarts the countdown.
                    while (changingSizeTimer > 0)
                    {
                        await Task.Delay(20);
                        changingSizeTimer -= 20;
                    }

                    // Scroll viewer properties may only be read and set on the UI thread, so every
                    // check is marshalled there.
                    await Dispatcher.InvokeAsync(() =>
                    {
                        var vm = AppSettingsProvider.GetInstance().ComplexVM?.SelectingPageVM;
                        // Nothing changes while the history menu is selected or no selecting page
                        // view model exists yet.
                        if (vm is { IsHistoryMenuSelected: false })
                        {
                            // With nothing to scroll, the bar is hidden and the check ends.
                            if (settingsContainerScroll.ScrollableHeight == 0)
                            {
                                settingsContainerScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                                return;
                            }

                            // Once visible, the bar stays visible until ScrollableHeight drops to
                            // 0.
                            if (settingsContainerScroll.VerticalScrollBarVisibility == ScrollBarVisibility.Visible)
                            {
                                return;
                            }

                            // extend height var get's initially 8 point more, so we use this workaround for detecting
                            // true height
                            var extendHeight = settingsContainerScroll.ExtentHeight - 8;
                            var scrollActualHeight = settingsContainerScroll.ActualHeight;
                            // Skips the recalculation when the corrected extent is within 9 of the
                            // stored value and the viewport height has not changed.
                            if (Math.Abs(extendHeight - extentHeightBeforeShow) <= 9
                                && heightBeforeShow == scrollActualHeight)
                            {
                                return;
                            }

                            heightBeforeShow = scrollActualHeight;

                            // To prevent scroll flickering we use min extended height, because initially calculations  
                            // are still far from the true size
                            extentHeightBeforeShow = Math.Min(extendHeight, extentHeightBeforeShow);

                            CalcContainerScrollVisibility(extendHeight);
                        }
                    });
                }

                // ReSharper disable once FunctionNeverReturns
            }).FireAndForgetSafeAsync(HelperLog.LogConsole, "");

            settingsContainerScroll.SizeChanged += (_, _) => { changingSizeTimer = 100; };
        }

        /// <summary>
        /// The bar is shown only when the viewport is strictly shorter than the content. For
        /// example, with ActualHeight 400 and a corrected extent of 400 it stays hidden; at 412 it
        /// becomes visible.
        /// </summary>
        private void CalcContainerScrollVisibility(double extendHeight)
        {
            var needScroll = settingsContainerScroll.ActualHeight < extendHeight;
            settingsContainerScroll.VerticalScrollBarVisibility =
                needScroll ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Static so it can run even when the window failed to build. The whole exception text,
        /// stack included, goes into the box.
        /// </summary>
        private static void ShowStartingAppError(Exception ex)
        {
            MessageBox.Show(
                $"Unexpected error at the app starting: {ex}",
                "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
        }

        /// <summary>
        /// Marshalled to the dispatcher so it can be called from any thread. It shows a modal box
        /// owned by this window and then shuts the app down.
        /// </summary>
        private void ShowFilesCorruptedError()
        {
            Dispatcher.InvokeAsync(() =>
            {
                MessageBox.Show(this,
                    corruptedMsgMethodNotFound, "Files are corrupted", MessageBoxButton.OK, MessageBoxImage.Stop);

                Application.Current?.Shutdown();
            });
        }

        /// <summary>
        /// Does nothing when the view model or its ErrorVM is not available, so an exception raised
        /// that early is only logged.
        /// </summary>
        private void ShowUnexpectedErrorUI()
        {
            var errorVM = AppSettingsProvider.GetInstance().ComplexVM?.ErrorVM;
            if (errorVM is null)
            {
                return;
            }

            errorVM.GenerateError(Lang.Instance.UnexpectedRuntimeError.Trans);
        }

        /// <summary>
        /// Handled is set even after the budget runs out, so the app keeps running and later
        /// dispatcher exceptions are swallowed without logging.
        /// </summary>
        private void OnCurrentDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (unhandledExceptionLimit >= 0)
            {
                unhandledExceptionLimit--;

                HelperLog.LogWithConsole(
                    $"Error: an unhandled current dispatcher exception occurred: {e.Exception?.Message} -> {e.Exception?.InnerException}");

                ShowUnexpectedErrorUI();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Same handling as the application-dispatcher handler, but for this window's own
        /// Dispatcher, and it draws on the same budget.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (unhandledExceptionLimit >= 0)
            {
                unhandledExceptionLimit--;

                HelperLog.LogWithConsole(
                    $"Error: an unhandled dispatcher exception occurred: {e.Exception?.Message} -> {e.Exception?.InnerException}");

                ShowUnexpectedErrorUI();
            }

            e.Handled = true;
        }

        /// <summary>
        /// This event has no Handled flag, so the handler can only log the exception and show the
        /// error UI.
        /// </summary>
        private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (unhandledExceptionLimit >= 0)
            {
                unhandledExceptionLimit--;

                HelperLog.LogWithConsole(
                    $"Error: an unhandled AppDomain dispatcher exception occurred: {e} {e.ExceptionObject} from {sender?.GetType().Name}");

                ShowUnexpectedErrorUI();
            }
        }

        /// <summary>
        /// SetObserved is called whether or not the budget is spent, so the exception is not
        /// escalated as unobserved.
        /// </summary>
        private void OnTaskSchedulerException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (unhandledExceptionLimit >= 0)
            {
                unhandledExceptionLimit--;

                HelperLog.LogWithConsole(
                    $"Error: an unhandled TaskScheduler exception occurred: {e} {e.Exception?.Message} from {sender?.GetType().Name}");

                // Flatten unwraps nested AggregateExceptions, so each leaf exception is logged on
                // its own line.
                LogInnerError(e.Exception?.Flatten());

                ShowUnexpectedErrorUI();
            }

            e.SetObserved();
        }

        /// <summary>
        /// Returns quietly on null, and writes one log line per inner exception.
        /// </summary>
        private void LogInnerError(AggregateException ex)
        {
            if (ex == null || ex.InnerExceptions == null)
            {
                return;
            }

            foreach (var innerException in ex.InnerExceptions)
            {
                HelperLog.LogWithConsole($"Inner error: {innerException}");
            }
        }

        /// <summary>
        /// Binds the three routed commands from Command.SystemCommands to this window. Max goes
        /// from Normal to Maximized and from any other state back to Normal, so a minimized window
        /// is restored.
        /// </summary>
        private void InitSystemCommands()
        {
            HelperLog.LogConsole("InitSystemCommands");
            var cmdExit = new CommandBinding(Command.SystemCommands.Exit, (s, e) => { Close(); });
            CommandBindings.Add(cmdExit);

            var cmdMin = new CommandBinding(Command.SystemCommands.Min,
                (s, e) => { WindowState = WindowState.Minimized; });
            CommandBindings.Add(cmdMin);

            var cmdMax = new CommandBinding(Command.SystemCommands.Max, (s, e) =>
            {
                WindowState = WindowState is WindowState.Normal
                    ? WindowState.Maximized
                    : WindowState.Normal;
            });
            CommandBindings.Add(cmdMax);
        }

        /// <summary>
        /// Keeps the 20 newest files in the log folder by creation time; for example, with 23 files
        /// the oldest 3 are deleted. Any exception stops the remaining deletions and is only
        /// logged.
        /// </summary>
        private void ClearOldLogs()
        {
            try
            {
                var logs = Directory.GetFiles(HelperLog.LogFolder);
                if (logs.Length > 20)
                {
                    foreach (var file in
                             logs.OrderBy(file => new FileInfo(file).CreationTimeUtc)
                                 .Take(logs.Length - 20))
                    {
                        HelperLog.LogWithConsole($"Clear logs, delete: {file}");
                        HelperUpdater.PrepareFileOrFolderAccess(file, p => HelperLog.Log(p));
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"ClearOldLogs error: {ex}");
            }
        }

        /// <summary>
        /// Returns true once per program version. It stores the current version on a mismatch, so
        /// later calls for the same settings return false. A failure is logged and counts as false.
        /// </summary>
        private bool NeedShowChangelog(ComplexVM vm)
        {
            try
            {
                if (ComplexVM.ProgramVersion != vm.SettingsVM.CommonSettingsVM.ChangelogVersion)
                {
                    vm.SettingsVM.CommonSettingsVM.ChangelogVersion = ComplexVM.ProgramVersion;
                    return true;
                }
            }
            catch (Exception ce)
            {
                HelperLog.LogWithConsole($"Changelog error: {ce}");
            }

            return false;
        }

        private void ForceModsReinstalling(ComplexVM vm)
        {
        }

        /// <summary>
        /// Runs only on the first render, and only when no duplicate instance was found in
        /// OnLoaded.
        /// </summary>
        private void OnRendered(object sender, EventArgs e)
        {
            if (!isFirstCheckShowChangelog || needSuppressShowChangelog)
            {
                return;
            }

            HelperLog.LogConsole("OnRendered");
            // Cleared before the work below, so the check never runs twice, even if it fails.
            isFirstCheckShowChangelog = false;
            if (DataContext is ComplexVM vm)
            {
                ForceModsReinstalling(vm);
                if (NeedShowChangelog(vm))
                {
                    // An owned window stays above its owner and closes with it.
                    changelog = new Changelog
                    {
                        Owner = this
                    };
                    changelog.Show();
                }
            }
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            HelperLog.LogConsole("OnLoaded");
            try
            {
                // A debug setting can turn off the single-instance check.
                if (!DebugSettingsFactory.GetSettings().PreventCheckAnotherInstances)
                {
                    var processName = ProcessService.GetCurrentProcessName(p => HelperLog.LogWithConsole(p));
                    if (ProcessService.IsAnotherProcessExists(processName, p => HelperLog.LogWithConsole(p)))
                    {
                        // Set before the message box and the shutdown request, so OnRendered skips
                        // the changelog.
                        needSuppressShowChangelog = true;

                        HelperLog.LogWithConsole($"OnLoaded error: another {processName} process is already running");
                        MessageBox.Show(
                            this,
                            Lang.Instance.IsProcessRunning.Trans, Lang.Instance.IsProcessRunningCaption.Trans,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Application.Current?.Shutdown();
                        return;
                    }
                }

                if (DataContext is ComplexVM vm)
                {
                    vm?.AfterLoadActions();
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"OnLoaded error: {ex}");
            }

            // Runs even if the load actions threw, but not after the duplicate-instance return
            // above.
            ClearOldLogs();
        }

        /// <summary>
        /// Five paths. If the async stage has finished, the close completes. If a close is already
        /// running, this request is cancelled. If a session is running and the user declines, the
        /// flag is reset and the close cancelled. Otherwise alerts, hotkeys and the changelog are
        /// cleaned up, and the close either completes at once (no session) or is cancelled and
        /// handed to RunAsyncClosingTask.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            lock (lockerIsClosing)
            {
                if (isAsyncClosingFinished)
                {
                    base.OnClosing(e);
                    return;
                }

                if (isClosing)
                {
                    e.Cancel = true;
                    return;
                }

                isClosing = true;
                isAsyncClosingFinished = false;
            }

            try
            {
                HelperLog.LogWithConsole("CustomClose async");

                var isWorkingSession = ServiceProvider.GetInstance().GetGameSessionService().IsSessionStarted;
                if (isWorkingSession && !NeedCloseApp())
                {
                    // Reset so the user can ask to close again later. This write happens outside
                    // the lock.
                    isClosing = false;
                    e.Cancel = true;
                    return;
                }

                try
                {
                    // Errors here are only logged, so cleanup failures never block closing.
                    AlertManager.Instance?.Dispose();
                    AlertManager.Instance = null;
                    ServiceProvider.GetInstance().GetGlobalHotkeys()
                        .StopHooks();
                    changelog?.Close();
                }
                catch (Exception se)
                {
                    HelperLog.LogWithConsole($"OnClosing stage alerts / hooks error: {se}");
                }

                // Without a session there is nothing to stop, so the close completes in this call.
                if (!isWorkingSession)
                {
                    isAsyncClosingFinished = true;
                    base.OnClosing(e);
                    return;
                }

                // This close is cancelled; RunAsyncClosingTask calls Close again once the
                // view-model close actions end.
                e.Cancel = true;
                RunAsyncClosingTask();
                return;
            }

            // ReSharper disable once RedundantCatchClause
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"OnClosing stage 1 error: {ex}");
            }
        }

        /// <summary>
        /// Shows the waiting window and disposes the window alerts if they are IDisposable. It then
        /// runs ComplexVM.OnCloseActions on the UI thread and finally re-enters Close.
        /// </summary>
        private void RunAsyncClosingTask()
        {
            ShowClosingWindow();

            try
            {
                if (ServiceProvider.GetInstance().GetWindowAlerts() is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"OnClosing stage 1 error: {ex}");
            }

            Task.Run(async () =>
            {
                await Dispatcher.InvokeAsync(async () =>
                {
                    try
                    {
                        await AppSettingsProvider.GetInstance().ComplexVM.OnCloseActions();
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"OnClosing stage async task error: {ex}");
                    }

                    // forward previous finish to async stage
                    lock (lockerIsClosing)
                    {
                        // Set under the lock even when OnCloseActions threw, so the re-entered
                        // OnClosing takes its first branch and the window actually closes.
                        isAsyncClosingFinished = true;
                    }

                    Close();
                });
            });
        }

        /// <summary>
        /// Runs after the window has closed. Errors from the background close actions are only
        /// logged.
        /// </summary>
        private void CustomOnClosed(object sender, EventArgs e)
        {
            RunBackgroundClosingTask();
        }

        private void RunBackgroundClosingTask()
        {
            try
            {
                AppSettingsProvider.GetInstance().ComplexVM.OnCloseBackgroundActions();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"RunBackgroundClosingTask error: {ex}");
            }
        }

        /// <summary>
        /// Shows a modal yes/no dialog and returns true only when the answer is "yes". Closing the
        /// dialog without a choice counts as no.
        /// </summary>
        private bool NeedCloseApp()
        {
            var vm = new GetResultVM(Lang.Instance.CommonYesBtn,
                Lang.Instance.CommonNoBtn, Lang.Instance.SessionQuestionOnCloseApp,
                Lang.Instance.SessionTitleOnCloseApp, "yes", "no")
            {
                UseRedLeftButton = true
            };
            var window = new GetResultWindow(vm, true);
            window.ShowDialog();
            if (!vm.Result.HasValue)
            {
                HelperLog.LogWithConsole("app closing request: ended without choice");
                return false;
            }

            var result = vm.Result.GetResult() == "yes";
            HelperLog.LogWithConsole($"app closing request: chosen answer {result}");
            return result;
        }

        /// <summary>
        /// Shown modelessly so the UI thread stays free for the async close actions. The exit
        /// command is disabled on the view model.
        /// </summary>
        private void ShowClosingWindow()
        {
            var vm = new ShowTextAnimationVM(Lang.Instance.SessionTitleOnCloseApp,
                Lang.Instance.WaitingStopSession) { IsExitCommandEnabled = false };
            var window = new ShowTextAnimationWindow(vm, true);
            window.Show();
            vm.StartAnimation();
        }

        /// <summary>
        /// Dismisses the changelog when the main window is activated, unless the pointer is over
        /// the title bar or the changelog itself, so dragging the window keeps the popup open.
        /// </summary>
        private void OnMainWindowActivated(object? sender, EventArgs e)
        {
            if (changelog is not null)
            {
                if (WindowTitle.IsMouseOver || changelog.IsMouseOver)
                {
                    return;
                }

                changelog.Visibility = Visibility.Collapsed;
                changelog.Close();
                // Cleared so later activations and OnLocationChanged skip it.
                changelog = null;
                HelperLog.LogConsole("hide change log");
            }
        }

        private void OnLocationChanged(object? sender, EventArgs e)
        {
            if (changelog is null)
            {
                return;
            }

            // Centers the changelog over this window. For example, with Left 100, ActualWidth 1000
            // and a popup width of 600, the popup's Left becomes 300.
            changelog.Left = Left + (ActualWidth - changelog.ActualWidth) * 0.5;
            changelog.Top = Top + (ActualHeight - changelog.ActualHeight) * 0.5;
        }

        public void SystemTitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            HelperLog.LogConsole("SystemTitleMouseDown");
            // Set back to Normal before DragMove, so a maximized window can be dragged by its
            // title.
            WindowState = WindowState.Normal;
            DragMove();
        }

        public void SystemTitleMouseUp(object sender, MouseButtonEventArgs e)
        {
            HelperLog.LogConsole("SystemTitleMouseUp");
            WindowState = WindowState.Normal;
        }

        private void OnMainWindowMouseUp(object? sender, MouseButtonEventArgs e)
        {
            // Any mouse-up on the main window brings an open changelog back to the front.
            changelog?.Activate();
        }
    }
}
