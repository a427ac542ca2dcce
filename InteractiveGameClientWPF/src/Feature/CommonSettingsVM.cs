/*
 * Exposes the app's common settings to the WPF UI by wrapping a CommonSettingsModel, whose
 * SettingsData the properties read and write. Most setters write the new value into SettingsData
 * and call model.Save() at once, so each change is saved by itself rather than in a batch. The
 * constructor loads the model, pushes the stored topmost flag and language into shared singletons,
 * and fills the translated labels. It also subscribes to the language-changed event so those
 * labels are rebuilt, then registers the instance with AppSettingsProvider. The LangUI setter
 * raises that same event and, when the user is authorized, resends chat settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventEmitter.EventData;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF.Feature
{
    public class CommonSettingsVM : INotifyPropertyChanged
    {
        private readonly CommonSettingsModel model;
        /// <summary>
        /// Snapshot of IsFirstAppRun taken in the constructor. SetIsFirstRun does not update it, so
        /// IsFirstRunStartValue keeps reporting how this run began.
        /// </summary>
        private readonly bool isFirstRunInitialValue;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaiseNotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// A PropertyChangedEventArgs with a null name tells WPF bindings that every property
        /// changed. This is how the plain auto-properties holding translated text get refreshed.
        /// </summary>
        protected void RaiseNotifyAllPropertiesChanged()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public CommonSettingsVM()
        {
            HelperLog.LogWithConsole("CommonSettingsVM");
            model = new CommonSettingsModel();
            // Init must run before SettingsData is read. If it leaves SettingsData null, the block
            // below is skipped and isTopmost and isFirstRunInitialValue stay false.
            model.Init();
            if (model.SettingsData != null)
            {
                // Assigned to the backing field rather than IsTopmost, so startup neither raises
                // PropertyChanged nor saves the value it just loaded.
                isTopmost = model.SettingsData.IsTopmost;
                AppSettingsProvider.GetInstance().ComplexVM.IsTopMostParameterShortcut = isTopmost;
                this.isFirstRunInitialValue = model.SettingsData.IsFirstAppRun;
                // LangUI upper-cases the stored key, so Lang starts with the upper-case form even
                // when the saved value is lower case.
                Lang.Instance.CurrentLang = LangUI;
            }

            InitTranslations();

            // The translated strings below are auto-properties without change notification. After
            // a language change they are re-read from Lang, and one all-properties notification
            // pushes them to the bindings.
            ServiceProvider.GetInstance().GetEventEmitterService().AddHandler_OnLangChanged((s, langData) =>
            {
                InitTranslations();
                RaiseNotifyAllPropertiesChanged();
            });

            AppSettingsProvider.GetInstance().RegisterCommonSettingsVM(this);

            HelperLog.LogWithConsole("CommonSettingsVM end");
        }

        public List<string> LangsList => ExistsLangs.LangsList;
        public string LangDescription { get; set; }
        public string NeedAutoUpdateDescription { get; set; }
        public string IsTopmostDescription { get; set; }
        public string IsExtensionChatEnabledDescription { get; set; }
        public string IsSpecialEnableExtensionDescription { get; set; }
        public string CommonSettingsMainBlockTitle { get; set; }
        public string CommonSettingsUsefulLinksTitle { get; set; }
        public string CommonSettingsInfoAndHelping { get; set; }
        public string CommonSettingsDebugBlockTitle { get; set; }
        public string CommonSettingsShowChangeLogText { get; set; }
        public string CommonSettingsShowChangeLogBtnText { get; set; }
        public string CommonSettingsOpenLogFolderText { get; set; }
        public string CommonSettingsOpenLogFolderBtnText { get; set; }
        public string InstallationHelpDescription { get; set; }
        public string InstallationHelpBtn { get; set; }
        /// <summary>
        /// Picks between two invite links by comparing the current language with the Russian key.
        /// Any other value, including a lower-case form of that key, gets the second link.
        /// </summary>
        public static string DiscordInviteURL => Lang.Instance.CurrentLang == "РУССКИЙ" 
            ? "https://community.example/invite-ru" 
            : "https://community.example/invite-en";
        public string CommonSettingsBtnInfoAndHelping => "DISCORD";
        public string CreatedBy { get; set; }

        /// <summary>
        /// Copies the current translation of each label from Lang. It raises no notification
        /// itself, so after construction it must be followed by RaiseNotifyAllPropertiesChanged, as
        /// the language handler does.
        /// </summary>
        private void InitTranslations()
        {
            LangDescription = Lang.Instance.LangDescription.Trans;
            // In the experimental build the auto-update text is a fixed English notice instead of
            // a translation. This matches the NeedAutoUpdate setter, which will not enable the
            // option there.
            NeedAutoUpdateDescription = AppContentSettings.IsExperimentalAppCached ? "Parameter is disabled for experimental app version" : Lang.Instance.NeedAutoUpdateDescription.Trans;
            IsTopmostDescription = Lang.Instance.IsTopmostDescription.Trans;
            IsExtensionChatEnabledDescription = Lang.Instance.IsExtensionChatEnabledDescription.Trans;
            IsSpecialEnableExtensionDescription = Lang.Instance.IsSpecialEnableExtensionDescription.Trans;
            CommonSettingsMainBlockTitle = Lang.Instance.CommonSettingsMainBlockTitle.Trans;
            CommonSettingsUsefulLinksTitle = Lang.Instance.CommonSettingsUsefulLinksTitle.Trans;
            CommonSettingsInfoAndHelping = Lang.Instance.CommonSettingsInfoAndHelping.Trans;
            CommonSettingsDebugBlockTitle = Lang.Instance.CommonSettingsDebugBlockTitle.Trans;
            CommonSettingsShowChangeLogText = Lang.Instance.CommonSettingsShowChangeLogText.Trans;
            CommonSettingsShowChangeLogBtnText = Lang.Instance.CommonSettingsShowChangeLogBtnText.Trans;
            CommonSettingsOpenLogFolderText = Lang.Instance.CommonSettingsOpenLogFolderText.Trans;
            CommonSettingsOpenLogFolderBtnText = Lang.Instance.CommonSettingsOpenLogFolderBtnText.Trans;
            InstallationHelpDescription = Lang.Instance.InstallationHelpDescription.Trans;
            InstallationHelpBtn = Lang.Instance.InstallationHelpBtn.Trans;
            CreatedBy = Lang.Instance.CreatedByText.Trans;
        }

        public CommonSettingsModel SettingsModel => model;

        public string GUID => model.EncryptedSettingsData.GUID;
        public bool IsFirstRunStartValue => isFirstRunInitialValue;

        /// <summary>
        /// Read live from SettingsData, unlike IsFirstRunStartValue, so it reflects calls to
        /// SetIsFirstSessionRun.
        /// </summary>
        public bool IsFirstSessionRun => model.SettingsData.IsFirstSessionRun;

        /// <summary>
        /// Writes and saves only when the value differs, so repeated calls with the same flag cause
        /// no save.
        /// </summary>
        public void SetIsFirstRun(bool isFirstRun)
        {
            if (model.SettingsData.IsFirstAppRun != isFirstRun)
            {
                HelperLog.LogConsole("CommonSettingsVM try change IsFirstAppRun");
                model.SettingsData.IsFirstAppRun = isFirstRun;
                model.Save();
                HelperLog.LogConsole($"CommonSettingsVM IsFirstAppRun changed to {isFirstRun}");
            }
        }

        /// <summary>
        /// Uses the same change-only save as SetIsFirstRun, for the per-session flag read by
        /// IsFirstSessionRun.
        /// </summary>
        public void SetIsFirstSessionRun(bool isFirstRun)
        {
            if (model.SettingsData.IsFirstSessionRun != isFirstRun)
            {
                HelperLog.LogConsole("CommonSettingsVM try change IsFirstSessionRun");
                model.SettingsData.IsFirstSessionRun = isFirstRun;
                model.Save();
                HelperLog.LogConsole($"CommonSettingsVM IsFirstSessionRun changed to {isFirstRun}");
            }
        }

        public string ChangelogVersion
        {
            // A missing version comes back as an empty string, so callers comparing versions never
            // see null.
            get => model.SettingsData.ChangelogVersion ?? string.Empty;
            // Saves on every assignment, even when the value is unchanged.
            set
            {
                HelperLog.LogConsole("CommonSettingsVM try change ChangelogVersion");
                model.SettingsData.ChangelogVersion = value;
                model.Save();
                HelperLog.LogConsole($"CommonSettingsVM ChangelogVersion changed to {value}");
            }
        }

        /// <summary>
        /// The GUID regenerated by the model is only stored by the Save call that follows. GUID
        /// reads it back from EncryptedSettingsData.
        /// </summary>
        public void ResetGUID()
        {
            model.ResetGUID();
            model.Save();
        }

        public string LastEventCursor
        {
            get => model.SettingsData.LastEventCursor;
            // An unchanged cursor is only logged and not saved, so repeated updates with the same
            // cursor avoid a write.
            set
            {
                if (model.SettingsData.LastEventCursor != value)
                {
                    HelperLog.LogConsole("CommonSettingsVM try change LastEventCursor");
                    model.SettingsData.LastEventCursor = value;
                    model.Save();
                    HelperLog.LogConsole($"CommonSettingsVM LastEventCursor changed to {value}");
                }
                else
                    HelperLog.LogConsole($"CommonSettingsVM LastEventCursor has same value");
            }
        }

        public void SendChatSettings() => model.SendChatSettings();

        public string LangUI
        {
            get => model.SettingsData.Lang.ToUpper();
            set
            {
                // Order matters: the value is saved and applied to Lang before the event fires, so
                // handlers such as this class's InitTranslations read the new language. The value
                // is stored as given, while the getter returns it upper-cased.
                HelperLog.LogConsole("CommonSettingsVM try change Lang");
                string oldLang = model.SettingsData.Lang;
                model.SettingsData.Lang = value;
                model.Save();
                Lang.Instance.CurrentLang = value;
                ServiceProvider.GetInstance().GetEventEmitterService().TriggerEvent_OnLangChanged(Lang.Instance,
                    new LangChangedData()
                    {
                        oldLangKey = oldLang,
                        newLangKey = value
                    });
                // Chat settings are resent only when the user is authorized. Otherwise the new
                // language is just saved locally.
                if (AppSettingsProvider.GetInstance().ComplexVM.ComplexAuthorizeVM.IsAuthorized)
                    SendChatSettings();
                HelperLog.LogConsole($"CommonSettingsVM Lang changed to {value}");
            }
        }

        public bool NeedAutoUpdate
        {
            get => model.SettingsData.NeedAutoUpdate;
            set
            {
                HelperLog.LogConsole($"CommonSettingsVM AutoUpdate changed to {value}");
                // In the experimental build the flag is forced to false in memory and not saved,
                // so the stored settings keep their previous value. Neither path raises
                // PropertyChanged.
                if (AppContentSettings.IsExperimentalAppCached)
                {
                    model.SettingsData.NeedAutoUpdate = false;
                }
                else
                {
                    model.SettingsData.NeedAutoUpdate = value;
                    model.Save();
                }
            }
        }

        private bool isTopmost;
        public bool IsTopmost
        {
            get => this.isTopmost;
            set
            {
                // Errors are logged and swallowed. Because the field is updated and the
                // notification raised first, a failure in a later step leaves the new value shown
                // but possibly unsaved.
                try
                {
                    if (this.isTopmost == value)
                        return;

                    this.isTopmost = value;
                    this.RaiseNotifyPropertyChanged();
                    HelperLog.LogConsole($"CommonSettingsVM IsTopmost changed to {value}");
                    model.SettingsData.IsTopmost = value;
                    AppSettingsProvider.GetInstance().ComplexVM.IsTopMostParameterShortcut = value;
                    model.Save();
                }
                catch (Exception ex)
                {
                    HelperLog.LogConsole($"CommonSettingsVM->OnPropertyIsTopmostChanged unexpected error: {ex}");
                }
            }
        }

        public bool IsExtensionChatEnabled
        {
            get => model.SettingsData.IsExtensionChatEnabled;
            set
            {
                // Returning early on an equal value avoids a save and a chat-settings send each
                // time a binding writes back the same value.
                if (model.SettingsData.IsExtensionChatEnabled == value)
                    return;

                HelperLog.LogConsole($"CommonSettingsVM IsExtensionChatEnabled changed to {value}");
                model.SettingsData.IsExtensionChatEnabled = value;
                this.RaiseNotifyPropertyChanged();
                model.Save();
                // Unlike the LangUI setter, this sends chat settings without checking
                // authorization.
                SendChatSettings();
            }
        }

        public bool IsSpecialEnableInstallExt
        {
            get => model.SettingsData.IsSpecialEnableInstallExt;
            set
            {
                if (model.SettingsData.IsSpecialEnableInstallExt == value)
                    return;

                HelperLog.LogConsole($"CommonSettingsVM IsSpecialEnableInstallExt changed to {value}");
                model.SettingsData.IsSpecialEnableInstallExt = value;
                this.RaiseNotifyPropertyChanged();
                model.Save();
                // The send is not awaited, so the setter returns at once. Failures go to the
                // logging method passed here, tagged CommonSettingsProp.
                TaskExtension.FireAndForgetSafeAsync(model.SendAppNeedAutoInstallExt(), HelperLog.LogWithConsole, "CommonSettingsProp");
            }
        }

        /// <summary>
        /// Whether the option is visible follows a cached content setting, not the stored value of
        /// IsSpecialEnableInstallExt.
        /// </summary>
        public bool ShowSpecialEnableInstallExt => AppContentSettings.ShowDonationAlertsAuthorizeCached;

        /// <summary>
        /// Each read builds a new RelayCommand. The handler opens the link chosen by
        /// DiscordInviteURL, then shows the copy-to-clipboard popup with a 5000 duration argument.
        /// </summary>
        public RelayCommand CmdInfoAndHelping => new RelayCommand(o =>
        {
            HelperLog.LogConsole("run CmdInfoAndHelping");
            Tools.SafeOpenUrl(DiscordInviteURL, true);
            Popup.Notify.NotifyWindow.CreateAndShow_CopyToClipboardPopup("Discord invite URL", 5000);
        });

        public RelayCommand CmdShowChangelog => new RelayCommand(o =>
        {
            HelperLog.LogConsole("run CmdShowChangelog");
            // The window is owned by the main window so it stays above it. Show opens it modeless,
            // so the settings stay usable meanwhile.
            new Changelog()
            {
                Owner = System.Windows.Application.Current.MainWindow
            }.Show();
        });

        public RelayCommand CmdOpenLogFolder => new RelayCommand(o =>
        {
            HelperLog.LogConsole("run CmdOpenLogFolder");
            UserHelper.SafeOpenFolderInExplorer(
                HelperUpdater.GetAppPath(HelperLog.LogFolder),
                HelperLog.CurrentLogFileName);
        });

        public RelayCommand CmdInstallationHelp => CommonCommands.OpenUrl;
    }
}
