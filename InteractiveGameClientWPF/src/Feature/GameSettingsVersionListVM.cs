/*
 * Adds a mod version picker on top of the game settings view model. The selection is a WPF
 * dependency property holding a version's displayed text. Its setter maps that text back to a
 * VersionInfo, selects it in the model, refreshes install state and resends settings to a running
 * session of this game. Once construction is over, it also announces the change. Many menu and
 * dashboard flags combine the base flags with per-version force-hide or show switches from the
 * selected VersionInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using InteractiveGameClientWPF.Service;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.Service.EventSource;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.Notify;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsVersionListVM : GameSettingsVM
    {
        /// <summary>
        /// Defaults to an empty string; changes are routed through OnDependencyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedModVersionProperty = DependencyProperty.Register("SelectedModVersion", typeof(string), typeof(GameSettingsVersionListVM), new PropertyMetadata("", OnDependencyPropertyChanged));

        protected readonly GameSettingsModelVersionList versionListModel;

        /// <summary>
        /// True only during the constructor, so the initial selection sends no external events and
        /// calls no change hook.
        /// </summary>
        private readonly bool isLoading;

        public GameSettingsModelVersionList VersionListModel { get { return versionListModel; } }

        public GameSettingsVersionListVM(GameSettingsModel gameModel, Action<string> errorUI = null) : base(gameModel, errorUI)
        {
            HelperLog.LogConsole("GameSettingsVersionListVM");

            try
            {
                isLoading = true;

                // A model of another type is replaced by an empty placeholder list model, so the
                // getters below still have a model to read.
                versionListModel = gameModel as GameSettingsModelVersionList;
                if (versionListModel == null)
                {
                    HelperLog.LogWithConsole("error GameSettingsVersionListVM got null model");
                    versionListModel = new GameSettingsModelVersionList(GameNames.is_empty, "", "", null);
                }

                // Goes through the setter below, which re-selects and saves the model's current
                // version and fills InstallPath and IsInstalled.
                SelectedModVersion = versionListModel.SelectedModVersion.DisplayedText;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(String.Format("GameSettingsVersionListVM {0} error: {1}", gameModel?.Name, ex));
            }

            // Also cleared after an exception, so a failed constructor still leaves change events
            // enabled.
            isLoading = false;
        }

        /// <summary>
        /// Feeds the new bound value through the SelectedModVersion setter. That setter calls
        /// SetValue with the same value, and WPF invokes this callback only when the value actually
        /// changes, so the call does not recurse.
        /// </summary>
        protected static void OnDependencyPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            GameSettingsVersionListVM vm = depObj as GameSettingsVersionListVM;
            if (vm != null)
            {
                if (e.Property.Name == SelectedModVersionProperty.Name) 
                {
                    vm.SelectedModVersion = (e.NewValue as string);

                    // only if selected install page to avoid any blocks when change version on dashboard
                    if (vm.MenuViewModel?.IsSelectedInstallingMenu == true)
                    {
                        vm.FindInstallingPath().FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                    }
                }

                // Runs for every change of the property, even when the text matched no version.
                // The null name makes bindings refresh all properties.
                vm.OnPropertyChanged(null);
            }
        }

		#region mod versions

		public string SelectModVersionText { get { return Lang.Instance.SelectModVersionText.Trans; } }

        public string SelectedModVersion 
        {
            get { return versionListModel.SelectedModVersion.DisplayedText; }
            set 
            {
                // reversed version id search, becase we need to find selected version model by version string
                VersionInfo findedVersion = versionListModel.VersionInfoList.Values.FirstOrDefault(item => item.DisplayedText == value);
                // Text that matches no version changes nothing and is only logged. If two versions
                // share a displayed text, the first one found wins.
                if (findedVersion != null)
                {
                    SetValue(SelectedModVersionProperty, value);
                    versionListModel.SelectVersion(findedVersion.VersionId);

                    InstallPath = model.SettingsData.InstallPath;
                    IsInstalled = model.IsInstalled;

                    // update actual settings for current session
                    MenuVM menu = MenuViewModel;
                    if (menu != null)
                    {
                        IGameSession gameSession = ServiceProvider.GetInstance().GetGameSessionService();
                        // Settings are resent only when a session for this same game is running.
                        if (gameSession.IsSessionStarted && (gameSession.CurrentSessionGame == model.NameEnum)) 
                        {
                            var task = menu.EventsSettingsVM?.LoadAndSendActualSettings(true);
                            task?.FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                        }
                    }

                    // for run weekend game
                    if (!isLoading)
                    {
                        ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent("game_install_list", new GameInstallStateList());
                        ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnModVersionChanged(model, findedVersion.VersionId);

                        // Runs after the two events, so subclasses react with the new version id
                        // already selected in the model.
                        OnSelectedModVersionChanged(versionListModel.SelectedModVersion.VersionId);
                    }
                }
                else 
                {
                    HelperLog.LogWithConsole("error SelectVersionVM: version not found for " + value);
                }
            }
        }

        protected virtual void OnSelectedModVersionChanged(string newValue) { }
		#endregion

        public override bool IsInstalled
        {
            get 
            {
                return base.IsInstalled;
            }
            set 
            {
                base.IsInstalled = value;
                if (versionListModel != null) 
                {
                    // Hidden only when the model reports an install and the selected version asks
                    // for it; the check reads model.IsInstalled rather than the value just set.
                    IsForceHideSessionBlock = model.IsInstalled && versionListModel.SelectedModVersion.ForceHideSessionButton;
                }
            }
        }

        public override bool ShowTestGameMenu
        {
            // Each of these menu flags needs the base flag and no matching force-hide switch on
            // the selected version; ForceHideInstallMenu instead hides when either side asks.
            get { return base.ShowTestGameMenu && !versionListModel.SelectedModVersion.ForceHideTestEventsMenu; }
        }

        public override bool ShowParametersMenu
        {
            get { return base.ShowParametersMenu && !versionListModel.SelectedModVersion.ForceHideParametersMenu; }
        }

        public override bool ShowPricesMenu
        {
            get { return base.ShowPricesMenu && !versionListModel.SelectedModVersion.ForceHidePricesMenu; }
        }

        public override bool ForceHideInstallMenu { get { return base.ForceHideInstallMenu || versionListModel.SelectedModVersion.ForceHideInstallMenu; } }

        public override bool ShowNotInstalledPricesMenu
        {
            get { return base.ShowNotInstalledPricesMenu && !versionListModel.SelectedModVersion.ForceHidePricesMenu; }
        }

        public override bool ShowNotInstalledParametersMenu
        {
            get { return base.ShowNotInstalledParametersMenu && !versionListModel.SelectedModVersion.ForceHideParametersMenu; }
        }

        public override bool ShowNotInstalledTestGameMenu
        {
            get { return base.ShowNotInstalledTestGameMenu && !versionListModel.SelectedModVersion.ForceHideTestEventsMenu; }
        }

        public override bool ForceHidePreviewShortcutsBlock { get { return versionListModel.SelectedModVersion.ForceHidePreviewShortcutsBlock; } }
        public override bool ShowOpenModFolderBlock { get { return versionListModel.SelectedModVersion.ShowOpenModFolderBlock;  } }

		public List<string> Versions 
        {
            get 
            {
                List<string> list = new List<string>();
                list = versionListModel.VersionInfoList.Values.Select(item => item.DisplayedText).ToList();
                return list;
            }
        }

        /// <summary>
        /// The picker appears only when there are two or more versions.
        /// </summary>
        public bool ShowVersionSelector { get { return versionListModel.VersionInfoList.Values.Count > 1; } }

        public override string ExtraModText 
        { 
            get 
            {
                Text? text = versionListModel.SelectedModVersion.ExtraModsCustomText;
                // A custom text on the selected version replaces the base extra mod text.
                if (text.HasValue && text.HasValue) return text.Value.Trans;
                return base.ExtraModText;
            } 
        }

        public override string ModDescription 
        { 
            get 
            {
                return Lang.Instance.SafeGetVersionModDescriptions(model.Name, versionListModel.SelectedModVersion?.VersionId);
            }
        }
        
        public bool ShowModLinkOnDashboard { get { return versionListModel.SelectedModVersion.ShowModLinkOnDashboard; } }
        public string OpenModLinkBtn { get { return versionListModel.SelectedModVersion.ModLinkOnDashboardButtonText.Trans; } }
        public string OpenModLinkDescription { get { return versionListModel.SelectedModVersion.ModLinkOnDashboardDescriptionText.Trans; } }

        public ICommand CmdOpenModLink
        {
            get
            {
                // A new command is built on each get. It opens the version's link and also shows a
                // popup for copying the same address.
                return new RelayCommand(delegate (object o)
                {
                    HelperLog.LogWithConsole("run CmdOpenModLink for " + Name);
                    string url = versionListModel.SelectedModVersion.ModLinkOnDashboard;
                    Tools.SafeOpenUrl(url, true);
                    NotifyWindow.CreateAndShow_CopyToClipboardPopup(url);
                });
            }
        }

        public virtual bool ShowOpenInstallPageOnDashboard { get { return versionListModel.SelectedModVersion.ShowOpenInstallPageOnDashboard; } }
        public string OpenInstallPageBtn { get { return versionListModel.SelectedModVersion.OpenInstallPageOnDashboardButtonText.Trans; } }
        public string OpenInstallPageDescription { get { return versionListModel.SelectedModVersion.OpenInstallPageOnDashboardDescriptionText.Trans; } }
        public string OpenInstallPageBottomDescription { get { return versionListModel.SelectedModVersion.OpenInstallPageOnDashboardBottomDescriptionText.Trans; } }
        public bool ShowInstallPageBottomDescription 
        {
            get
            {
                // Hidden when the translated text is empty or equals Tools.Error.
                return (!String.IsNullOrEmpty(OpenInstallPageBottomDescription)) && (OpenInstallPageBottomDescription != Tools.Error);
            }
        }

        public virtual bool ShowCopyTextBlockOnDashboard { get; set; }
        public virtual string CopyTextBlockBtn { get; }
        public virtual string CopyTextBlockDescription { get; }
        public virtual string CopyTextBlockBottomDescription { get; }
        public IAsyncRelayCommand CmdCopyTextBlock { get; protected set; }

        protected override Task<bool> InternalStartIntegration(IntegrationEventSource.Platform platform)
        {
            HelperLog.LogWithConsole($"{nameof(InternalStartIntegration)} {versionListModel.SelectedModVersion}");

            return base.InternalStartIntegration(platform);
        }
    }
}
