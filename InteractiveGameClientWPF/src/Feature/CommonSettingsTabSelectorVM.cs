/*
 * Switches a settings page between two child view models, account settings and common settings,
 * exposing the active one as SelectedVM for the view to show. Each command sets SelectedVM and the
 * private selectedTab together, and is enabled only while its own tab is not the selected one. Tab
 * captions and the displayed name are plain properties filled by InitTranslations; after a
 * language change they are reloaded and a single all-properties notification makes bindings
 * re-read them. A design-time class supplies fixed captions and an account view model for the
 * designer.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventEmitter.EventData;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature
{
    public class CommonSettingsTabSelectorVM : IGameSettingsBaseVM, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaiseNotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private void RaiseNotifyAllPropertiesChanged()
        {
            // A null property name in PropertyChangedEventArgs tells WPF bindings that every
            // property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public BitmapImage IconImageSelected { get; private set; }
        public BitmapImage IconImageUnselected { get; private set; }
        public BitmapImage TitleImage { get; private set; }
        /// <summary>
        /// These setters raise no notification of their own; the view picks up new values from the
        /// all-properties notification sent after a language change.
        /// </summary>
        public string AccountSettingsTabText { get; private set; }
        public string CommonSettingsTabText { get; private set; }
        public string DisplayedName { get; private set; }
        public bool IsUserSettingsOption { get; private set; } = true;

        private readonly CommonSettingsVM commonVM;
        private readonly AccountSettingsVM accountVM;
        /// <summary>
        /// Typed as object so that either child view model can be bound.
        /// </summary>
        private object selectedVM;

        private enum SettingsTab
        {
            CommonSettings,
            AccountSettigns,
            None
        }
        /// <summary>
        /// CanExecute of both commands compares against this value.
        /// </summary>
        private SettingsTab selectedTab;

        public CommonSettingsTabSelectorVM(CommonSettingsVM commonVM, AccountSettingsVM accountVM)
        {
            HelperIO.HelperLog.LogWithConsole($"CommonSettingsTabSelectorVM");
            this.commonVM = commonVM;
            this.accountVM = accountVM;
            // The account tab is the one shown first.
            SelectedVM = accountVM;
            selectedTab = SettingsTab.AccountSettigns;
            InitTranslations();
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnLangChanged(OnLangChange);
            string url = "pack://application:,,,/Resources/GamesImages/common_icon2.png";
           // Falls back to the shared error icon when the image cannot be loaded.
           IconImageSelected = Tools.SafeLoadImage(url, UriKind.Absolute) ?? Tools.ErrorIconImage;
            url = "pack://application:,,,/Resources/GamesImages/common_icon1.png";
            IconImageUnselected = Tools.SafeLoadImage(url, UriKind.Absolute) ?? Tools.ErrorIconImage;
            HelperIO.HelperLog.LogWithConsole($"CommonSettingsTabSelectorVM");
            return;

            void OnLangChange(Lang s, LangChangedData langData)
            {
                InitTranslations();
                RaiseNotifyAllPropertiesChanged();
            }
        }
        public object SelectedVM
        {
            get { return selectedVM; }
            private set
            {
                // Assigning the same view model again raises no notification.
                if (selectedVM == value)
                    return;
                selectedVM = value;
                RaiseNotifyPropertyChanged(nameof(SelectedVM));
            }
        }

        public ICommand CmdShowCommonSettings
        {
            get
            {
                return new RelayCommand(
                    (o) =>
                    {
                        HelperIO.HelperLog.LogConsole($"run {nameof(CmdShowCommonSettings)}");
                        // selectedTab changes together with SelectedVM, and CanExecute of both
                        // commands reads it.
                        SelectedVM = commonVM;
                        selectedTab = SettingsTab.CommonSettings;
                    },
                    (o) => { return selectedTab != SettingsTab.CommonSettings; }
                );
            }
        }
        public ICommand CmdShowAccountSettings
        {
            get
            {
                return new RelayCommand(
                    (o) =>
                    {
                        HelperIO.HelperLog.LogConsole($"run {nameof(CmdShowAccountSettings)}");
                        SelectedVM = accountVM;
                        selectedTab = SettingsTab.AccountSettigns;
                    },
                    (o) => { return selectedTab != SettingsTab.AccountSettigns; }
                );
            }
        }



        private void InitTranslations()
        {
            AccountSettingsTabText = Lang.Instance.AccountSettingsTabText.Trans;
            CommonSettingsTabText = Lang.Instance.CommonSettingsTabText.Trans;
            DisplayedName = Lang.Instance.UserSettingsHint.Trans;
        }
    }

    public class DesignCommonSettingsTabSelectorVM
    {
        public DesignCommonSettingsTabSelectorVM()
        {

        }
        public object SelectedVM
        {
            get
            {
                // Each read returns a new design-time account view model.
                return new DesignAccountSettingsVM();
            }
        }
        public string AccountSettingsTabText => "account settings";
        public string CommonSettingsTabText => "common settings";
    }
    class ParametersViewModelDoomEternal : GameParametersVM
    {
        /// <summary>
        /// The info argument is not used; the base receives the name of default(GameNames), the
        /// enum's zero value.
        /// </summary>
        public ParametersViewModelDoomEternal(IGameInfo info) : base(default(GameNames).ToString())
        {
        }
    }
}
