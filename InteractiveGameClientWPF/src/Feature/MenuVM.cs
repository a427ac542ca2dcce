/*
 * Tracks which page of a per-game menu is open and exposes that state to WPF bindings as
 * dependency properties. Each public Select method follows one pattern: if its page is not already
 * open it clears every flag through UnselectAllMenu, recomputes ShowNeedAuth, sets its own flag
 * and isAnyMenuSelected, and notifies that page's view model. It then records its command in
 * lastUsedCommand. Every Select method sets CurrentCategory whether or not the page was already
 * open. The full constructor builds the sub-view-models and commands, then subscribes to emitter
 * events that can force the menu back to the preview page, with each change queued on this
 * object's Dispatcher.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.EventsConfig;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventEmitter;
using InteractiveGameClientWPF.Service.EventEmitter.EventData;
using System;
using System.Windows;

namespace InteractiveGameClientWPF.Feature
{
    public class MenuVM : DependencyObject
    {
        private readonly GameParametersVM parametersVM;
        private readonly GameNames gameName;
        private readonly IGameInfo gameInfo;
        /// <summary>
        /// Lets the auth-change handler do nothing until some page has been opened; UnselectAllMenu
        /// clears it and each Select method sets it again when it switches pages.
        /// </summary>
        private bool isAnyMenuSelected = false;
        /// <summary>
        /// The default header text is read once, when the static field is initialized, so it is in
        /// whatever language was active at that moment.
        /// </summary>
        static public readonly DependencyProperty CurrentCategoryProperty =
            DependencyProperty.Register(nameof(CurrentCategory), typeof(string), typeof(MenuVM), new PropertyMetadata(HelperUI.Lang.Instance.BtnInstallingCategory.Trans));
        static public readonly DependencyProperty IsSelectedPreviewMenuProperty =
            DependencyProperty.Register(nameof(IsSelectedPreviewMenu), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        static public readonly DependencyProperty IsSelectedEventsSettingsMenuProperty =
            DependencyProperty.Register(nameof(IsSelectedEventsSettingsMenu), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        static public readonly DependencyProperty IsSelectedEventsConfigMenuProperty =
            DependencyProperty.Register(nameof(IsSelectedEventsConfigMenu), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        static public readonly DependencyProperty IsSelectedInstallingMenuProperty =
            DependencyProperty.Register(nameof(IsSelectedInstallingMenu), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        static public readonly DependencyProperty IsSelectedTestEventsMenuProperty =
            DependencyProperty.Register(nameof(IsSelectedTestEventsMenu), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        static public readonly DependencyProperty IsSelectedParametersMenuProperty =
            DependencyProperty.Register(nameof(IsSelectedParametersMenu), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        static public readonly DependencyProperty ShowNeedAuthProperty =
            DependencyProperty.Register(nameof(ShowNeedAuth), typeof(bool), typeof(MenuVM), new PropertyMetadata(false));
        /// <summary>
        /// Read from the global settings provider on every access; yields null when ComplexVM is
        /// null, which is why callers use ?..
        /// </summary>
        public TestEventsVM TestEventsVM => AppSettingsProvider.GetInstance().ComplexVM?.TestEventsVM;
        /// <summary>
        /// Short constructor: passes TikTokConfigVM, which this constructor never assigns, so
        /// GameEventsVM receives null with presets disabled. It also leaves gameName, parametersVM
        /// and all commands unassigned.
        /// </summary>
        public MenuVM(IGameInfo gameInfo)
        {
            this.gameInfo = gameInfo;
            EventsSettingsVM = new GameEventsVM(gameInfo, TikTokConfigVM, false);
            PreviewMenuVM = new PreviewMenuVM(gameInfo.NameEnum);
        }

        public MenuVM(GameParametersVM parametersVM, IGameInfo gameInfo, bool isEventTypePresetsEnabled = false)
        {
            gameName = gameInfo.NameEnum;
            this.gameInfo = gameInfo;
            this.parametersVM = parametersVM;
            HelperLog.LogWithConsole($"MenuVM->ctor: init selected menu parameters");
            // Runs the parameters page hook once at construction even though no page is selected
            // yet; it is skipped when parametersVM is null.
            this.parametersVM?.OnMenuParametersSelected();
            HelperLog.LogWithConsole($"MenuVM->ctor: init selected menu parameters completed");

            // Compares the enum's name as a string; for that one game TikTokConfigVM stays null
            // and is passed as null to GameEventsVM below.
            if (gameName.ToString() != "LittleBigPlanet")
            {
                TikTokConfigVM = new TikTokConfigVM(gameName);
                HelperLog.LogWithConsole($"MenuVM->ctor: init TikTokConfigVM completed");
            }

            EventsSettingsVM = new GameEventsVM(gameInfo, TikTokConfigVM, isEventTypePresetsEnabled);
            HelperLog.LogWithConsole($"MenuVM->ctor: init GameEventsVM completed");
            PreviewMenuVM = new PreviewMenuVM(gameName);
            HelperLog.LogWithConsole($"MenuVM->ctor: init PreviewMenuVM completed");

            // Commands must exist before the handlers below can call SelectPreviewMenu, because
            // that method raises CanExecuteChanged on them.
            InitCommands();
            HelperLog.LogWithConsole($"MenuVM->ctor: init commands completed");

            var eventEmitter = ServiceProvider.GetInstance().GetEventEmitterService();
            // The handler only reads isAnyMenuSelected before hopping threads; ShowNeedAuth is a
            // dependency property, so it must be read and written on the thread that owns this
            // object, which InvokeAsync provides.
            eventEmitter.AddHandler_OnAnyAuthChanged((s, isAuthCompleted) =>
            {
                if (!isAnyMenuSelected)
                {
                    return;
                }
                Dispatcher.InvokeAsync(() =>
                {
                    var newShowNeedAuth = !isAuthCompleted;
                    // Switches only when the flag actually flips. Example: auth completes while
                    // ShowNeedAuth is already false, so newShowNeedAuth equals it and nothing
                    // happens. If preview is already open, SelectPreviewMenu only resets
                    // CurrentCategory, and otherwise its UpdateNeedShowAuth recomputes
                    // ShowNeedAuth from ComplexAuthorizeVM.
                    if (ShowNeedAuth == newShowNeedAuth)
                    {
                        return;
                    }
                    ShowNeedAuth = newShowNeedAuth;
                    SelectPreviewMenu(true);
                });
            });

            eventEmitter.AddHandler_OnModVersionChanged((gi, version) =>
            {
                // Mod version events arrive for every game, so only the one matching this menu's
                // game is handled.
                if (gi.NameEnum != gameName)
                {
                    return;
                }
                GameSettingsVM gameVM = GameInfoProvider.GetInstance().GetGameVM(gameName);
                // The comparison with true treats a missing game view model as false. The install
                // page is closed only if it is the page currently open.
                if (gameVM?.ForceHideInstallMenu == true)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        if (IsSelectedInstallingMenu)
                        {
                            SelectPreviewMenu(true);
                        }
                    });
                }
            });
        }

        public GameEventsVM EventsSettingsVM { get; }
        public PreviewMenuVM PreviewMenuVM { get; }
        /// <summary>
        /// Null until the events config page is opened for the first time, because
        /// SelectEventsConfigMenu creates it lazily.
        /// </summary>
        public EventsConfigVM EventsConfigVM => eventsConfigVM;
        public TikTokConfigVM TikTokConfigVM { get; }


        private EventsConfigVM eventsConfigVM;
        /// <summary>
        /// Command of the page opened last. UnselectAllMenu raises its CanExecuteChanged so its
        /// button re-enables once that page's flag is cleared.
        /// </summary>
        private IAsyncRelayCommand lastUsedCommand;
        /// <summary>
        /// Each CanExecute is the negation of its own page flag, so the button of the open page is
        /// disabled. Each execute passes false, so the Select method does not raise that same
        /// command's CanExecuteChanged itself.
        /// </summary>
        private void InitCommands()
        {
            CmdMenuSelectPreview = new AsyncRelayCommand(() =>
            {
                HelperLog.LogDebugWithConsole("MenuVM->CmdMenuSelectPreview menu");
                SelectPreviewMenu(false);
            }, () => !IsSelectedPreviewMenu);
            CmdMenuSelectEventsSettings = new AsyncRelayCommand(() =>
            {
                HelperLog.LogDebugWithConsole("MenuVM->CmdMenuSelectEventsSettings menu");
                SelectEventsSettingsMenu(false);
            }, () => !IsSelectedEventsSettingsMenu);
            CmdMenuSelectEventsConfig = new AsyncRelayCommand(() =>
            {
                HelperLog.LogDebugWithConsole("MenuVM->CmdMenuSelectEventsConfig menu");
                SelectEventsConfigMenu(false);
            }, () => !IsSelectedEventsConfigMenu);
            CmdMenuSelectParameters = new AsyncRelayCommand(() =>
            {
                HelperLog.LogDebugWithConsole("MenuVM->CmdMenuSelectParameters menu");
                SelectParametersMenu(false);
            }, () => !IsSelectedParametersMenu);
            CmdMenuSelectTestEvents = new AsyncRelayCommand(() =>
            {
                HelperLog.LogDebugWithConsole("MenuVM->CmdMenuSelectTestEvents menu");
                SelectTestEventsMenu(false);
            }, () => !IsSelectedTestEventsMenu);
            // Besides opening the page, this also starts the install path search and translation
            // reload for this game.
            CmdMenuSelectInstalling = new AsyncRelayCommand(
                 () =>
                 {
                     HelperLog.LogDebugWithConsole("MenuVM->CmdMenuSelectInstalling menu");
                     SelectInstallingMenu(false);
                     CmdMenuSelectInstallingSubtask();
                 }, () => !IsSelectedInstallingMenu);

            // Shares its CanExecute with CmdMenuSelectInstalling but passes true, so
            // SelectInstallingMenu raises CmdMenuSelectInstalling's CanExecuteChanged.
            // lastUsedCommand then points at that command rather than this one.
            CmdChaosControlInstall = new AsyncRelayCommand(
                () =>
                {
                    HelperLog.LogDebugWithConsole("MenuVM->CmdChaosControlInstall");
                    SelectInstallingMenu(true);
                    CmdMenuSelectInstallingSubtask();
                }, () => !IsSelectedInstallingMenu);
        }
        public IAsyncRelayCommand CmdMenuSelectPreview { get; private set; }
        public IAsyncRelayCommand CmdMenuSelectEventsSettings { get; private set; }
        public IAsyncRelayCommand CmdMenuSelectEventsConfig { get; private set; }
        public IAsyncRelayCommand CmdMenuSelectParameters { get; private set; }
        public IAsyncRelayCommand CmdMenuSelectTestEvents { get; private set; }
        public IAsyncRelayCommand CmdMenuSelectInstalling { get; private set; }
        public IAsyncRelayCommand CmdChaosControlInstall { get; private set; }

        #region Binds

        public string CurrentCategory
        {
            get { return (string)GetValue(CurrentCategoryProperty); }
            set { SetValue(CurrentCategoryProperty, value); }
        }
        /// <summary>
        /// Plain properties with no change notification; each read fetches the current translation,
        /// but a binding only rereads them when it is refreshed.
        /// </summary>
        public string BtnEventsSettingsHint => HelperUI.Lang.Instance.BtnEventsSettingsHint.Trans;
        public string BtnSelectPreviewHint => HelperUI.Lang.Instance.BtnSelectPreviewHint.Trans;
        public string BtnInstallingCategory => HelperUI.Lang.Instance.BtnInstallingCategory.Trans;
        public string BtnModParametersCategory => HelperUI.Lang.Instance.BtnModParametersCategory.Trans;
        public string BtnInstallingHint => HelperUI.Lang.Instance.BtnInstallingHint.Trans;
        public string BtnModParametersHint => HelperUI.Lang.Instance.BtnModParametersHint.Trans;
        public string BtnEventsConfigMenuHint => HelperUI.Lang.Instance.BtnEventsConfigMenuHint.Trans;
        public string BtnGuideHint => HelperUI.Lang.Instance.BtnGuideHint.Trans;
        public string BtnTestsMenuHint => HelperUI.Lang.Instance.BtnTestsMenuHint.Trans;
        public string BtnRunGameHint => HelperUI.Lang.Instance.BtnRunGameHint.Trans;
        public string BtnRunGameText => HelperUI.Lang.Instance.BtnRunGameText.Trans;



        public bool IsSelectedPreviewMenu
        {
            get { return (bool)GetValue(IsSelectedPreviewMenuProperty); }
            set { SetValue(IsSelectedPreviewMenuProperty, value); }
        }
        public bool IsSelectedEventsSettingsMenu
        {
            get { return (bool)GetValue(IsSelectedEventsSettingsMenuProperty); }
            set { SetValue(IsSelectedEventsSettingsMenuProperty, value); }
        }
        public bool IsSelectedEventsConfigMenu
        {
            get { return (bool)GetValue(IsSelectedEventsConfigMenuProperty); }
            set { SetValue(IsSelectedEventsConfigMenuProperty, value); }
        }
        public bool IsSelectedInstallingMenu
        {
            get { return (bool)GetValue(IsSelectedInstallingMenuProperty); }
            set { SetValue(IsSelectedInstallingMenuProperty, value); }
        }
        public bool IsSelectedTestEventsMenu
        {
            get { return (bool)GetValue(IsSelectedTestEventsMenuProperty); }
            set { SetValue(IsSelectedTestEventsMenuProperty, value); }
        }
        public bool IsSelectedParametersMenu
        {
            get { return (bool)GetValue(IsSelectedParametersMenuProperty); }
            set { SetValue(IsSelectedParametersMenuProperty, value); }
        }
        public bool ShowNeedAuth
        {
            get { return (bool)GetValue(ShowNeedAuthProperty); }
            set { SetValue(ShowNeedAuthProperty, value); }
        }
        #endregion

        #region Menu selection
        /// <summary>
        /// Clears every page flag. Only the events settings page has an unselect hook, and that
        /// hook is called only if that page was open. The last command is raised afterwards, so its
        /// CanExecute already sees the cleared flag.
        /// </summary>
        private void UnselectAllMenu()
        {
            IsSelectedPreviewMenu = false;
            IsSelectedEventsConfigMenu = false;
            IsSelectedParametersMenu = false;
            IsSelectedTestEventsMenu = false;
            IsSelectedInstallingMenu = false;
            isAnyMenuSelected = false;
            if (IsSelectedEventsSettingsMenu)
            {
                IsSelectedEventsSettingsMenu = false;
                EventsSettingsVM.OnMenuUnselected();
            }

            UpdateCommandStatus(true, lastUsedCommand);
        }
        private void UpdateNeedShowAuth()
        {

            // Any null along the chain gives a null bool?, which GetValueOrDefault turns into
            // false, so ShowNeedAuth becomes true.
            var isAuthorized = AppSettingsProvider.GetInstance().ComplexVM?.ComplexAuthorizeVM?.IsAuthorized;
            ShowNeedAuth = !isAuthorized.GetValueOrDefault();
        }
        private void UpdateCommandStatus(bool updateCommandStatus, IAsyncRelayCommand cmd)
        {
            if (updateCommandStatus)
            {
                // A null command is skipped. This covers lastUsedCommand before the first
                // selection and every command on the short constructor's path.
                cmd?.RaiseCanExecuteChanged();
            }
        }
        public void SelectPreviewMenu(bool updateCommandStatus)
        {
            if (!IsSelectedPreviewMenu)
            {
                UnselectAllMenu();
                UpdateNeedShowAuth();

                IsSelectedPreviewMenu = true;
                isAnyMenuSelected = true;
                PreviewMenuVM?.OnMenuSelected();
                // Always raised, because lastUsedCommand may be CmdMenuSelectInstalling while this
                // command shares the installing-page CanExecute, and that button would otherwise
                // stay disabled after leaving the install page.
                UpdateCommandStatus(true, CmdChaosControlInstall);
                UpdateCommandStatus(updateCommandStatus, CmdMenuSelectPreview);
                lastUsedCommand = CmdMenuSelectPreview;
            }
            CurrentCategory = HelperUI.Lang.Instance.BtnSelectPreviewCategory.Trans;
        }
        public void SelectEventsSettingsMenu(bool updateCommandStatus)
        {
            if (!IsSelectedEventsSettingsMenu)
            {
                UnselectAllMenu();
                UpdateNeedShowAuth();

                IsSelectedEventsSettingsMenu = true;
                isAnyMenuSelected = true;
                EventsSettingsVM.OnMenuSelected();

                UpdateCommandStatus(updateCommandStatus, CmdMenuSelectEventsSettings);
                lastUsedCommand = CmdMenuSelectEventsSettings;

            }
            CurrentCategory = HelperUI.Lang.Instance.BtnEventsSettingsCategory.Trans;
        }

        public void SelectEventsConfigMenu(bool updateCommandStatus)
        {
            if (!IsSelectedEventsConfigMenu)
            {
                UnselectAllMenu();
                UpdateNeedShowAuth();

                IsSelectedEventsConfigMenu = true;
                isAnyMenuSelected = true;

                // Created on the first visit and kept for later visits, so its state survives page
                // switches.
                if (eventsConfigVM == null)
                {
                    HelperLog.LogWithConsole($"MenuVM->SelectEventsConfigMenu: init EventsConfigVM");
                    eventsConfigVM = new EventsConfigVM(gameName);
                }
                eventsConfigVM.OnMenuSelected();

                UpdateCommandStatus(updateCommandStatus, CmdMenuSelectEventsConfig);
                lastUsedCommand = CmdMenuSelectEventsConfig;
            }
            CurrentCategory = HelperUI.Lang.Instance.BtnEventsConfigCategory.Trans;
        }

        public void SelectParametersMenu(bool updateCommandStatus)
        {
            if (IsSelectedParametersMenu == false)
            {
                UnselectAllMenu();
                UpdateNeedShowAuth();

                IsSelectedParametersMenu = true;
                isAnyMenuSelected = true;

                // When parametersVM is null the page is still marked open but nothing is loaded.
                // Otherwise the selected hook runs first, then the after-loading hook, then the
                // optional alert parameters init.
                if (parametersVM != null)
                {
                    parametersVM.OnMenuParametersSelected();
                    parametersVM.OnMenuParametersSelectedAfterLoading();
                    parametersVM.AlertParametersViewModel?.InitParameters();
                }
                UpdateCommandStatus(updateCommandStatus, CmdMenuSelectParameters);
                lastUsedCommand = CmdMenuSelectParameters;
            }
            CurrentCategory = HelperUI.Lang.Instance.BtnModParametersCategory.Trans;
        }
        public void SelectTestEventsMenu(bool updateCommandStatus)
        {
            if (IsSelectedTestEventsMenu == false)
            {
                UnselectAllMenu();
                UpdateNeedShowAuth();

                IsSelectedTestEventsMenu = true;
                isAnyMenuSelected = true;
                // Does nothing when the global ComplexVM is not yet set.
                TestEventsVM?.SelectGame(gameName);

                UpdateCommandStatus(updateCommandStatus, CmdMenuSelectTestEvents);
                lastUsedCommand = CmdMenuSelectTestEvents;
            }
            CurrentCategory = HelperUI.Lang.Instance.BtnTestEventsCategory.Trans;
        }
        public void SelectInstallingMenu(bool updateCommandStatus)
        {
            if (IsSelectedInstallingMenu == false)
            {
                UnselectAllMenu();
                UpdateNeedShowAuth();

                IsSelectedInstallingMenu = true;
                isAnyMenuSelected = true;

                UpdateCommandStatus(updateCommandStatus, CmdMenuSelectInstalling);
                lastUsedCommand = CmdMenuSelectInstalling;
            }
            CurrentCategory = HelperUI.Lang.Instance.BtnInstallingCategory.Trans;
        }
        protected void CmdMenuSelectInstallingSubtask()
        {
            // The path search is started without awaiting. HelperLog.LogWithConsole is passed to
            // the extension as its handler, and HotReloadTranslation runs immediately after,
            // without waiting for the search.
            var game = GameInfoProvider.GetInstance()?.GetGameVM(gameName);
            if (game != null)
            {
                game.FindInstallingPath().FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                game.HotReloadTranslation();
            }
        }
        #endregion
        #region TMP
        /// <summary>
        /// A new RelayCommand is built on every property read. Anything other than an
        /// EventDataContainer parameter is only logged. A null ComplexVM throws inside the try and
        /// is logged rather than propagated.
        /// </summary>
        public RelayCommand CmdActivateTestEventFromBitsPage => new RelayCommand((o) =>
        {
            HelperLog.LogWithConsole("MenuVM->CmdActivateTestEventFromMenuPage");

            if (o is EventDataContainer eventData)
            {
                try
                {
                    AppSettingsProvider.GetInstance().ComplexVM.TestEventsVM.CmdActivateTestEventFromMenuPage(eventData, gameName, 0);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"MenuVM->CmdActivateTestEventFromMenuPage error: {e}");
                }
            }
            else
            {
                HelperLog.LogWithConsole($"MenuVM->CmdActivateTestEventFromMenuPage: wrong data {o}");
            }

        });
        /// <summary>
        /// Builds an EventDataContainer from the config item's ID, CategoryID and Text. It passes
        /// 1000 as the last argument where the other command passes 0, with the same catch-and-log
        /// handling.
        /// </summary>
        public RelayCommand CmdActivateTestEventFromConfigPage => new RelayCommand((o) =>
        {
            HelperLog.LogWithConsole("MenuVM->CmdActivateTestEventFromMenuPage");

            if (o is EventConfigItem configItem)
            {
                try
                {
                    EventDataContainer eventData = new EventDataContainer()
                    {
                        ID = configItem.ID,
                        CategoryID = configItem.CategoryID,
                        Text = configItem.Text
                    };
                    AppSettingsProvider.GetInstance().ComplexVM.TestEventsVM.CmdActivateTestEventFromMenuPage(eventData, gameName, 1000);
                }
                catch (Exception e)
                {
                    HelperLog.LogWithConsole($"MenuVM->CmdActivateTestEventFromMenuPage error: {e}");
                }
            }
            else
            {
                HelperLog.LogWithConsole($"MenuVM->CmdActivateTestEventFromMenuPage: wrong data {o}");
            }

        });

        #endregion
    }
}
