/*
 * Keeps one settings slot per mod version in VersionExtendedSettings.ModVersionList and mirrors
 * the selected slot into the top-level settings the rest of the app reads. Load picks a version,
 * falling back to the legacy or default id, and SelectVersion copies that version's slot into the
 * top-level fields. Save copies the top-level fields back into the slot named by
 * SettingsData.SelectedModVersion before the base save. Install, uninstall and several UI flags
 * follow the selected VersionInfo. An optional per-version map of event senders replaces the
 * single sender once it is used.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using HelperIO;
using InteractiveGameClientWPF;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature
{
    public class GameSettingsModelVersionList : GameSettingsModel
    {
        /// <summary>
        /// Starts as an empty VersionInfo, so reads never see null, even before Load selects a
        /// version.
        /// </summary>
        public virtual VersionInfo SelectedModVersion { get; protected set; } = new VersionInfo();

        protected string defaultVersionId = "";
        protected string defaultOldVersionId = "";

        protected VersionExtendedSettings versionExtendedSetting = new VersionExtendedSettings();

        protected IEventSender currentEventSender;
        /// <summary>
        /// Stays null until AddEventSenderByVersion is first called. From then on the EventSender
        /// setter is ignored and SelectVersion chooses the sender.
        /// </summary>
        protected Dictionary<string, IEventSender> eventSendersByVersion;

        public GameSettingsModelVersionList(GameNames name, string defaultVersionId, string defaultOldVersionId, Dictionary<string, VersionInfo> versions) : base(name, false)
        {
            this.defaultVersionId = defaultVersionId;
            this.defaultOldVersionId = defaultOldVersionId;

            // A null map becomes an empty one, so the lookups below never need a null check on the
            // list.
            this.VersionInfoList = (versions != null) ? versions : new Dictionary<string, VersionInfo>();

            // Load errors are logged and swallowed, leaving whatever state was set before the
            // failure.
            try
            {
                Load();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(String.Format("GameSettingsModelVersionList {0} load error: {1}", Name, ex));
            }
        }

        public virtual Dictionary<string, VersionInfo> VersionInfoList { get; protected set; }

        public virtual VersionExtendedSettings VersionExtendedSettings 
        {
            get { return versionExtendedSetting; }
            protected set 
            {
                // A null value, such as a settings object of another type cast in
                // UpdateVersionExtendedSettings, is logged and replaced by a fresh instance, so
                // the getter never returns null.
                if (value != null)
                {
                    versionExtendedSetting = value;
                }
                else 
                {
                    HelperLog.LogWithConsole(this.Name + " GameSettingsModelVersionList->VersionExtendedSettings is null");
                    versionExtendedSetting = new VersionExtendedSettings();
                }
            }
        }

        public override string ModFileName
        {
            get
            {
                // Without the language flag the name is Name + ModFileSuffix + ModNameEx; with it,
                // GetModFileSufixWithLang inserts a language tag before ModNameEx.
                if (!(SelectedModVersion.UseLangPostfixInModFileName))
                {
                    return Name + SelectedModVersion.ModFileSuffix + ModNameEx;
                }

                return GetModFileSufixWithLang();
            }
        }

        public override IEventSender EventSender 
        {
            get { return currentEventSender; }
            set 
            {
                // Direct assignment works only while no per-version senders exist; after that it
                // is logged and ignored.
                if (eventSendersByVersion == null)
                {
                    currentEventSender = value;
                }
                else 
                {
                    HelperLog.LogWithConsole("GameSettingsModelVersionList EventSender warning: invalid set value for " + GameID);
                }
            }
        }

        /// <summary>
        /// Empty version ids and null senders are rejected with a log entry. A second call for the
        /// same version replaces the earlier sender. A new sender becomes current only on the next
        /// SelectVersion.
        /// </summary>
        public void AddEventSenderByVersion(string modVersion, IEventSender sender) 
        {
            if (String.IsNullOrEmpty(modVersion)) 
            {
                HelperLog.LogWithConsole("AddEventSenderByVersion error: invalid mod version for " + GameID);
                return;
            }

            if (sender == null)
            {
                HelperLog.LogWithConsole("AddEventSenderByVersion error: null sender for " + GameID);
                return;
            }

            if (eventSendersByVersion == null)
            {
                eventSendersByVersion = new Dictionary<string, IEventSender>();
            }

            eventSendersByVersion[modVersion] = sender;
        }

        protected string GetModFileSufixWithLang()
        {
            // Only the RU language key maps to "ru"; every other language uses "en". Example:
            // suffix "_v2" with RU gives Name + "_v2_ru" + ModNameEx.
            string modLang = (Lang.Instance.CurrentLangJsonKey == "RU") ? "ru" : "en";
            return Name + SelectedModVersion.ModFileSuffix + "_" + modLang + ModNameEx;
        }

        /// <summary>
        /// Chooses the version to select after loading. A stored id that is empty or missing from
        /// VersionInfoList falls back to defaultOldVersionId when the base reports an install; in
        /// that case the current top-level settings are first copied into that version's slot so
        /// the install path and presets carry over. Otherwise it falls back to defaultVersionId.
        /// </summary>
        protected virtual void UpdateVersionExtendedSettings(Settings settings)
        {
            this.VersionExtendedSettings = settings as VersionExtendedSettings;
            string id = SettingsData.SelectedModVersion;

            if (String.IsNullOrEmpty(id) || !VersionInfoList.ContainsKey(id))
            {
                // Uses the base check rather than this class's override, which would answer from
                // SelectedModVersion.
                if (base.IsInstalled)
                {
                    // for old mod installations
                    id = defaultOldVersionId;
                    
                    //set(copy) default settings from old settings
                    BaseSettings destSettings = GetVersionSettings(id);
                    FillSettingsFromAnother(destSettings, SettingsData);
                }
                else
                {
                    id = defaultVersionId;
                }
            }

            SelectVersion(id, true);
        }

        public override bool ShowOpenGuideOnInstallingPage { get { return SelectedModVersion.ShowOpenGuideOnInstallingPage; } }
        public override List<string> SystemInstallingNames { get { return SelectedModVersion.SystemInstallingNames; } }
        public override List<BaseModExtraInstallButtonVM> ExtraMods { get { return GetVersionInfo(SelectedModVersion.VersionId).ExtraMods; } }

        /// <summary>
        /// Copies only these seven fields; every other field of dest is left as it was.
        /// </summary>
        protected void FillSettingsFromAnother(BaseSettings dest, BaseSettings source)
        {
            dest.BackupedFilesPath = source.BackupedFilesPath;
            dest.InstalledFilesPath = source.InstalledFilesPath;
            dest.InstallPath = source.InstallPath;
            dest.SelectedCostsPreset = source.SelectedCostsPreset;
            dest.SelectedEventTypePreset = source.SelectedEventTypePreset;
            dest.SelectedTikTokTriggersPreset = source.SelectedTikTokTriggersPreset;
            dest.SelectedModeId = source.SelectedModeId;
        }

        /// <summary>
        /// Writes the current top-level values into the selected version's slot first, so the base
        /// save also persists them inside ModVersionList.
        /// </summary>
        public override void Save()
        {
            // own res copy handling
            BaseSettings destSettings = GetVersionSettings(SettingsData.SelectedModVersion);
            FillSettingsFromAnother(destSettings, SettingsData);

            // save with super
            base.Save();
        }

        public override void Load()
        {
            // The object assigned here is the one passed to UpdateVersionExtendedSettings. When
            // nothing was loaded, a new one is created, a version is selected and the result is
            // saved at once.
            SettingsData = base.Load<VersionExtendedSettings>();

            if (SettingsData == null)
            {
                SettingsData = new VersionExtendedSettings();
                UpdateVersionExtendedSettings(SettingsData);
                Save();
            }
            else
            {
                UpdateVersionExtendedSettings(SettingsData);
            }
        }

        /// <summary>
        /// Never returns null. A null id is looked up as an empty string, and an unknown id logs a
        /// warning and returns a new VersionInfo that is not added to the list.
        /// </summary>
        public virtual VersionInfo GetVersionInfo(string versionId) 
        {
            string id = versionId ?? "";
            VersionInfo res = null;

            if (VersionInfoList.ContainsKey(id)) 
            {
                res = VersionInfoList[id];
            }

            if (res == null) 
            {
                HelperLog.LogWithConsole("warning GetVersionInfo: not found version info with id " + id + " for " + name);
                return new VersionInfo();
            }

            return res;
        }

        /// <summary>
        /// Default settings version impl.
        /// For cases when each mod configured separately
        /// need to override with appropriate other settings version
        /// </summary>
        public virtual BaseSettings GetVersionSettings(string versionId)
        {
            Dictionary<string, BaseSettings> versionsSetting = VersionExtendedSettings.ModVersionList;
            BaseSettings res = null;

            if ((versionId != null) && (versionsSetting != null) && (versionsSetting.ContainsKey(versionId)))
            {
                res = versionsSetting[versionId];
            }

            // A version without a slot gets a new empty BaseSettings stored under its id, so later
            // calls and Save work on that same object.
            if (res == null)
            {
                res = new BaseSettings();
                versionsSetting[versionId] = res;
            }

            return res;
        }

        /// <summary>
        /// Order matters: SelectedModVersion and the stored selected id are set before the slot is
        /// copied into the top-level fields, so the Save that follows writes back into the new
        /// version's slot. Top-level values of the previous version that were not saved before this
        /// call are overwritten. Errors are logged and not rethrown.
        /// </summary>
        public virtual void SelectVersion(string versionId, bool needSave = true) 
        {
            try
            {
                VersionInfo versionInfo = GetVersionInfo(versionId);

                // select actual setting for current version
                SelectedModVersion = versionInfo;
                VersionExtendedSettings.SelectedModVersion = versionInfo.VersionId;
                // Without per-version senders the current sender is left alone. With them, a
                // missing entry keeps the previous sender and only logs.
                if (eventSendersByVersion != null) 
                {
                    if (eventSendersByVersion.ContainsKey(versionInfo.VersionId)) 
                    {
                        currentEventSender = eventSendersByVersion[versionInfo.VersionId];
                    }
                    else 
                    {
                        HelperLog.LogWithConsole("SelectVersion warning: for " + GameID + ", version " + versionInfo.VersionId + " not found sender");
                    }
                }

                BaseSettings solved_settings = GetVersionSettings(versionId);
                FillSettingsFromAnother(VersionExtendedSettings, solved_settings);

                if (needSave)
                {
                    Save();
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(String.Format("error SelectVersion with id {0} for {1}: {2}", versionId, name, ex));
            }
        }

		public bool IsVersionInstalled(string versionId)
		{
            try
            {
                VersionInfo versionInfo = GetVersionInfo(versionId);
                BaseSettings setting = GetVersionSettings(versionId);
                // A version counts as installed when it is marked always installed or its own slot
                // has a non-blank install path. Checking an unknown id also creates an empty slot
                // for it through GetVersionSettings.
                return (versionInfo.IsAlwaysInstalled || (!String.IsNullOrWhiteSpace(setting.InstallPath)));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole(String.Format("error IsVersionInstalled with id {0} for {1}: {2}", versionId, name, ex));
            }

            return false;
		}

        // button install
        public async override Task Install(string installPath, Action<string> errorUI = null)
        {
            // Versions marked always installed skip install and uninstall, and always report a
            // valid install and an installed state.
            if (!SelectedModVersion.IsAlwaysInstalled)
            {
                await base.Install(installPath, errorUI);
            }
        }

        public override bool IsValidInstall(string installPath, Action<string> errorUI = null)
        {
            if (SelectedModVersion.IsAlwaysInstalled) return true;
            return base.IsValidInstall(installPath, errorUI);
        }

        public override bool IsInstalled
        {
            get
            {
                if (SelectedModVersion.IsAlwaysInstalled) return true;
                return base.IsInstalled;
            }
        }

        public override bool HideInstallingPath
        {
            get
            {
                return SelectedModVersion.HideInstallingPath;
            }
        }

        public override bool HideInstallingButton
        {
            get
            {
                return SelectedModVersion.HideInstallingButton;
            }
        }

        public override bool IsRunnable
        {
            get
            {
                return SelectedModVersion.IsRunnable;
            }
        }

        // button restore
        public override void Uninstall(Action<string> errorUI = null, bool runMetric = true)
        {
            if (!SelectedModVersion.IsAlwaysInstalled) 
            {
                base.Uninstall(errorUI, true);
            }
        }
    }
}
