/*
 * Backs one game's settings page in WPF. It exposes install state and button texts as dependency
 * properties, and it runs path discovery, folder or exe picking, install, uninstall and game
 * launch against the GameSettingsModel. It also starts and stops Twitch and TikTok integrations
 * for the game. Start and stop go through CmdStartIntegration and CmdStopIntegration, which take
 * turns on integrationLocker. Starting the first platform closes another game's session, prepares
 * settings, connects to the game through the model's event sender and then connects the platform
 * event source. Stopping disconnects the platform, and once no source is left it also disconnects
 * the game and ends the session. Event-emitter handlers registered in the constructor send
 * external disconnects back into the stop commands.
 */
using HelperIO;

using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.Notify;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventEmitter;
using InteractiveGameClientWPF.Service.EventSource;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using static InteractiveGameClientWPF.Service.ExternalEvents.Data.ChangeIntegrationStatus;
using InteractiveGameClientWPF.Service.SMM;
using InteractiveGameClientWPF.Utility;

using Microsoft.WindowsAPICodePack.Dialogs;

using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

using Platform = InteractiveGameClientWPF.Service.EventSource.IntegrationEventSource.Platform;

namespace InteractiveGameClientWPF.Feature
{
    // ViewModel в виде модели, отвечающей за игру
    // Этот компонет выводит настройки игры и меню на страницах
    public class GameSettingsVM : GameSettingsBaseVM, INotifyPropertyChanged
    {
        // поля хедера
        public static readonly DependencyProperty IsInstallingProperty
            = DependencyProperty.Register("IsInstallingFinished", typeof(bool), typeof(GameSettingsVM), new PropertyMetadata(true));

        /// <summary>
        /// Default is an empty string. The constructor replaces it with the saved settings path,
        /// and FindInstallingPath and the two pickers overwrite it later. While a search runs, it
        /// also shows the animated "finding" text, so it is not a path during that time.
        /// </summary>
        public static readonly DependencyProperty InstallPathProperty
            = DependencyProperty.Register("InstallPath", typeof(string), typeof(GameSettingsVM), new PropertyMetadata(string.Empty));

        /// <summary>
        /// False only while FindInstallingPath is searching; that method's finally block sets it
        /// back to true.
        /// </summary>
        public static readonly DependencyProperty IsFindingPathFinishedProperty
            = DependencyProperty.Register("IsFindingPathFinished", typeof(bool), typeof(GameSettingsVM), new PropertyMetadata(true));

        /// <summary>
        /// Default false. This class only stores it; it is read through the IsForceHideSessionBlock
        /// wrapper and is independent of ShowSessionBlock.
        /// </summary>
        public static readonly DependencyProperty IsForceHideSessionBlockProperty
            = DependencyProperty.Register("IsForceHideSessionBlock", typeof(bool), typeof(GameSettingsVM), new PropertyMetadata(false));

        /// <summary>
        /// Registered under the name "IsInstalled" with default false. It backs the IsInstalled
        /// property, which the constructor, install and delete copy from model.IsInstalled.
        /// </summary>
        public static readonly DependencyProperty InstallProperty
            = DependencyProperty.Register("IsInstalled", typeof(bool), typeof(GameSettingsVM), new PropertyMetadata(false));

        /// <summary>
        /// Starts as true, so ShowEventsConfigMenu and ShowNotInstalledEventsConfigMenu both return
        /// false until a derived class or caller clears it.
        /// </summary>
        public virtual bool ForceHideEventsConfigMenu { get; set; } = true;

        public virtual bool ShowPreviewDescriptionBlock { get; set; } = true;

        // используем для ожидания окончания команд запуска интеграции для Twitch ивентов
        protected readonly SemaphoreSlim integrationLocker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Each flag is false only while its own start or stop command runs, and its finally block
        /// restores it. The protected Is...CommandEnabled getters pass these flags to
        /// AsyncRelayCommand as canExecute, so each of the four buttons is gated on its own.
        /// TriggerNotifyMenuVM is called around every change so the menu re-reads them.
        /// </summary>
        private bool isStartTwitchSessionCmdFinished = true;
        private bool isStopTwitchSessionCmdFinished = true;
        private bool isStartTikTokSessionCmdFinished = true;
        private bool isStopTikTokSessionCmdFinished = true;

        // model provides access to DisplayedName
        protected readonly GameSettingsModel model = null;
        /// <summary>
        /// May be null. Every use goes through ?.Invoke, so without a callback the errors only
        /// reach the log.
        /// </summary>
        protected readonly Action<string> ErrorUI;

        /// <summary>
        /// canExecute guard for CmdDelete. isOpeningModFolder below is the matching guard for
        /// CmdOpenModFolder.
        /// </summary>
        protected bool isUninstalling = false;
        protected bool isOpeningModFolder = false;

        /// <summary>
        /// Set to false from game launch until RunGameWaitTimer finishes its 8 seconds, which keeps
        /// CmdMenuRunGame disabled during that window.
        /// </summary>
        protected bool isWaitTimerEnd = true;

        protected bool isFirstStartSessionDA = true;

        // Конструктор
        public GameSettingsVM(GameSettingsModel gameModel, Action<string> errorUI = null)
        {
            HelperLog.LogConsole("GameSettingsViewModel");
            model = gameModel;
            // A null model is replaced with a placeholder for GameNames.is_empty. The rest of the
            // constructor, and every member that dereferences model, can then rely on it not being
            // null.
            if (gameModel is null)
            {
                HelperLog.LogWithConsole("GameSettingsViewModel got null model");
                model = new GameSettingsModel(GameNames.is_empty, true);
            }

            // hidden to UI
            InstallPath = model.SettingsData.InstallPath;
            // Goes through the IsInstalled setter, so PropertyChanged is raised as well as the
            // dependency property being set.
            IsInstalled = model.IsInstalled;

            IsInDeveloping = model.IsInDeveloping;
            ErrorUI = errorUI;

            // The icon URI is the pack resource folder plus model.Name plus "_icon.png". For a
            // model named "x" the URI ends in "GamesImages/x_icon.png". If SafeLoadImage returns
            // null, the shared error icon is used. Selected and unselected icons are the same
            // image.
            var uri = "pack://application:,,,/Resources/GamesImages/" + model.Name + "_icon.png";
            this.IconImageSelected = Tools.SafeLoadImage(uri, UriKind.Absolute) ?? Tools.ErrorIconImage;
            this.IconImageUnselected = this.IconImageSelected;

            // Built with GetTitleResPath so that derived classes can load other files from the
            // same resource folder. A missing image falls back to Tools.ErrorTitleImage.
            uri = GetTitleResPath(model.Name + "_title.png");
            this.TitleImage = Tools.SafeLoadImage(uri, UriKind.Absolute) ?? Tools.ErrorTitleImage;

            // MenuVM receives the gameModel argument as it was passed in, not the model field
            // chosen above.
            MenuViewModel = new MenuVM(gameModel);

            // Enabled only while IsInstallingFinished is true, so a second install cannot start
            // while one is running. CmdSelectPath uses the same gate.
            CmdInstall = new AsyncRelayCommand<object>(InnerCmdInstall, (o) => IsInstallingFinished);

            CmdOpenModFolder = new AsyncRelayCommand(
                    InnerOpenModFolder,
                    () => !isOpeningModFolder
                );

            // canExecute combines ShowRunGameMenu with isWaitTimerEnd. See
            // InnerIsCmdMenuRunGameEnabled.
            CmdMenuRunGame = new AsyncRelayCommand(
                execute: InnerCmdMenuRunGame,
                canExecute: InnerIsCmdMenuRunGameEnabled
            );

            // Each session command pairs its worker with the flag getter for the same action and
            // platform. Starting Twitch therefore does not disable stopping TikTok, and the
            // reverse also holds.
            CmdMenuStopTwitchSession = new AsyncRelayCommand
                (InnerCmd_MenuStopTwitchSession, IsStopTwitchSessionCommandEnabled);
            
            CmdMenuStopTikTokSession = new AsyncRelayCommand
                (InnerCmd_MenuStopTikTokSession, IsStopTikTokSessionCommandEnabled);
            
            CmdMenuStartTwitchSession = new AsyncRelayCommand
                (InnerCmdMenuStartTwitchSession, IsStartTwitchSessionCommandEnabled);
            
            CmdMenuStartTikTokSession = new AsyncRelayCommand
                (InnerCmdMenuStartTikTokSession, IsStartTikTokSessionCommandEnabled);

            // Runs after all commands are assigned, because the disconnect handlers call the stop
            // workers and the flags those commands use.
            InitIntegrationHandlers();
        }

        /// <summary>
        /// Returns the pack URI for a file in the game images resource folder. For example,
        /// "x_title.png" becomes the folder prefix followed by "x_title.png".
        /// </summary>
        protected string GetTitleResPath(string fname)
        {
            return "pack://application:,,,/Resources/GamesImages/" + fname;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Upper-cased with the invariant culture, so the result does not depend on the user's
        /// locale.
        /// </summary>
        public override string DisplayedName => GameNamesMethods.GetPrettyName(model.NameEnum).ToUpperInvariant();

        /// <summary>
        /// With the default null name, WPF treats the event as a change to every property of the
        /// object. The IsInstalled setter calls it that way.
        /// </summary>
        protected virtual void OnPropertyChanged(string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // subVMs
        public MenuVM MenuViewModel { get; set; }

        /// <summary>
        /// Null means the game has no parameters. ShowParametersMenu and
        /// ShowNotInstalledParametersMenu test for exactly that.
        /// </summary>
        private GameParametersVM parametersViewModel;

        // currently works only for installed games (after click Save button)
        public GameParametersVM ParametersViewModel
        {
            get
            {
                return parametersViewModel;
            }
            // value must not be null, because value.AlertParametersViewModel is read before
            // anything is stored. The alert parameters model is copied into the game model first,
            // and only then is the view model kept.
            set
            {
                // Setting model substructure to have a chance for loading alert description
                model.AlertParametersModel = value.AlertParametersViewModel.Model;
                parametersViewModel = value;
            }
        }

        #region Dependency properties
        /// <summary>
        /// These wrappers call GetValue/SetValue, and a DependencyObject may only be touched on its
        /// owning thread. The background animation loops therefore set these properties through
        /// Dispatcher.InvokeAsync.
        /// </summary>
        public bool IsInstallingFinished
        {
            get => (bool)GetValue(IsInstallingProperty);
            set => SetValue(IsInstallingProperty, value);
        }

        public string InstallPath
        {
            get => (string)GetValue(InstallPathProperty);
            set => SetValue(InstallPathProperty, value);
        }

        public bool IsFindingPathFinished
        {
            get => (bool)GetValue(IsFindingPathFinishedProperty);
            set => SetValue(IsFindingPathFinishedProperty, value);
        }

        public bool IsForceHideSessionBlock
        {
            get => (bool)GetValue(IsForceHideSessionBlockProperty);
            set => SetValue(IsForceHideSessionBlockProperty, value);
        }

        /// <summary>
        /// Does nothing when the game is already installed or the model does not ask for path
        /// discovery. Otherwise it animates a "finding" label in InstallPath while the system app
        /// service looks up the game. It then writes the directory it found, or an empty string
        /// when the game is not found, the directory does not exist, or an error occurs.
        /// </summary>
        public virtual async Task FindInstallingPath()
        {
            HelperIO.HelperLog.LogConsole("FindInstallingPath");
            if (IsInstalled)
            {
                return;
            }

            // Both the background loop and this method read this local through closures. Setting
            // it to false ends the loop. The second check inside the dispatcher callback stops an
            // already queued frame from overwriting the final path.
            bool isAnimate = false;
            try
            {
                if (!model.NeedFindInstallingPath)
                {
                    return;
                }

                // Cleared only after the early checks. The finally block below sets it back to
                // true on every exit from the try, including the early return for models that need
                // no search.
                IsFindingPathFinished = false;
                var service = ServiceProvider.GetInstance().GetSystemApp();

                isAnimate = true;
                // Runs on the thread pool and is not awaited. Each tick marshals the text change
                // to the dispatcher because InstallPath is a dependency property. Errors in the
                // loop are only logged.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var suffix = "";
                        while (isAnimate)
                        {
                            await Dispatcher.InvokeAsync(() =>
                            {
                                if (isAnimate)
                                {
                                    InstallPath = $"{Lang.Instance.SelectPathTextFinding.Trans}{suffix}";
                                }
                            });

                            // The suffix cycles "", ".", "..", "..." and then back to "", one step
                            // every 400 ms, so a full cycle takes 1.6 seconds.
                            suffix = suffix.Length >= 3 ? "" : (suffix + ".");
                            await Task.Delay(400);
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperIO.HelperLog.LogWithConsole($"path animation error: {ex}");
                    }
                });
                // The lookup is wrapped with FireAndForgetSafeAsync, with false as its default
                // value and the log as its error sink.
                bool isInstalled = await service.IsAppInstalled(this.model.SystemInstallingNames)
                    .FireAndForgetSafeAsync(
                        defaultValue: false,
                        onError: HelperLog.LogWithConsole);
                string path = "";
                if (isInstalled)
                {
                    var systemPath = await service.GetAppInstalledPath(this.model.SystemInstallingNames)
                        .FireAndForgetSafeAsync(defaultValue: "", onError: HelperLog.LogWithConsole);
                    // Directory.Exists returns false for null or empty strings, so an empty result
                    // from the path lookup is also ignored and logged here.
                    if (Directory.Exists(systemPath))
                    {
                        path = systemPath;
                    }
                    else
                    {
                        HelperLog.LogWithConsole($"FindInstallingPath path {systemPath} was ignored. Directory not found");
                    }
                }

                // The animation is stopped before the final value is written, so the last thing
                // InstallPath shows is the result rather than a "finding" frame.
                isAnimate = false;
                InstallPath = path;
            }
            catch (Exception ex)
            {
                // On any unexpected error the path is cleared, which leaves the user to pick it by
                // hand.
                HelperIO.HelperLog.LogWithConsole($"FindInstallingPath error: {ex}");
                isAnimate = false;
                InstallPath = "";
            }
            finally
            {
                IsFindingPathFinished = true;
            }
        }
        #endregion

        #region Properties (синхронизация с Model)
        public string Name => model.Name;

        public GameNames NameEnum => model.NameEnum;

        // пока не дошли до того, чтобы снести этот флаг
        // чтобы не разбираться, какие события перерисовывают какие свойства
        public virtual bool IsInstalled
        {
            // The getter reads the dependency property, not the model. InnerCmdInstall and
            // CmdDelete copy model.IsInstalled into it after each change. Many Show... properties
            // below read model.IsInstalled directly instead.
            get
            {
                return (bool)GetValue(GameSettingsVM.InstallProperty);
            }
            set
            {
                SetValue(GameSettingsVM.InstallProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Collapsed takes the extra-mod block out of layout completely when the model needs no
        /// extra mods.
        /// </summary>
        public virtual Visibility VisibilityBlockExtraMod
        {
            get
            {
                if (model.NeedExtraMods)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool ShowOpenGuideOnInstallingPage => model.ShowOpenGuideOnInstallingPage;

        /// <summary>
        /// A plain auto-property without change notification, set once from the model in the
        /// constructor.
        /// </summary>
        public virtual bool IsInDeveloping
        {
            get;
            set;
        }
        #endregion

        // методы (команды)

        /// <summary>
        /// Пытается показать описание мода
        /// </summary>
        public virtual bool ShowDescription => !string.IsNullOrWhiteSpace(ModDescription) && ModDescription != Tools.Error;

        /// <summary>
        /// Every read copies model.ExtraMods into a new list. ExtraModText reads it up to twice per
        /// call, and each read gets its own copy.
        /// </summary>
        protected virtual List<BaseModExtraInstallButtonVM> ExtraModList => model.ExtraMods.ToList();

        /// <summary>
        /// CollectionViewSource.GetDefaultView returns the default view for the exact collection
        /// instance it receives, and ExtraModList supplies a fresh list on every call.
        /// </summary>
        public ICollectionView ExtraModListView => CollectionViewSource.GetDefaultView(ExtraModList);

        /// <summary>
        /// Empty here. Derived classes override it to run work once the application has finished
        /// loading.
        /// </summary>
        public virtual void AfterAppLoadingTask()
        {
        }

        /// <summary>
        /// The getter builds a new RelayCommand on every access. When the model wants selection by
        /// exe file, a file picker is opened for the configured exe name. Otherwise a folder picker
        /// is opened. The command is disabled while an install runs.
        /// </summary>
        public virtual RelayCommand CmdSelectPath
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    HelperIO.HelperLog.LogConsole("CmdSelectPath");
                    try
                    {
                        if (model.UseExeFileToSelectInstallFolder)
                        {
                            SelectFilePath(model.InstallFolderByExeTargetFileName);
                        }
                        else
                        {
                            SelectFolderPath();
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"CmdSelectPath error: {ex}");
                        // The error message follows the same flag as the picker. A file-picker
                        // failure names the expected exe file, and a folder-picker failure uses
                        // the generic folder message.
                        if (model.UseExeFileToSelectInstallFolder)
                        {
                            ErrorUI?.Invoke(Lang.Instance.SelectFileError.TransWithFileName(model.InstallFolderByExeTargetFileName));
                        }
                        else
                        {
                            ErrorUI?.Invoke(Lang.Instance.SelectFolderError.Trans);
                        }
                    }
                },
                (o) => IsInstallingFinished);
            }
        }

        /// <summary>
        /// Only BtnSetupText is stored in a dependency property. The other texts are read from
        /// Lang.Instance each time they are accessed, so only this one needs refreshing when the
        /// language changes.
        /// </summary>
        public virtual void HotReloadTranslation()
        {
            BtnSetupText = Lang.Instance.BtnSetup.Trans;
        }

        public IAsyncRelayCommand<object> CmdInstall { get; private set; }

        /// <summary>
        /// Disables install, animates the button text, and calls model.Install with the current
        /// InstallPath. It then copies the installed state, saves the model and switches the menu
        /// to the preview page. After the try/finally, whatever the outcome, the game is marked as
        /// selected on the config service and the list of installed games is broadcast.
        /// </summary>
        protected virtual async Task InnerCmdInstall(object o)
        {
            HelperLog.LogWithConsole("CmdInstall " + this.model.Name);
            bool isAnimate = false;
            try
            {
                IsInstallingFinished = false;
                isAnimate = true;
                // Not awaited. The loop ends when the finally block below sets isAnimate to false.
                Task.Run(async () =>
                {
                    try
                    {
                        var suffix = "";
                        while (isAnimate)
                        {
                            // suffix magic
                            await Dispatcher.InvokeAsync(
                                () =>
                                {
                                    if (isAnimate)
                                    {
                                        BtnSetupText = Lang.Instance.PreviewBtnInstall.Trans + suffix;
                                    }
                                }
                            );
                            // Same cycle as the path animation: "", ".", "..", "...", and again,
                            // one step every 400 ms.
                            suffix = suffix.Length >= 3 ? "" : (suffix + ".");
                            await Task.Delay(400);
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"CmdInstall animations: {ex}");
                    }
                });

                // ErrorUI is passed down so that the model can report its own install errors to
                // the user.
                await model.Install(InstallPath, ErrorUI);
                IsInstalled = model.IsInstalled;

                HelperLog.LogWithConsole($"CmdInstall {IsInstalled} {model.IsInstalled}");
                model.Save();

                // Passes the same command parameter on. The null-conditional calls skip the switch
                // when there is no menu or no preview command.
                MenuViewModel?.CmdMenuSelectPreview?.Execute(o);
            }
            catch (InvalidDataException ex)
            {
                // An InvalidDataException is only logged, with no user message from here. Every
                // other exception shows the generic install error below.
                HelperLog.LogWithConsole($"CmdInstall {this.model.Name} error: {ex}");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"CmdInstall {this.model.Name}: {ex}");
                ErrorUI?.Invoke(Lang.Instance.ModInstallError.Trans);
            }
            finally
            {
                // Resetting the button text overwrites the last animation frame. Because the
                // catches above do not rethrow, the code after this block runs on success and on
                // failure alike.
                isAnimate = false;
                IsInstallingFinished = true;
                BtnSetupText = Lang.Instance.BtnSetup.Trans;
            }
            
            // Просто триггерим ссылку, мы ее по-любому поставили
            IStreamerGamesConfigService gi = ServiceProvider.GetInstance().GetStreamerConfigsService();
            // The GUID from common settings identifies this client to the config service. The call
            // is not awaited, and errors go to the log.
            string guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            TaskExtension.FireAndForgetSafeAsync(gi.SetSelectedGame(guid, this.Name), HelperLog.LogWithConsole);

            // отправляем ивент, в котором перечисляем установленные игры
            ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent("game_install_list", new GameInstallStateList());
        }

        #region Mod folder
        public IAsyncRelayCommand CmdOpenModFolder { get; private set; }

        /// <summary>
        /// isOpeningModFolder disables the command for the whole open, including the one-second
        /// delay in InternalOpenModFolder. Repeated clicks within that second are ignored.
        /// </summary>
        private async Task InnerOpenModFolder()
        {
            HelperLog.LogConsole("CmdOpenModFolder");
            try
            {
                isOpeningModFolder = true;
                await InternalOpenModFolder();
            }
            catch (Exception ex)
			{
                HelperLog.LogWithConsole($"CmdOpenModFolder: {ex}");
                ErrorUI?.Invoke(Lang.Instance.UnexpectedRuntimeError.Trans);
            }
            finally
            {
                isOpeningModFolder = false;
            }
        }

        protected virtual async Task InternalOpenModFolder()
        {
            // Opens the model's mod zip path in the file explorer. The delay keeps the command
            // disabled for 1000 ms afterwards.
            UserHelper.SafeOpenFileInExplorer(this.model.GetModZipPath());
            await Task.Delay(1000);
        }
        #endregion

        /// <summary>
        /// The getter builds a new command on every access. The uninstall runs synchronously on the
        /// calling thread with true as its second argument. The installed-games list is broadcast
        /// after the try/finally, even when the uninstall failed.
        /// </summary>
        public virtual RelayCommand CmdDelete
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    HelperLog.LogConsole("CmdDelete");
                    try
                    {
                        isUninstalling = true;
                        model.Uninstall(ErrorUI, true);
                        IsInstalled = model.IsInstalled;
                        model.Save();
                    }
					catch (Exception ex)
					{
                        HelperLog.LogWithConsole($"CmdDelete: {ex}");
                        ErrorUI?.Invoke(Lang.Instance.ModUninstallError.Trans);
                    }
                    finally
                    {
                        isUninstalling = false;
                    }

                    // отправляем ивент, в котором перечисляем установленные игры
                    ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent("game_install_list", new GameInstallStateList());
                },
                (o) => !isUninstalling);
            }
        }

        /// <summary>
        /// A single-selection folder picker that starts in the given path, which is normally the
        /// current InstallPath, and keeps the choice out of the recent-items list. Derived classes
        /// may override it to change the options.
        /// </summary>
        protected virtual CommonOpenFileDialog GenerateFolderDialog(string initPath)
        {
            var dialog = new CommonOpenFileDialog()
            {
                Title = Lang.Instance.DialogSelectFolder.Trans,

                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                InitialDirectory = initPath,
                DefaultDirectory = initPath,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };

            return dialog;
        }

        /// <summary>
        /// Same options as the folder dialog, but for files. Filters are added in array order, and
        /// a null array leaves the dialog without filters.
        /// </summary>
        protected virtual CommonOpenFileDialog GenerateFileDialog(string initPath, CommonFileDialogFilter[] filters = null)
        {
            var dialog = new CommonOpenFileDialog()
            {
                Title = Lang.Instance.DialogSelectFile.Trans,

                IsFolderPicker = false,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                InitialDirectory = initPath,
                DefaultDirectory = initPath,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };

            if (filters is not null)
            {
                foreach (var filter in filters)
                {
                    dialog.Filters.Add(filter);
                }
            }

            return dialog;
        }
        /// <summary>
        /// The using block disposes the dialog. Any result other than Ok, such as cancel, leaves
        /// InstallPath unchanged.
        /// </summary>
        public virtual void SelectFolderPath()
        {
            // SelectedPath == InstallPath
            using (CommonOpenFileDialog dialog = this.GenerateFolderDialog(this.InstallPath))
            {
                CommonFileDialogResult result = dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    this.InstallPath = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// The filter uses fileName as its label and "exe" as its extension. After a pick, the
        /// folder of the chosen file must also contain a file named fileName. With fileName
        /// "game.exe" and a pick of "D:\G\launcher.exe", the code checks "D:\G\game.exe". If it
        /// exists, InstallPath becomes "D:\G". If not, InstallPath is cleared and the not-found
        /// error is shown.
        /// </summary>
        public virtual void SelectFilePath(string fileName)
        {
            CommonFileDialogFilter[] filters = new CommonFileDialogFilter[] { new CommonFileDialogFilter(fileName, "exe") };
            using (CommonOpenFileDialog dialog = this.GenerateFileDialog(this.InstallPath, filters))
            {
                CommonFileDialogResult result = dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    var fileInfo = new FileInfo(dialog.FileName);
                    var folderInfo = fileInfo.Directory;
                    if (File.Exists(Path.Combine(folderInfo.FullName, fileName)))
                    {
                        InstallPath = folderInfo.FullName;
                    }
                    else
                    {
                        InstallPath = "";
                        this.ErrorUI?.Invoke(Lang.Instance.SelectFileNotFoundError.TransWithFileName(fileName));
                    }
                }
            }
        }

        /// <summary>
        /// Получает описание мода по имени из Model. Можно переопределить, чтобы получать другие описания
        /// </summary>
        public virtual string ModDescription
        {
            get
            {
                // Looked up by model.Name through a safe getter. ShowDescription hides the block
                // when the result is blank or equals Tools.Error.
                return Lang.Instance.SafeGetModDescriptions(model.Name);
            }
        }

        /// <summary>
        /// Получает описание выбора пути по имени из Model. Можно переопределить, чтобы получать другие описания
        /// </summary>
        public virtual string SelectPathText
        {
            get
            {
                return Lang.Instance.SafeGetModSelectPathDescription(model.Name);
            }
        }

        /// <summary>
        /// Название блока, в котором описано содержимое папки, в которую ведет кнопка меню
        /// </summary>
        public string OpenModFolderDescription => Lang.Instance.SafeGetOpenModFolderDescription(model.Name);

        /// <summary>
        /// Название кнопки, ведущей в папку с внешними модами игры
        /// </summary>
        public string OpenModFolderButtonText => Lang.Instance.OpenModFolderButtonText.Trans.ToUpperInvariant();

        /// <summary>
        /// Название блока внешних модов
        /// </summary>
        public virtual string ExtraModText
        {
            get
            {
                // The singular label is used only for a null list or exactly one mod; any other
                // count, including zero, gets the plural label. For example, two extra mods give
                // ExtraModsText and one gives ExtraModText.
                if (ExtraModList is null || (ExtraModList.Count == 1))
                {
                    return Lang.Instance.ExtraModText.Trans;
                }
                else
                {
                    return Lang.Instance.ExtraModsText.Trans;
                }
            }
        }

        /// <summary>
        /// Название кнопки "Настройки"
        /// </summary>
        public virtual string SetupText => Lang.Instance.SetupText.Trans;

        /// <summary>
        /// Stored as a dependency property so that the install animation and HotReloadTranslation
        /// can change it while it stays bound.
        /// </summary>
        public string BtnSetupText
        {
            get => (string)GetValue(GameSettingsVM.BtnSetupTextProperty);
            set => SetValue(GameSettingsVM.BtnSetupTextProperty, value);
        }

        /// <summary>
        /// The default comes from a static field initializer, so it is the translation active when
        /// the type is first used. Later language changes reach the value only through
        /// HotReloadTranslation.
        /// </summary>
        public static readonly DependencyProperty BtnSetupTextProperty
            = DependencyProperty.Register("BtnSetupText", typeof(string), typeof(GameSettingsVM), new PropertyMetadata(Lang.Instance.BtnSetup.Trans));

        public virtual string BtnDeleteText => Lang.Instance.BtnDelete.Trans;

        public virtual string BtnOpenUrlText => Lang.Instance.BtnOpenUrl.Trans;

        // для меню _presets (работает только с ивентами)
        public virtual bool ShowPricesMenu => model.IsInstalled;

        // для меню ивентов _config (работает только с ивентами)
        public virtual bool ShowEventsConfigMenu => !ForceHideEventsConfigMenu && model.IsInstalled;

        // для меню параметров _parameters 
        // на текущий момент игра не имеет параметров или она не установлена
        public virtual bool ShowParametersMenu => this.ParametersViewModel != null && model.IsInstalled;

        // для меню тестовых команд _test_commands
        public virtual bool ShowTestGameMenu => model.IsInstalled;

        // для меню гайда
        public virtual bool ShowGuideMenu => !string.IsNullOrEmpty(model.GuideURL);

        /// <summary>
        /// Both conditions must hold. This value also feeds InnerIsCmdMenuRunGameEnabled, so the
        /// run command is disabled for games that are not runnable or not installed.
        /// </summary>
        public virtual bool ShowRunGameMenu => model.IsRunnable && model.IsInstalled;

        #region меню для неустановленных игр
        // модели для неустановленных _preset_not_installed (всегда показывается)
        public virtual bool ShowNotInstalledPricesMenu => true;

        // для меню ивентов _config_not_installed (всегда показывается)
        public virtual bool ShowNotInstalledEventsConfigMenu => !ForceHideEventsConfigMenu;

        // для меню параметров _parameters_not_installed (работает только с ивентами) 
        // у игры есть параметры
        public virtual bool ShowNotInstalledParametersMenu => this.ParametersViewModel != null;

        // для меню тестовых команд _test_commands (всегда показывается)
        public virtual bool ShowNotInstalledTestGameMenu => true;
        #endregion


        // показывать ли блок установки
        public virtual bool ForceHideInstallMenu { set; get; } = false;

        // показывать превью с кнопками мода
        public virtual bool ForceHidePreviewShortcutsBlock { set; get; } = false;

        // скрыт поиск установочного пути, либо у игры есть внутренний установщик
        public virtual bool HideInstallingPath => model.HideInstallingPath;

        // скрыт поиск установочного пути, либо у игры есть внутренний установщик
        public virtual bool HideInstallingButton => model.HideInstallingButton;

        // блок показа пути до папки с внешними модами
        public virtual bool ShowOpenModFolderBlock { set; get; } = false;

        // показ превью для установленных игр
        public virtual bool ShowPreviewInstalledBlock => model.IsInstalled;

        /// <summary>
        /// Depends only on the installed state. IsForceHideSessionBlock is a separate flag that
        /// this property does not read.
        /// </summary>
        public virtual bool ShowSessionBlock => model.IsInstalled;

        #region Common Game Settings as Commands

        // Меню открыть Guide
        public virtual RelayCommand CmdMenuOpenGuide
        {
            get
            {
                // The getter builds a new command on every access, with no canExecute. When the
                // URL opens, a popup offering to copy it is shown for 5 * 1000 = 5000 ms.
                // Otherwise the guide error is shown.
                return new RelayCommand((o) =>
                {
                    HelperLog.LogDebugWithConsole("CmdMenuOpenGuide start");
                    var guideUrl = model?.GuideURL;
                    if (Tools.SafeOpenUrl(guideUrl, true))
                    {
                        NotifyWindow.CreateAndShow_CopyToClipboardPopup(guideUrl, 5 * 1000);
                    }
                    else
                    {
                        ErrorUI?.Invoke(Lang.Instance.ModOpenGuideUrlError.Trans);
                    }
                }, null);
            }
        }

        public IAsyncRelayCommand CmdMenuRunGame { get; protected set; }

        /// <summary>
        /// Starts the game through the model and then keeps the command disabled for the
        /// eight-second wait. A failure shows RunGameError. The finally block re-enables the
        /// command even when the launch throws.
        /// </summary>
        protected virtual async Task InnerCmdMenuRunGame()
        {
            HelperLog.LogWithConsole($"CmdMenuRunGame: {model.Name}");
            try
            {
                this.isWaitTimerEnd = false;
                model.RunGame(this.ErrorUI);
                await this.RunGameWaitTimer();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"CmdMenuRunGame: {ex}");
                ErrorUI?.Invoke(Lang.Instance.RunGameError.Trans);
            }
            finally
            {
                this.isWaitTimerEnd = true;
            }
        }

        /// <summary>
        /// Both the menu visibility and the end of the post-launch timer are required before the
        /// game can be launched again.
        /// </summary>
        protected virtual bool InnerIsCmdMenuRunGameEnabled() => this.ShowRunGameMenu && isWaitTimerEnd;
        
        /// <summary>
        /// A fixed 8 * 1000 = 8000 ms pause, used only to keep the run command disabled after a
        /// launch.
        /// </summary>
        protected async Task RunGameWaitTimer()
        {
            HelperLog.LogDebugWithConsole($"RunGameWaitTimer start");
            await Task.Delay(8 * 1000);
            HelperLog.LogDebugWithConsole($"RunGameWaitTimer end");
        }

        /// <summary>
        /// The protected getters are handed to the commands as canExecute. The public virtual ones
        /// below return the same flags for callers outside the class, and derived classes may
        /// override them.
        /// </summary>
        protected bool IsStartTwitchSessionCommandEnabled() => this.isStartTwitchSessionCmdFinished;
        protected bool IsStartTikTokSessionCommandEnabled() => this.isStartTikTokSessionCmdFinished;
        protected bool IsStopTwitchSessionCommandEnabled() => this.isStopTwitchSessionCmdFinished;
        protected bool IsStopTikTokSessionCommandEnabled() => this.isStopTikTokSessionCmdFinished;
        public virtual bool IsStartTwitchSessionCommandFinished() => this.isStartTwitchSessionCmdFinished;
        public virtual bool IsStartTikTokSessionCommandFinished() => this.isStartTikTokSessionCmdFinished;
        public virtual bool IsStopTwitchSessionCommandFinished() => this.isStopTwitchSessionCmdFinished;
        public virtual bool IsStopTikTokSessionCommandFinished() => this.isStopTikTokSessionCmdFinished;

        /// <summary>
        /// Runs the preview menu's ForceOnPropertyChanged through the UI dispatcher so its bindings
        /// re-read the command flags. MenuViewModel and its PreviewMenuVM must not be null here.
        /// </summary>
        protected async Task TriggerNotifyMenuVM()
        {
            await DispatcherUtilityUI.RunAsyncDispatchedTask(() =>
            {
                this.MenuViewModel.PreviewMenuVM.ForceOnPropertyChanged();
            });
        }
        #endregion

        #region TwitchStart authorize _icon+text button

        public IAsyncRelayCommand CmdMenuStartTwitchSession { get; private set; }

        /// <summary>
        /// Clears the flag and refreshes the menu before starting, and restores both in finally. On
        /// failure it picks the message by exception type: server unavailable or not found shows
        /// SelectGameUnexpected, anything else shows SetStartSessionError. It then stops the Twitch
        /// integration to undo a partial start. That stop runs after CmdStartIntegration has
        /// already released integrationLocker.
        /// </summary>
        private async Task InnerCmdMenuStartTwitchSession()
        {
            try
            {
                this.isStartTwitchSessionCmdFinished = false;
                await TriggerNotifyMenuVM();
                await this.CmdStartIntegration(Service.EventSource.IntegrationEventSource.Platform.Twitch);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"CmdMenuStartTwitchSession unexpected error: {ex}");
                if(ex is ServerUnvailableException || ex is ServerNotFoundException)
                {
                    ErrorUI?.Invoke($"{Lang.Instance.SelectGameUnexpected.Trans}");
                }
                else
                {
                    ErrorUI?.Invoke($"{Lang.Instance.SetStartSessionError.Trans}");
                }

                await InternalStopIntegration(Service.EventSource.IntegrationEventSource.Platform.Twitch, this.model.NameEnum);
            }
            finally
            {
                this.isStartTwitchSessionCmdFinished = true;
                await TriggerNotifyMenuVM();
            }
        }
        #endregion

        #region TikTokStart authorize _icon+text button

        public IAsyncRelayCommand CmdMenuStartTikTokSession { get; private set; }

        /// <summary>
        /// Same shape as the Twitch start, but every exception gets the same TikTok message before
        /// the TikTok integration is stopped.
        /// </summary>
        private async Task InnerCmdMenuStartTikTokSession()
        {
            try
            {
                this.isStartTikTokSessionCmdFinished = false;
                await TriggerNotifyMenuVM();
                await this.CmdStartIntegration(
                    InteractiveGameClientWPF.Service.EventSource.IntegrationEventSource.Platform.TikTok);
            }
            catch (Exception ex)
            {
                HelperIO.HelperLog.LogWithConsole($"CmdMenuStartTikTokSession unexpected error: {ex}");
                ErrorUI?.Invoke(Lang.Instance.TikTokSession_UnexpectedStartingError.TransWithDiscordURL());
                await InternalStopIntegration(Service.EventSource.IntegrationEventSource.Platform.TikTok, this.model.NameEnum);
            }
            finally
            {
                this.isStartTikTokSessionCmdFinished = true;
                await TriggerNotifyMenuVM();
            }
        }
        #endregion

        #region Start integration

        /// <summary>
        /// The try-start notice is sent before the lock is taken. Under the lock there are three
        /// cases. With no active session, this is the first platform. With a session for another
        /// game, that game's integrations are closed, and this is still the first platform. With a
        /// session for this game, only the platform connection runs. For example, starting TikTok
        /// while Twitch already runs for this game skips both first-platform hooks and the mode
        /// start.
        /// </summary>
        protected async Task CmdStartIntegration(Platform platform)
        {
           ServiceSMM.SendTryStartIntegration(this.model.NameEnum, $"plat_{platform}");
            string game = this.model.Name;
            bool isFirstPlatform = true;
            // The lock is held across every await below. CmdStopIntegration and
            // WaitFinishIntegrationCmd use the same semaphore, so a start and a stop on this view
            // model never overlap. CloseOtherIntegrations takes the other game's own lock, not
            // this one.
            await this.integrationLocker.WaitAsync();
            try
            {
                this.FreeTestVM();
                IGameSession gameSessionService = ServiceProvider.GetInstance().GetGameSessionService();
                if (gameSessionService.IsSessionStarted)
                {
                    GameNames sessionGame = gameSessionService.CurrentSessionGame;
                    if (sessionGame != this.model.NameEnum)
                    {
                        HelperLog.LogWithConsole(($"{game} close old integration for {sessionGame}"));
                        await this.CloseOtherIntegrations(sessionGame);
                    }
                    else
                    {
                        isFirstPlatform = false;
                    }
                }

                if (isFirstPlatform)
                {
                    HelperLog.LogWithConsole("BeforeStartingIntegration_OnFirstPlatform " + game);
                    await this.BeforeStartingIntegration_OnFirstPlatform();
                    HelperLog.LogWithConsole("BeforeStartingIntegration_OnFirstPlatform " + game + " ends");
                }

                HelperLog.LogWithConsole($"{nameof(InternalStartIntegration)} {game} {platform}");
                // A false result means InternalStartIntegration has already shown the error and
                // stopped the platform. Returning skips the events, hooks and stats, while finally
                // still releases the lock.
                if (!await this.InternalStartIntegration(platform))
                {
                    return;
                }
                HelperLog.LogWithConsole($"{nameof(InternalStartIntegration)} {game} {platform} ends");

                // SendStartIntegrationEvents catches and logs its own errors, so a failed
                // broadcast does not undo a successful start.
                this.SendStartIntegrationEvents();

                AppSettingsProvider appSettings = AppSettingsProvider.GetInstance();

                if (isFirstPlatform)
                {
                    HelperLog.LogWithConsole("AfterStartingIntegration_OnFirstPlatform " + game);
                    await this.AfterStartingIntegration_OnFirstPlatform();
                    // The mode start is sent only when the sender is a VersionedWebSocketSender
                    // and the model is a GameSettingsModelModes, and only on the first platform.
                    if (this.model.GetEventSender() is VersionedWebSocketSender vws
                        && this.model is GameSettingsModelModes)
                    {
                        vws.Mode_SendStart(this.model);
                    }
                    HelperLog.LogWithConsole("AfterStartingIntegration_OnFirstPlatform " + game + " ends");
                }

                // Runs on every successful start, whether or not this was the first platform.
                appSettings.ComplexVM.DashboardVM.Model.UpdateAllStats();
            }
            finally
            {
                integrationLocker.Release();
            }
        }

        /// <summary>
        /// If the test-events view model exists and was last used for a different, non-empty game,
        /// it is released synchronously so it does not stay on that other game. Errors are only
        /// logged, so they never block the start.
        /// </summary>
        private void FreeTestVM()
        {
            try
            {
                var testEvents = AppSettingsProvider.GetInstance().ComplexVM.TestEventsVM;
                if (testEvents is null)
                { 
                    return;
                }
                var testGame = testEvents.LastTestedGame();
                if (testGame == GameNames.is_empty
                    || testGame == this.NameEnum)
                {
                    return;
                }
                AppSettingsProvider.GetInstance().ComplexVM.TestEventsVM.FreeLastUsedVM_SyncClosed();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GameSettingsVM free test vm error: {ex}");
            }
        }
        #endregion

        #region Stop Twitch session _icon+text button

        public IAsyncRelayCommand CmdMenuStopTwitchSession { get; private set; }

        /// <summary>
        /// There is no catch here because CmdStopIntegration logs its own exceptions. The finally
        /// block still restores the flag and refreshes the menu.
        /// </summary>
        private async Task InnerCmd_MenuStopTwitchSession()
        {
            try
            {
                this.isStopTwitchSessionCmdFinished = false;
                await TriggerNotifyMenuVM();
                await this.CmdStopIntegration(Service.EventSource.IntegrationEventSource.Platform.Twitch);
            }
            finally
            {
                this.isStopTwitchSessionCmdFinished = true;
                await TriggerNotifyMenuVM();
            }
        }

        /// <summary>
        /// Entry point for the source-disconnected handler. The work is dispatched to the UI thread
        /// and first waits for any running start or stop on this view model to finish. The flag is
        /// cleared and the command property raised before and after the stop, so bound controls
        /// re-query its state. errPrefix is put in front of the log line to show who called.
        /// </summary>
        public async Task ExternalCmd_MenuStopTwitchSession(string errPrefix)
        {
            await DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
            {
                try
                {
                    // Waits only until the current holder of integrationLocker releases it.
                    // CmdStopIntegration then acquires the lock again itself.
                    await this.WaitFinishIntegrationCmd();
                    this.isStopTwitchSessionCmdFinished = false;
                    try
                    {
                        OnPropertyChanged(nameof(CmdMenuStopTwitchSession));
                        await InnerCmd_MenuStopTwitchSession();
                    }
                    finally
                    {
                        OnPropertyChanged(nameof(CmdMenuStopTwitchSession));
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"{errPrefix}{nameof(ExternalCmd_MenuStopTwitchSession)} error: {ex}");
                }
            });
        }
        #endregion

        #region Stop TikTok session _icon+text button

        public IAsyncRelayCommand CmdMenuStopTikTokSession { get; private set; }

        private async Task InnerCmd_MenuStopTikTokSession()
        {
            try
            {
                this.isStopTikTokSessionCmdFinished = false;
                await TriggerNotifyMenuVM();
                await this.CmdStopIntegration(Service.EventSource.IntegrationEventSource.Platform.TikTok);
            }
            finally
            {
                this.isStopTikTokSessionCmdFinished = true;
                await TriggerNotifyMenuVM();
            }
        }

        /// <summary>
        /// The TikTok twin of ExternalCmd_MenuStopTwitchSession, with the same waiting, flag
        /// handling and logging.
        /// </summary>
        public async Task ExternalCmd_MenuStopTikTokSession(string errPrefix)
        {
            await DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
            {
                try
                {
                    await this.WaitFinishIntegrationCmd();
                    this.isStopTikTokSessionCmdFinished = false;
                    try
                    {
                        OnPropertyChanged(nameof(CmdMenuStopTikTokSession));
                        await InnerCmd_MenuStopTikTokSession();
                    }
                    finally
                    {
                        OnPropertyChanged(nameof(CmdMenuStopTikTokSession));
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"{errPrefix}{nameof(ExternalCmd_MenuStopTikTokSession)} error: {ex}");
                }
            });
        }
        #endregion

        #region Connect and connecting
        /// <summary>
        /// Makes IsConnectedToGame, ConnectToGame and DisconnectFromGame on this view model take
        /// turns. SemaphoreSlim is not reentrant, so code that holds it must not call these methods
        /// on the same instance.
        /// </summary>
        protected readonly SemaphoreSlim connectedToGameLocker = new SemaphoreSlim(1, 1);

        public async Task<bool> IsConnectedToGame()
        {
            await this.connectedToGameLocker.WaitAsync();
            try
            {
                return await model.EventSender?.IsConnected();
            }
            finally
            {
                this.connectedToGameLocker.Release();
            }
        }

        /// <summary>
        /// На некоторых играх она подцепит не сразу, потому что окно взлетает через 4 секунды.
        /// В нашей логике это нормально, потому что подцепить можно руками, либо дочекаться
        /// </summary>
        /// <returns></returns>
        public async Task ConnectToGame()
        {
            await connectedToGameLocker.WaitAsync();
            try
            {
                // Connects only when the sender reports that it is not connected. Task.Run moves
                // InternalConnectToGame to the thread pool.
                if (!await model.EventSender?.IsConnected())
                {
                    await Task.Run(InternalConnectToGame);
                }
            }
            finally
            {
                connectedToGameLocker.Release();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when the model has no sender. For a sender that can be
        /// started, the socket senders of all other games are stopped first and then this one is
        /// started with true. Other sender types are only logged.
        /// </summary>
        protected virtual async Task InternalConnectToGame()
        {
            IEventSender sender = model.EventSender;
            if (sender is null)
            {
                throw new ArgumentNullException(nameof(sender), $"{model.NameEnum} has null sender");
            }
            if (sender is ISenderStarter senderStarter)
            {
                HelperLog.LogWithConsole($"[{this.Name}] InternalConnectToGame: websocket connecting to the game");
                // This game is passed as the exception, so only other games' view models are asked
                // to disconnect, each under its own connection lock.
                await StopWebSockets(this.model.NameEnum);
                senderStarter.StartSender(true);
            }
            else
            {
                HelperLog.LogWithConsole($"[{this.Name}] InternalConnectToGame: connecting to the game");
            }
        }

        /// <summary>
        /// Walks every known game info. Each other game whose sender is an ISenderStarter is
        /// disconnected through its view model. An exception ends the loop, so later games in the
        /// list are not visited, and the error is logged.
        /// </summary>
        private static async Task StopWebSockets(GameNames except)
        {
            try
            {
                GameInfoProvider provider = GameInfoProvider.GetInstance();
                var infos = provider.GetAllGameInfos();
                foreach (var info in infos)
                {
                    if (info.NameEnum != except && info.GetEventSender() is ISenderStarter)
                    {
                        await provider.GetGameVM(info.GameID).DisconnectFromGame();
                    }
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"{nameof(StopWebSockets)}: {ex}");
            }
        }
        #endregion

        #region Disconnect
        public async Task DisconnectFromGame()
        {
            await connectedToGameLocker.WaitAsync();
            try
            {
                // Disconnects only when the sender reports a live connection. Otherwise nothing is
                // done.
                if (await model.EventSender?.IsConnected())
                {
                    await Task.Run(InternalDisconnectFromGame);
                }
            }
            finally
            {
                connectedToGameLocker.Release();
            }
        }
        /// <summary>
        /// Takes no lock. A missing sender counts as not connected because of the ?? false.
        /// </summary>
        public void DisconnectFromGame_Sync()
        {
            if (model.EventSender?.IsConnected_Sync() ?? false)
            {
                InternalDisconnectFromGame_Sync();
            }
        }

        /// <summary>
        /// Delegates to the synchronous version, so overriding InternalDisconnectFromGame_Sync
        /// changes both paths unless this method is also overridden.
        /// </summary>
        protected virtual async Task InternalDisconnectFromGame()
        {
            InternalDisconnectFromGame_Sync();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Only senders implementing ISenderStarter are stopped. A null sender or any other sender
        /// type is left untouched.
        /// </summary>
        protected virtual void InternalDisconnectFromGame_Sync()
        {
            IEventSender sender = model.EventSender;
            if (sender is null)
            {
                return;
            }
            if (sender is ISenderStarter senderStarter)
            {
                senderStarter.StopSender();
            }
        }
        #endregion

        #region Integration methods
        /// <summary>
        /// Starts the session for this game. For Twitch it checks the extension and auth flags:
        /// either one shows a message, stops the platform and returns false. It then connects to
        /// the game and connects the platform event source. Any result other than Ok is mapped to a
        /// message, the platform is stopped and false is returned. Otherwise the integration start
        /// is reported and true is returned.
        /// </summary>
        protected virtual async Task<bool> InternalStartIntegration(Platform platform)
        {
            var serviceProvider = ServiceProvider.GetInstance();
            var appSettings = AppSettingsProvider.GetInstance();
            string guid = appSettings.CommonSettings.GUID;
            GameNames game = this.model.NameEnum;

            var startStatus = await serviceProvider.GetGameSessionService().StartSession(game);
            // When the session cannot be set, the error is shown and the Twitch checks below are
            // skipped, while execution carries on to the game connection.
            if (!startStatus.IsOperationSetSessionOk)
            {
                HelperLog.LogWithConsole($"[{this.Name}] InternalStartIntegration error: unexpected set session error");
                ErrorUI?.Invoke(Lang.Instance.SetStartSessionError.Trans);
            }
            else if (platform == Platform.Twitch)
            {
                if (startStatus.NeedInstallExtension)
                {
                    HelperLog.LogWithConsole($"[{this.Name}] InternalStartIntegration error: need install Twitch ext");
                    // IsFirstSessionRun is cleared only by
                    // AfterStartingIntegration_OnFirstPlatform, so the first-time wording appears
                    // until a first session has fully started.
                    string errText = appSettings.CommonSettings.IsFirstSessionRun 
                        ? Lang.Instance.NeedInstallTwitchExtensionFirstTime.Trans
                        : Lang.Instance.NeedInstallTwitchExtension.Trans;
                    ErrorUI?.Invoke(errText);
                    await InternalStopIntegration(platform, this.model.NameEnum);
                    return false;
                }
                if (startStatus.NeedResetTwitchAuth)
                {
                    HelperLog.LogWithConsole($"[{this.Name}] InternalStartIntegration error: need reset Twitch auth");
                    ErrorUI?.Invoke(Lang.Instance.NeedResetTwitchAuth.Trans);
                    // The Twitch authorization is cancelled in finally, so it is reset even when
                    // stopping the integration throws.
                    try
                    {
                        await InternalStopIntegration(platform, this.model.NameEnum);
                    }
                    finally
                    {
                        await appSettings.ComplexVM.ComplexAuthorizeVM.TwitchAuthorizeVM.CancelAuthorize();
                    }
                    return false;
                }
            }
            HelperLog.LogWithConsole($"[{this.Name}] InternalStartIntegration: connecting to the game");
            // ConnectToGame takes connectedToGameLocker and does nothing when the game is already
            // connected, for example when a second platform is started.
            await ConnectToGame();
            HelperLog.LogWithConsole($"[{this.Name}] InternalStartIntegration connecting to event source");
            IntegrationEventSource.ConnectionResult status = await serviceProvider
                .GetIntegrationEventSource()
                .Connect(platform, this.model.NameEnum);

            if (status != IntegrationEventSource.ConnectionResult.Ok)
            {
                HelperLog.LogWithConsole($"[{this.Name}] {nameof(InternalStartIntegration)} connecting status error: {status}");
                ProcessPlatformConnectError(platform, status);
                await InternalStopIntegration(platform, this.model.NameEnum);
                return false;
            }

            // Reports the start together with the selected mod version. An error here is only
            // logged and does not turn a successful start into a failure.
            try
            {
                var gi = GameInfoProvider.GetInstance().GetGameInfo(this.model.NameEnum).GetCommonGameSettings().SelectedModVersion;
                ServiceSMM.SendIntegrationStarted(this.model.NameEnum, gi);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"[{this.Name}] {nameof(InternalStartIntegration)} 'send integration started' error: {ex}");
            }
            return true;
        }

        /// <summary>
        /// Maps a connection result to a user message. Fail shows nothing, and unknown values get
        /// the inner-error text. InvalidUserGUID and FewUsersUseTheSameAccount also raise the
        /// platform-cancelled-auth event for the given platform. For example, ServerOffline shows
        /// ServerOfflineErr and resets nothing.
        /// </summary>
        private void ProcessPlatformConnectError(Platform platform,
            IntegrationEventSource.ConnectionResult status)
        {
            bool resetTwitchGUID = false;
            string errorMessage = null;
            switch (status)
            {
                case IntegrationEventSource.ConnectionResult.ControllerInternalError:
                    errorMessage = Lang.Instance.ConnectionControllerInnerErr.Trans;
                    break;

                case IntegrationEventSource.ConnectionResult.InvalidUserGUID:
                    errorMessage = Lang.Instance.ConnectionControllerInvalidGUID.Trans;
                    resetTwitchGUID = true;
                    break;

                case IntegrationEventSource.ConnectionResult.FewUsersUseTheSameAccount:
                    errorMessage = Lang.Instance.ConnectionControllerInvalidIP.Trans;
                    resetTwitchGUID = true;
                    break;

                case IntegrationEventSource.ConnectionResult.ServerOffline:
                    errorMessage = Lang.Instance.ServerOfflineErr.Trans;
                    break;

                case IntegrationEventSource.ConnectionResult.InvalidTikTokUsername:
                    errorMessage = Lang.Instance.TikTokSession_InvalidUsername.Trans;
                    break;

                case IntegrationEventSource.ConnectionResult.Fail:
                    break;

                default:
                    errorMessage = Lang.Instance.ConnectionControllerInnerErr.Trans;
                    break;
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                ErrorUI?.Invoke(errorMessage);
            }

            if (resetTwitchGUID)
            {
                ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnPlatformCanceledAuth(this, platform);
            }
        }

        /// <summary>
        /// Stops Twitch and then TikTok on the other game's view model. Each stop takes that view
        /// model's own integrationLocker. When no view model is found for the game, nothing
        /// happens.
        /// </summary>
        protected async Task CloseOtherIntegrations(GameNames game)
        {
            var vm = GameInfoProvider.GetInstance().GetGameVM(game);
            if (vm is not null)
            {
                await vm.CmdStopIntegration(Service.EventSource.IntegrationEventSource.Platform.Twitch);
                await vm.CmdStopIntegration(Service.EventSource.IntegrationEventSource.Platform.TikTok);
            }
        }

        /// <summary>
        /// The SetSelectedGame call is awaited without a guard, so its exception aborts the start
        /// and reaches the command's catch. The subscription check is wrapped so that it only logs.
        /// Dispatcher.InvokeAsync with an async lambda returns an operation whose result is the
        /// lambda's Task. The first await gets that Task and the second waits for it, so the
        /// settings are loaded and sent before this method returns.
        /// </summary>
        protected virtual async Task BeforeStartingIntegration_OnFirstPlatform()
        {
            ServiceProvider serviceProvider = ServiceProvider.GetInstance();
            var appSettings = AppSettingsProvider.GetInstance();
            UpdateVM updatedVM = appSettings.ComplexVM.UpdateVM;
            string guid = appSettings.CommonSettings.GUID;
            await serviceProvider.GetStreamerConfigsService().SetSelectedGame(guid, this.model.Name);

            await serviceProvider.GetSubscriptionService().IsSubscribed(guid, false, true).RunAsyncTaskSafe(HelperLog.LogWithConsole);
            await await Dispatcher.InvokeAsync(async () =>
            {
                await this.MenuViewModel.EventsSettingsVM.LoadAndSendActualSettings(true)
                .FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                // Закрыть баннер на случай, если он не успел обновиться сам
                if (updatedVM is not null)
                {
                    // Closes the update banner, as the existing note says, when an update view
                    // model exists.
                    updatedVM.ShowUI = false;
                }
            });
        }

        /// <summary>
        /// Clears the first-run flag so later extension prompts use the normal text. It then starts
        /// the dashboard timer and resets its stats. It runs synchronously and returns a completed
        /// task.
        /// </summary>
        protected virtual Task AfterStartingIntegration_OnFirstPlatform()
        {
            var appSettings = AppSettingsProvider.GetInstance();
            appSettings.CommonSettings.SetIsFirstSessionRun(false);
            DashboardModel dashboard = appSettings.ComplexVM.DashboardVM.Model;
            dashboard.StartTimer();
            dashboard.ResetStats();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs under the same integrationLocker as the start. Exceptions are logged and not
        /// rethrown, so callers such as CloseOtherIntegrations continue with the next platform.
        /// </summary>
        protected async Task CmdStopIntegration(Platform platform)
        {
            await integrationLocker.WaitAsync();
            try
            {
                await InternalStopIntegration(platform, this.model.NameEnum);
                AppSettingsProvider.GetInstance().ComplexVM.DashboardVM.Model.UpdateAllStats();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"[{this.Name}] [{platform}] {nameof(CmdStopIntegration)} unexpected error: {ex}");
            }
            finally
            {
                integrationLocker.Release();
            }
        }

        /// <summary>
        /// Disconnects the given platform first. Only when no integration source remains does it
        /// disconnect the game, stop the session and stop the dashboard timer. Each step has its
        /// own try, so one failure does not skip the next. For example, stopping Twitch while
        /// TikTok is still connected leaves the game connection and session running.
        /// </summary>
        protected virtual async Task InternalStopIntegration(Platform platform,
            GameNames game)
        {
            try
            {
                await ServiceProvider.GetInstance().GetIntegrationEventSource().Disconnect(platform, game);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"[{this.Name}] {nameof(InternalStopIntegration)} disconnect source error: {ex}");
            }

            if (AreIntegrationSourcesStopped())
            {
                HelperLog.LogWithConsole($"[{this.Name}] {nameof(InternalStopIntegration)} not found other platforms, trigger disconnect from the game");
                try
                {
                    // Acts on this view model's sender regardless of the game argument. It takes
                    // connectedToGameLocker and does nothing if the game is not connected.
                    await DisconnectFromGame();
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"[{this.Name}] {nameof(InternalStopIntegration)} disconnect game error: {ex}");
                }

                try
                {
                    await ServiceProvider.GetInstance().GetGameSessionService().StopSession();
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"[{this.Name}] {nameof(InternalStopIntegration)} stop session error: {ex}");
                }

                AppSettingsProvider.GetInstance().ComplexVM.DashboardVM.Model.StopTimer();
            }
        }

        /// <summary>
        /// Asks the shared integration event source, which receives no game argument here.
        /// </summary>
        protected bool AreIntegrationSourcesStopped() =>
            ServiceProvider.GetInstance().GetIntegrationEventSource().IsIntegrationStopped();

        /// <summary>
        /// Each handler receives a game name and returns unless it matches this view model's game.
        /// The disconnect handlers route into the external stop commands with "disconnect handler "
        /// as the log prefix.
        /// </summary>
        private void InitIntegrationHandlers()
        {
            var eeService = ServiceProvider.GetInstance().GetEventEmitterService();
            eeService.AddHandler_OnTwitchSourceDisconnected(async (game) =>
            {
                if (game != this.model.NameEnum)
                {
                    return;
                }
                await this.ExternalCmd_MenuStopTwitchSession("disconnect handler ");
            });
            eeService.AddHandler_OnTikTokSourceConnected((game) =>
            {
                if (game != this.model.NameEnum)
                {
                    return;
                }
            });
            eeService.AddHandler_OnTikTokSourceDisconnected(async (game) =>
            {
                if (game != this.model.NameEnum)
                {
                    return;
                }
                await this.ExternalCmd_MenuStopTikTokSession("disconnect handler ");
            });
        }

        /// <summary>
        /// Acquiring and at once releasing the semaphore only waits for any in-flight start or stop
        /// to finish, without keeping it held.
        /// </summary>
        private async Task WaitFinishIntegrationCmd()
        {
            await this.integrationLocker.WaitAsync();
            this.integrationLocker.Release();
        }
        #endregion

        #region Sessions

        /// <summary>
        /// Sends the "start" status and the active cost preset list to external apps. Errors are
        /// logged so that they do not fail the integration start.
        /// </summary>
        private void SendStartIntegrationEvents()
        {
            try
            {
                SendStatusToExternalApps("start");
                ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent("cost_preset_list", new CostPresetListActiveGame());
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"[{this.Name}] {nameof(SendStartIntegrationEvents)} error: {ex}");
            }
        }
        #endregion

        /// <summary>
        /// The payload carries the game id, the given status string, and lastSessionExists, which
        /// is true whenever the session service remembers a latest session game other than
        /// is_empty.
        /// </summary>
        public void SendStatusToExternalApps(string status)
        {
            IExternalEventsService eeService = ServiceProvider.GetInstance().GetExternalEventsService();
            IGameSession gs = ServiceProvider.GetInstance().GetGameSessionService();
            var statusData = new IntegrationStatusData()
            {
                gameId = this.model.GameID,
                status = status,
                lastSessionExists = gs.LatestSessionGame != GameNames.is_empty
            };
            eeService.SendExternalEvent("change_integration_status",
                new ChangeIntegrationStatus(statusData));
        }

        #region coefficients
        /// <summary>
        /// Wraps the overridable hook so an exception from a derived class is logged and does not
        /// reach the caller.
        /// </summary>
        public void OnSelectedByWheel()
        {
            try
            {
                InternalOnSelectedByWheel();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GameSettingsVM->OnSelectedByWheel {this.Name} error {ex}");
            }
        }

        /// <summary>
        /// Empty here. Derived classes override it to react when this game is selected.
        /// </summary>
        protected virtual void InternalOnSelectedByWheel()
        {
        }
        #endregion
    }
}
