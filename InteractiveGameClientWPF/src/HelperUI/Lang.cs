/*
 * Holds the client's translated interface strings and lookup tables, loaded once per process by
 * the static constructor and shared through the Instance singleton. The static constructor first
 * reads lang.json from the data folder, where Json.NET fills the [JsonProperty] members. It then
 * fills four [JsonIgnore] dictionaries from separate files: per-game event files named after the
 * GameNames values, plus files for game categories, game parameters and event-type categories.
 * Last, it builds Changelog from per-language changelog files. A failed read or parse is logged
 * and leaves the affected parts null or empty, so the SafeGet methods check for null and return
 * Tools.Error, a caller-supplied fallback or ErrorText. Game-scoped lookups build keys such as
 * "gta5_spawn_tank" by joining a game name and an id with an underscore; some methods lowercase
 * the key and others do not.
 */
using HelperIO;
using System;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using InteractiveGameClientWPF.Extension;

namespace InteractiveGameClientWPF.HelperUI
{
    /// <summary>
    /// Used as one shared object: the static helpers such as GetAlertCurrencyTypeText read the
    /// private instance field directly rather than going through Instance, so they rely on the
    /// static constructor having assigned it.
    /// </summary>
    public sealed class Lang
    {
        /// <summary>
        /// Marked [JsonIgnore], so lang.json cannot set it and it starts from the null backing
        /// field. The getter returns "ENGLISH" whenever ExistsLangs.IsValidLang rejects the stored
        /// value. The setter turns null into "ENGLISH", so assigning null through this property
        /// never stores null.
        /// </summary>
        [JsonIgnore]
        public string CurrentLang
        {
            get => ExistsLangs.IsValidLang(currentLang) ? currentLang : "ENGLISH";
            set => currentLang = value ?? "ENGLISH";
        }

        /// <summary>
        /// Applies the same validity test as CurrentLang to the raw field, then maps a valid name
        /// through ExistsLangs.LangToJsonKeys; otherwise it yields "EN". "EN" is one of the two
        /// keys the static constructor puts into the Changelog dictionary.
        /// </summary>
        [JsonIgnore]
        public string CurrentLangJsonKey => ExistsLangs.IsValidLang(currentLang) ? ExistsLangs.LangToJsonKeys[currentLang] : "EN";

        /// <summary>
        /// From here on, each member marked [JsonProperty] is filled by Json.NET from the key of
        /// the same name in lang.json; the attribute lets Json.NET write through the private
        /// setter. Nothing else in this class assigns these Text members. A key missing from
        /// lang.json therefore leaves its property null, and lang.json must supply every member
        /// whose .Trans is read directly.
        /// </summary>
        [JsonProperty]
        public Text TryLoadUpdate { get; private set; }
        [JsonProperty]
        public Text TryLoadUpdateMods { get; private set; }
        [JsonProperty]
        public Text TryLoadUpdateModTools { get; private set; }
        [JsonProperty]
        public Text TryLoadUpdateExternalTools { get; private set; }
        [JsonProperty]
        public Text TryLoadUpdateInfo { get; private set; }
        [JsonProperty]
        public Text TryLoadUpdateModsInfo { get; private set; }
        [JsonProperty]
        public Text UpdateLoadOk { get; private set; }
        [JsonProperty]
        public Text UpdateFail { get; private set; }
        [JsonProperty]
        public Text UpdateActual { get; private set; }
        [JsonProperty]
        public Text CopyUpdatedProg { get; private set; }
        [JsonProperty]
        public Text CopyUpdatedExternalTools { get; private set; }
        [JsonProperty]
        public Text FailBackup { get; private set; }
        [JsonProperty]
        public Text FailUnzip { get; private set; }
        /// <summary>
        /// Its translation is a template: GetFailExternalModInstallingText replaces the %name% and
        /// %url% tokens in it. A translation without those tokens comes back unchanged.
        /// </summary>
        [JsonProperty]
        public Text FailExternalModInstalling { get; private set; }

        [JsonProperty]
        public Text AlreadyUsingMD5 { get; private set; }
        [JsonProperty]
        public Text KeyFailMD5 { get; private set; }
        [JsonProperty]
        public Text ValFailMD5 { get; private set; }

        [JsonProperty]
        public Text RenameFileError { get; private set; }
        [JsonProperty]
        public Text DeleteFileError { get; private set; }

        [JsonProperty]
        public Text ConnectionControllerInnerErr { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerInvalidGUID { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerInvalidIP { get; private set; }
        [JsonProperty]
        public Text ServerOfflineErr { get; private set; }
        [JsonProperty]
        public Text ServerOfflineRepeatErr { get; private set; }
        [JsonProperty]
        public Text ServerOfflineTimeoutErr { get; private set; }

        [JsonProperty]
        public Text BtnConnectionControllerConnect { get; private set; }
        [JsonProperty]
        public Text BtnConnectionControllerDisconnect { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerStatusConnected { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerStatusDisconnected { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerStatusConnecting { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerStatusDisconnecting { get; private set; }
        [JsonProperty]
        public Text ConnectionControllerConnectionStatus { get; private set; }
        [JsonProperty]
        public Text RunAlertAppError { get; private set; }


        /// <summary>
        /// Not read from lang.json. The static constructor builds it after loading, from the EN and
        /// RU changelog files. A language whose file cannot be read holds Tools.Error instead of
        /// text.
        /// </summary>
        [JsonIgnore]
        public Text Changelog { get; private set; }

        [JsonProperty]
        public Text BtnSettings { get; private set; }
        [JsonProperty]
        public Text BtnEventList { get; private set; }

        [JsonProperty]
        public Text MsgCriticalError { get; private set; }
        [JsonProperty]
        public Text ChangelogTitle { get; private set; }

        [JsonProperty]
        public Text AuthorizeStatusBtn { get; private set; }
        [JsonProperty]
        public Text ResetAuthorizeStatusBtn { get; private set; }
        [JsonProperty]
        public Text AuthorizeStatusDescription { get; private set; }
        [JsonProperty]
        public Text AuthorizeStatusInvalid { get; private set; }
        [JsonProperty]
        public Text AuthorizeStatusValid { get; private set; }
        [JsonProperty]
        public Text AuthorizeStatusChecking { get; private set; }

        /// <summary>
        /// Like the other [JsonProperty] members, this is null until lang.json supplies the
        /// AuthorizePopupText key.
        /// </summary>
        [JsonProperty]
        public Text AuthorizePopupText { get; private set; }
        [JsonProperty]
        public Text ApproveAuthorizeError { get; private set; }

        /// <summary>
        /// Filled by InitGameEventsDict with the key/value pairs of every lang_&lt;game&gt;.json
        /// file, keys kept exactly as written in the files. SafeGetGameEvent lowercases the whole
        /// lookup key, and the list helpers filter on a lowercase "&lt;game&gt;_" prefix. Entries
        /// whose keys contain capitals are therefore never matched by those methods.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Text> GameEvents { get; private set; }

        /// <summary>
        /// Filled by InitGameCategoriesDict. It stays null when that file is missing, and then
        /// SafeGetGameCategory returns Tools.Error for every id.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Text> GameCategories { get; private set; }

        /// <summary>
        /// Filled by InitGameParametersDict. It stays null when its file is missing, and then every
        /// SafeGetGameParameterText and SafeGetColorText call returns Tools.Error.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Text> GameParameters { get; private set; }

        /// <summary>
        /// Filled by InitEventTypeCategoriesDict. It is null when the file is missing and empty
        /// after a parse failure; SafeGetEventTypeCategoryName returns Tools.Error in both cases.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Text> EventTypeCategories { get; private set; }

        [JsonProperty]
        public Text VersionDescription { get; private set; }
        [JsonProperty]
        public Text BtnGetUpdate { get; private set; }
        [JsonProperty]
        public Text BtnUpdateWindowClose { get; private set; }
        [JsonProperty]
        public Text GetVersionError { get; private set; }
        [JsonProperty]
        public Text GetModVersionsError { get; private set; }
        [JsonProperty]
        public Text GetExternalToolVersionsError { get; private set; }
        [JsonProperty]
        public Text GetUpdateInfoProcess { get; private set; }
        [JsonProperty]
        public Text GetUpdatesError { get; private set; }
        [JsonProperty]
        public Text InstallError { get; private set; }

        /// <summary>
        /// Shown together with BtnErrorNext and BtnErrorIgnore; like every Text member here, each
        /// of the three must be present in lang.json to be non-null.
        /// </summary>
        [JsonProperty]
        public Text UnexpectedRuntimeError { get; private set; }
        [JsonProperty]
        public Text BtnErrorNext { get; private set; }
        [JsonProperty]
        public Text BtnErrorIgnore { get; private set; }

        [JsonProperty]
        public Text UserSettingsHint { get; private set; }
        [JsonProperty]
        public Text AccountSettingsTabText { get; private set; }
        [JsonProperty]
        public Text CommonSettingsTabText { get; private set; }
        [JsonProperty]
        public Text AccountSettingsAuthGroupTitle { get; private set; }
        [JsonProperty]
        public Text AccountSettingsTikTokGroupTitle { get; private set; }
        [JsonProperty]
        public Text TikTokParameterSelectUsernameText { get; private set; }
        [JsonProperty]
        public Text TikTokParameterResetBtn { get; private set; }
        [JsonProperty]
        public Text TikTokParameterApplyBtn { get; private set; }

        /// <summary>
        /// OpenSubURLMessage and OpenSubURLError are separate entries, so a missing error key does
        /// not affect the message key, and the reverse.
        /// </summary>
        [JsonProperty]
        public Text OpenSubURLMessage { get; private set; }
        [JsonProperty]
        public Text OpenSubURLError { get; private set; }
        [JsonProperty]
        public Text CheckSubError { get; private set; }

        [JsonProperty]
        public Text EmptyManageSubURLError { get; private set; }
        [JsonProperty]
        public Text EmptyBuySubURLError { get; private set; }

        [JsonProperty]
        public Text AccountSettingsSubscriptionTitle { get; private set; }


        /// <summary>
        /// The TikTokSession_ texts are plain Text members loaded from lang.json the same way as
        /// the rest; the underscore is part of the JSON key name.
        /// </summary>
        [JsonProperty]
        public Text TikTokSession_InvalidUsername { get; private set; }
        [JsonProperty]
        public Text TikTokSession_UnexpectedStartingError { get; private set; }
        [JsonProperty]
        public Text TikTokSession_StreamEnded { get; private set; }
        [JsonProperty]
        public Text TikTokSession_IntegrationStopped { get; private set; }
        [JsonProperty]
        public Text TikTokSession_IntegrationStoppedByBrowser { get; private set; }
        [JsonProperty]
        public Text TikTokSession_StreamNotFoundError { get; private set; }
        [JsonProperty]
        public Text TikTokSession_API_LimitReached { get; private set; }
        [JsonProperty]
        public Text TikTokSession_RestartingIsCompleted { get; private set; }
        
        [JsonProperty]
        public Text SubStatusTitle { get; private set; }
        [JsonProperty]
        public Text SubUserStatusBtnText { get; private set; }
        [JsonProperty]
        public Text UnsubUserStatusBtnText { get; private set; }
        [JsonProperty]
        public Text SubStatusPrefixText { get; private set; }
        [JsonProperty]
        public Text StatusIsSubText { get; private set; }
        [JsonProperty]
        public Text StatusNoSubText { get; private set; }

        [JsonProperty]
        public Text SubUserStatusTitle { get; private set; }
        [JsonProperty]
        public Text SubUserStatusDescription { get; private set; }
        [JsonProperty]
        public Text GetSubButtonText { get; private set; }
        [JsonProperty]
        public Text SubGotButtonText { get; private set; }
        [JsonProperty]
        public Text SubPriceText { get; private set; }
        [JsonProperty]
        public Text ManageSubButtonText { get; private set; }


        [JsonProperty]
        public Text TikTokIntegrationModeDescription { get; private set; }
        [JsonProperty]
        public Text TikTokIntegrationServerMode { get; private set; }
        [JsonProperty]
        public Text TikTokIntegrationBrowserMode { get; private set; }
        [JsonProperty]
        public Text TikTokWebBrowserDisclaimer { get; private set; }
        [JsonProperty]
        public Text TikTokWebServerDisclaimer { get; private set; }

        [JsonProperty]
        public Text CommonSettingsMainBlockTitle { get; private set; }
        [JsonProperty]
        public Text CommonSettingsUsefulLinksTitle { get; private set; }
        [JsonProperty]
        public Text CommonSettingsInfoAndHelping { get; private set; }
        [JsonProperty]
        public Text LangDescription { get; private set; }
        [JsonProperty]
        public Text NeedAutoUpdateDescription { get; private set; }
        [JsonProperty]
        public Text IsTopmostDescription { get; private set; }
        [JsonProperty]
        public Text IsExtensionChatEnabledDescription { get; private set; }
        [JsonProperty]
        public Text IsSpecialEnableExtensionDescription { get; private set; }

        [JsonProperty]
        public Text CommonSettingsDebugBlockTitle { get; private set; }
        [JsonProperty]
        public Text CommonSettingsShowChangeLogText { get; private set; }
        [JsonProperty]
        public Text CommonSettingsShowChangeLogBtnText { get; private set; }
        [JsonProperty]
        public Text CommonSettingsOpenLogFolderText { get; private set; }
        [JsonProperty]
        public Text CommonSettingsOpenLogFolderBtnText { get; private set; }

        [JsonProperty]
        public Text AuthorsDescriptionLoki { get; private set; }
        [JsonProperty]
        public Text AuthorsDescriptionDalririo { get; private set; }
        [JsonProperty]
        public Text InstallationHelpDescription { get; private set; }
        [JsonProperty]
        public Text InstallationHelpBtn { get; private set; }

        [JsonProperty]
        public Text CreatedByText { get; private set; }
        /// <summary>
        /// LangWordOf, LangWordPath and the LangSymbol members are small fragments, read from
        /// lang.json by their exact property names like every other member.
        /// </summary>
        [JsonProperty]
        public Text LangWordOf { get; private set; }
        [JsonProperty]
        public Text LangWordPath { get; private set; }
        [JsonProperty]
        public Text LangSymbolSec { get; private set; }
        [JsonProperty]
        public Text LangSymbol_3LetterSec { get; private set; }
        [JsonProperty]
        public Text LangSymbol_3LetterMin { get; private set; }

        [JsonProperty]
        public Text SessionWord { get; private set; }
        [JsonProperty]
        public Text CopyToClipboard { get; private set; }
        [JsonProperty]
        public Text ValidationRangeMinMaxError { get; private set; }

        /// <summary>
        /// Keyed by mod name and read through SafeGetModDescriptions. No fallback Text is given
        /// there, so a missing mod name yields Tools.Error.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Text> ModDescriptions { get; private set; }
        /// <summary>
        /// Two-level map: mod name first, then version string. SafeGetVersionModDescriptions needs
        /// both levels to match and returns Tools.Error otherwise; an inner map stored as null in
        /// the JSON counts as a miss.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Dictionary<string, Text>> VersionModDescriptions { get; private set; }

        /// <summary>
        /// Per-mod texts for path selection. SafeGetModSelectPathDescription falls back to
        /// SelectPathTextStandard for a mod that is not in this map.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Text> ModSelectPathText { get; private set; }
        /// <summary>
        /// Backs two accessors. SafeGetExtraModButtons returns the translated string and
        /// Tools.Error on a miss. SafeGetExtraModButtonText returns the Text object and ErrorText
        /// on a miss.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Text> ExtraModButtonsList { get; private set; }

        /// <summary>
        /// Shared lookup for the string-returning SafeGet wrappers. A null map or null key, and a
        /// key the map does not contain, all give the fallback's translation. When the fallback
        /// itself is null (not passed, or its lang.json entry missing), the ?. yields null and ??
        /// turns that into Tools.Error. Example: for ModSelectPathText without a "skyrim" key, a
        /// "skyrim" lookup returns SelectPathTextStandard.Trans. The key check comes first because
        /// Dictionary.TryGetValue throws on a null key.
        /// </summary>
        private static string SafeGetTextFromDict(Dictionary<string, Text> dict, string key, Text? textOnError = null)
        {
            if (dict == null || key == null) return textOnError?.Trans ?? Tools.Error;

            // A hit returns the stored Text's translation as is. Only a miss and the null checks
            // above use the fallback.
            if (dict.TryGetValue(key, out var text))
            {
                return text.Trans;
            }

            return textOnError?.Trans ?? Tools.Error;
        }

        /// <summary>
        /// No fallback Text is passed, so both a missing key and an unloaded map give Tools.Error.
        /// </summary>
        public string SafeGetModDescriptions(string modName) =>
            SafeGetTextFromDict(ModDescriptions, modName);

        /// <summary>
        /// OpenModFolderDescription is declared further down. Like the other [JsonProperty] maps,
        /// it is null when lang.json lacks it, and then this returns Tools.Error.
        /// </summary>
        public string SafeGetOpenModFolderDescription(string modName) =>
            SafeGetTextFromDict(OpenModFolderDescription, modName);

        /// <summary>
        /// Two-step lookup with no fallback parameter. Example: ("minecraft", "1.20") first finds
        /// the "minecraft" inner map, then its "1.20" entry. A miss at either level, a null inner
        /// map or any null argument returns Tools.Error.
        /// </summary>
        public string SafeGetVersionModDescriptions(string modName, string version)
        {
            // Null arguments are rejected here because TryGetValue throws on a null key. The outer
            // map is checked here too, since it is null when lang.json has no
            // VersionModDescriptions key.
            if (VersionModDescriptions == null || modName == null || version == null) return Tools.Error;

            if (VersionModDescriptions.TryGetValue(modName, out var versionsDict)
                && versionsDict != null && versionsDict.TryGetValue(version, out var text))
            {
                return text.Trans;
            }

            return Tools.Error;
        }

        /// <summary>
        /// Unlike the other wrappers, this one passes a fallback. A mod without its own entry gets
        /// SelectPathTextStandard's translation, and only when that property is also unset does the
        /// caller see Tools.Error.
        /// </summary>
        public string SafeGetModSelectPathDescription(string modName) =>
            SafeGetTextFromDict(ModSelectPathText, modName, SelectPathTextStandard);

        /// <summary>
        /// The string-returning accessor over ExtraModButtonsList. A miss returns Tools.Error, not
        /// the ErrorText object.
        /// </summary>
        public string SafeGetExtraModButtons(string extraModID) =>
            SafeGetTextFromDict(ExtraModButtonsList, extraModID);

        /// <summary>
        /// Returns the Text itself rather than its translation, so callers can read .Trans later.
        /// Every miss, a null map or a null id returns the shared static ErrorText, which the
        /// static constructor builds from Tools.Error before lang.json is read.
        /// </summary>
        public Text SafeGetExtraModButtonText(string buttonTextID)
        {
            if (ExtraModButtonsList == null || buttonTextID == null) return ErrorText;

            if (ExtraModButtonsList.TryGetValue(buttonTextID, out var text))
            {
                return text;
            }

            return ErrorText;
        }

        /// <summary>
        /// Used as the fallback in SafeGetModSelectPathDescription. When this key is also missing
        /// from lang.json, that method ends at Tools.Error.
        /// </summary>
        [JsonProperty]
        public Text SelectPathTextStandard { get; private set; }
        [JsonProperty]
        public Text SelectPathTextFinding { get; private set; }
        /// <summary>
        /// The ExtraMod texts are individual [JsonProperty] members, separate from the
        /// ExtraModButtonsList map above; filling one does not fill the other.
        /// </summary>
        [JsonProperty]
        public Text ExtraModText { get; private set; }
        [JsonProperty]
        public Text ExtraModsText { get; private set; }
        [JsonProperty]
        public Text ExtraModStalkerAnomalyText { get; private set; }
        [JsonProperty]
        public Text ExtraModCurseForgeText { get; private set; }
        [JsonProperty]
        public Text ExtraModFabricApiText { get; private set; }
        [JsonProperty]
        public Text ExtraModBepInExText { get; private set; }
        [JsonProperty]
        public Text ExtraModSKSEText { get; private set; }
        [JsonProperty]
        public Text ExtraModViewersText { get; private set; }
        [JsonProperty]
        public Text ExtraModRaftModLoaderText { get; private set; }

        [JsonProperty]
        public Text SetupText { get; private set; }
        [JsonProperty]
        public Text BtnSetup { get; private set; }
        [JsonProperty]
        public Text BtnDelete { get; private set; }
        [JsonProperty]
        public Text BtnOpenUrl { get; private set; }
        [JsonProperty]
        public Text DialogSelectFolder { get; private set; }
        [JsonProperty]
        public Text DialogSelectFile { get; private set; }
        [JsonProperty]
        public Text SelectFolderError { get; private set; }
        [JsonProperty]
        public Text SelectFileError { get; private set; }
        [JsonProperty]
        public Text SelectFileNotFoundError { get; private set; }

        [JsonProperty]
        public Text ModInstallError { get; private set; }
        [JsonProperty]
        public Text ModToolsInstallError { get; private set; }
        [JsonProperty]
        public Text ModInstallErrorWrongFolder { get; private set; }
        [JsonProperty]
        public Text ModInstallErrorWrongExe { get; private set; }
        [JsonProperty]
        public Text ModUninstallError { get; private set; }
        [JsonProperty]
        public Text ModUninstallRestoreOriginalError { get; private set; }
        [JsonProperty]
        public Text ModOpenExtraUrlError { get; private set; }
        [JsonProperty]
        public Text RunGameError { get; private set; }
        [JsonProperty]
        public Text ModOpenGuideUrlError { get; private set; }

        [JsonProperty]
        public Text SelectGameAuthError { get; private set; }
        [JsonProperty]
        public Text SelectGameUnexpected { get; private set; }


        [JsonProperty]
        public Text OpenModFolderButtonText { get; private set; }
        /// <summary>
        /// Keyed by mod name and read through SafeGetOpenModFolderDescription, which gives
        /// Tools.Error for a name it does not contain.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Text> OpenModFolderDescription { get; private set; }

        [JsonProperty]
        public Text BtnInstallingCategory { get; private set; }
        [JsonProperty]
        public Text BtnModParametersCategory { get; private set; }
        [JsonProperty]
        public Text BtnSelectPreviewCategory { get; private set; }
        [JsonProperty]
        public Text BtnEventsSettingsCategory { get; private set; }
        [JsonProperty]
        public Text BtnEventsConfigCategory { get; private set; }
        [JsonProperty]
        public Text BtnTestEventsCategory { get; private set; }

        [JsonProperty]
        public Text BtnSelectPreviewHint { get; private set; }
        [JsonProperty]
        public Text BtnInstallingHint { get; private set; }
        [JsonProperty]
        public Text BtnModParametersHint { get; private set; }
        [JsonProperty]
        public Text BtnEventsSettingsHint { get; private set; }
        [JsonProperty]
        public Text BtnEventsConfigMenuHint { get; private set; }
        [JsonProperty]
        public Text BtnGuideHint { get; private set; }
        [JsonProperty]
        public Text BtnTestsMenuHint { get; private set; }
        [JsonProperty]
        public Text BtnRunGameHint { get; private set; }
        [JsonProperty]
        public Text BtnRunGameText { get; private set; }
        [JsonProperty]
        public Text BtnTestsMenuError { get; private set; }
        [JsonProperty]
        public Text RunEventError { get; private set; }
        [JsonProperty]
        public Text TriggerAlertError { get; private set; }

        /// <summary>
        /// The ChangeMode_, SelectMode_ and MenuBlockParameters_ members are plain Text entries;
        /// each prefix is simply part of its lang.json key.
        /// </summary>
        [JsonProperty]
        public Text ChangeMode_GameModeTitle { get; private set; }
        [JsonProperty]
        public Text ChangeMode_BtnChangeMode { get; private set; }
        [JsonProperty]
        public Text ChangeMode_BtnLaunchGame { get; private set; }
        [JsonProperty]
        public Text ChangeMode_BtnStartMode { get; private set; }
        [JsonProperty]
        public Text ChangeMode_BtnStopMode { get; private set; }

        [JsonProperty]
        public Text SelectMode_WindowTitle { get; private set; }
        [JsonProperty]
        public Text SelectMode_SelectModeText { get; private set; }
        [JsonProperty]
        public Text SelectMode_SelectedModeText { get; private set; }
        [JsonProperty]
        public Text SelectMode_ReadMoreText { get; private set; }

        [JsonProperty]
        public Text MenuBlockParameters_ModeKOTH { get; private set; }
        [JsonProperty]
        public Text MenuBlockParameters_ModePoint { get; private set; }
        [JsonProperty]
        public Text MenuBlockParameters_ModeStats { get; private set; }
        [JsonProperty]
        public Text MenuBlockParameters_ModeZone { get; private set; }
        [JsonProperty]
        public Text MenuBlockParameters_ModeGoal { get; private set; }

        [JsonProperty]
        public Text Point_TextScale { get; private set; }
        [JsonProperty]
        public Text Point_TargetCircleColor { get; private set; }

        [JsonProperty]
        public Text Stats_ShowGoal { get; private set; }
        [JsonProperty]
        public Text Stats_ShowWin { get; private set; }
        [JsonProperty]
        public Text Stats_ShowLose { get; private set; }
        [JsonProperty]
        public Text Stats_ShowTotal { get; private set; }
        [JsonProperty]
        public Text Stats_TextGoal { get; private set; }
        [JsonProperty]
        public Text Stats_TextWin { get; private set; }
        [JsonProperty]
        public Text Stats_TextLose { get; private set; }
        [JsonProperty]
        public Text Stats_TextTotal { get; private set; }
        [JsonProperty]
        public Text Stats_BlockPosY { get; private set; }

        [JsonProperty]
        public Text Zone_StayInZoneTimerInSec { get; private set; }
        [JsonProperty]
        public Text Zone_TextStayInZone { get; private set; }
        [JsonProperty]
        public Text Zone_TextWinner { get; private set; }
        [JsonProperty]
        public Text Zone_BlockPosY { get; private set; }

        [JsonProperty]
        public Text Goal_GoalCount { get; private set; }
        [JsonProperty]
        public Text Goal_GoToTargetTimerInMin { get; private set; }
        [JsonProperty]
        public Text Goal_SpeedTooLow { get; private set; }
        [JsonProperty]
        public Text Goal_TextGoToTarget { get; private set; }
        [JsonProperty]
        public Text Goal_BlockPosY { get; private set; }

        [JsonProperty]
        public Text KOTH_SpawnCount { get; private set; }

        [JsonProperty]
        public Text ModParametersDescription { get; private set; }
        [JsonProperty]
        public Text MenuBlockParameters { get; private set; }
        [JsonProperty]
        public Text MenuBlockSpawnCountParameters { get; private set; }
        [JsonProperty]
        public Text MenuBlockAlerts { get; private set; }
        [JsonProperty]
        public Text ParametersHotkeysBlockDescription { get; private set; }
        [JsonProperty]
        public Text CommonSoundAlertDescription { get; private set; }
        [JsonProperty]
        public Text CommonVoiceAlertDescription { get; private set; }
        [JsonProperty]
        public Text CommonSoundAlertVolumeDescription { get; private set; }
        [JsonProperty]
        public Text CommonVoiceAlertVolumeDescription { get; private set; }
        [JsonProperty]
        public Text CommonRandomNicknamesDescription { get; private set; }
        [JsonProperty]
        public Text CommonVoiceAlertDefaultText { get; private set; }
        [JsonProperty]
        public Text CommonVoiceAlertDefaultTriggerText { get; private set; }
        [JsonProperty]
        public Text AlertDescriptionTTS { get; private set; }
        [JsonProperty]
        public Text AlertTextTTS { get; private set; }
        /// <summary>
        /// GetAlertCurrencyTypeText returns this for any currency other than "points",
        /// "channel_points" and "rub", including null.
        /// </summary>
        [JsonProperty]
        public Text AlertBitsDefaultText { get; private set; }
        /// <summary>
        /// Returned by GetAlertCurrencyTypeText for both "points" and "channel_points".
        /// </summary>
        [JsonProperty]
        public Text AlertPointsDefaultText { get; private set; }
        [JsonProperty]
        public Text AlertRubDefaultText { get; private set; }
        /// <summary>
        /// Returned by GetAlertTikTokTriggerTypeText for any trigger outside "sub", "follow",
        /// "share", "gift" and "like", including null.
        /// </summary>
        [JsonProperty]
        public Text AlertTikTokDefaultText { get; private set; }
        [JsonProperty]
        public Text AlertTikTokSubText { get; private set; }
        [JsonProperty]
        public Text AlertTikTokFollowText { get; private set; }
        [JsonProperty]
        public Text AlertTikTokShareText { get; private set; }
        [JsonProperty]
        public Text AlertTikTokGiftText { get; private set; }
        [JsonProperty]
        public Text AlertTikTokLikeText { get; private set; }
        [JsonProperty]
        public Text TikTokFetchGiftsError { get; private set; }

        [JsonProperty]
        public Text IsStopEventsOnDieTextParameterGTA5 { get; private set; }
        [JsonProperty]
        public Text IsStopEventsOnFailTextParameterGTA5 { get; private set; }
        [JsonProperty]
        public Text IsAlwaysShowTimersTextParameterGTA5 { get; private set; }
        [JsonProperty]
        public Text HotkeyShowTimersTextGTA5 { get; private set; }
        [JsonProperty]
        public Text HotkeyStopEventsGTA5 { get; private set; }
        [JsonProperty]
        public Text HotkeyDeleteSpawnsGTA5 { get; private set; }

        [JsonProperty]
        public Text RoadWidthText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text RoadLengthText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text SpawnLocationText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text RoadTextureText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text WeatherText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text BarrierIntervalText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text PlayerSpeedCoeffText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text WinTimerText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text SpawnLimitText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text MaxVehRotInDegText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text ForceCoeffText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text SpawnHeightText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text RainRateText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text IsContainerType1EnabledText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text IsContainerType2EnabledText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text IsContainerType3EnabledText_GTA5_Challenge { get; private set; }
        [JsonProperty]
        public Text IsExtraBarriersEnabledText_GTA5_Challenge { get; private set; }

        [JsonProperty]
        public Text IsSaveAfterEventParameterWitcher3 { get; private set; }
        [JsonProperty]
        public Text EventsPowerTextParameterWitcher3 { get; private set; }

        [JsonProperty]
        public Text IsAllPlayersTextParameterROR2 { get; private set; }
        [JsonProperty]
        public Text HotkeyKillYourCharacterROR2 { get; private set; }

        [JsonProperty]
        public Text EventsPowerTextParameterSkyrim { get; private set; }
        [JsonProperty]
        public Text EffectsTypeTextParameterSkyrim { get; private set; }
        [JsonProperty]
        public Text MinEventPowerTextParameterSkyrim { get; private set; }
        [JsonProperty]
        public Text MaxEventPowerTextParameterSkyrim { get; private set; }

        [JsonProperty]
        public Text PlayersTextParameterMinecraft { get; private set; }
        [JsonProperty]
        public Text MobGriefingTextParameterMinecraft { get; private set; }
        [JsonProperty]
        public Text TargetPlayersListAllMinecraft { get; private set; }
        [JsonProperty]
        public Text TargetPlayersListRandomMinecraft { get; private set; }
        [JsonProperty]
        public Text TargetPlayersListNearestMinecraft { get; private set; }
        [JsonProperty]
        public Text SendNotifyInChatTextParameterMinecraft { get; private set; }
        [JsonProperty]
        public Text ShowNotifyTextParameterMinecraft { get; private set; }

        [JsonProperty]
        public Text NormalEnemyLimitTextParameterETG { get; private set; }
        [JsonProperty]
        public Text BossEnemyLimitTextParameterETG { get; private set; }
        [JsonProperty]
        public Text HotkeyUnsealDoorsETG { get; private set; }

        [JsonProperty]
        public Text PlayersTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text HitpointsModifierTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text SpawnDamageModifierTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text BuildingDamageModifierTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text IsSpawnsHaveDropTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text IsKillSpawnsTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text IsEnableDeathTimerTextParameterValheim { get; private set; }
        [JsonProperty]
        public Text SpawnDeathTimerDurationTextParameterValheim { get; private set; }

        [JsonProperty]
        public Text PlayersTextParameterRaft { get; private set; }

        [JsonProperty]
        public Text AutosaveCostLimitTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text NeedAutosaveTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text NeedReplaceWeaponTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text MinSpawnRangeOffsetTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text MaxSpawnRangeOffsetTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text NeedShowSpawnAnimTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsEnabledHealOnMedkitHelperTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsGiveImmortalOnSaveTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsEnabledImmortalityOnLoadHelperTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsEnabledImmortalityOnTeleportHelperParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text GlobalCooldownTimerTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text GlobalCooldownAlertTimerTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsEnabledGroupSpawnsTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text MoneyCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text GaussAmmoCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text WeaponAmmoCoeffTextParameterStalkerAnomaly { get; private set; }

        [JsonProperty]
        public Text SpawnAmountBlockTitleStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text StalkersSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text CskiesSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text DutiesSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text FreedomsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text BanditsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text KillersSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text MilitariesSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text MonolithsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text DogsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text BoarsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text CatsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text ZombiesSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text ZombiesWithWeaponSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text FracturesSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text SnorksSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text BloodsuckerSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text LurkersSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text ChimerasSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text GiantsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text BurersSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text ControllersSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsSpawnDogWithControllerTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text PseudodogsSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text TushkanoSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text EcologSpawnCountTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text IsEnabledSpawnOnCampfireTextParameterStalkerAnomaly { get; private set; }
        [JsonProperty]
        public Text CampfireMinDistTextParameterStalkerAnomaly { get; private set; }

        [JsonProperty]
        public Text IsEffectsAffectOnAllPlayersTextDST { get; private set; }
        [JsonProperty]
        public Text IsSpawnNearAllPlayersTextDST { get; private set; }
        [JsonProperty]
        public Text DifficultyTextDST { get; private set; }

        [JsonProperty]
        public Text SteamOpenModDota2Text { get; private set; }

        [JsonProperty]
        public Text JumpscareParametersDescription { get; private set; }
        [JsonProperty]
        public Text VolumeTextParameterJumpscare { get; private set; }
        [JsonProperty]
        public Text DisplayTextParameterJumpscare { get; private set; }
        [JsonProperty]
        public Text DisplayItemTextJumpscare { get; private set; }
        [JsonProperty]
        public Text JumpscareIsForceFrontWindowNonTopmostTextParameter { get; private set; }
        [JsonProperty]
        public Text JumpscareIsRunWithAdminRightsTextParameter { get; private set; }
        [JsonProperty]
        public Text JumpscareShowInTaskbarTextParameter { get; private set; }
        [JsonProperty]
        public Text JumpscareShowWelcomeUITextParameter { get; private set; }
        [JsonProperty]
        public Text RunAlertAppChaosCraftError { get; private set; }

        [JsonProperty]
        public Text UGC_ParametersDescription { get; private set; }
        [JsonProperty]
        public Text UGC_VolumeTextParameter { get; private set; }
        [JsonProperty]
        public Text UGC_DisplayTextParameter { get; private set; }
        [JsonProperty]
        public Text UGC_IsEnabledAlertAnimationTextParameter { get; private set; }
        [JsonProperty]
        public Text UGC_IsEnabledAppStopAlertsHotkeyTextParameter { get; private set; }

        /// <summary>
        /// Keyed by the event-type preset file name passed to SafeGetEventTypeDisclaimers. A preset
        /// without an entry yields Tools.Error there.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Text> EventTypeDisclaimers { get; private set; }

        [JsonProperty]
        public Text MissedChaosCraftPluginError { get; private set; }
        [JsonProperty]
        public Text InvalidChaosCraftPluginHash { get; private set; }
        [JsonProperty]
        public Text ChaosCraftPluginValidationError { get; private set; }
        [JsonProperty]
        public Text ChaosCraftPreviewChangeCostDescription { get; private set; }
        [JsonProperty]
        public Text ChaosCraftHideEventAlertsParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftDisableCaptureWindowParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftCaptureNotifyModeParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftCaptureNotifyAlwaysModeParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftCaptureNotifyOnActiveModeParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftCaptureNotifyNeverModeParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftIsForceFrontWindowNonTopmostTextParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftIsRunWithAdminRightsTextParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftShowInTaskbarTextParameter { get; private set; }
        [JsonProperty]
        public Text ChaosCraftShowWelcomeUITextParameter { get; private set; }

        /// <summary>
        /// Keyed by value-type name and read through SafeGetConfigValueTypeDescription, which gives
        /// Tools.Error on a miss.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, Text> ConfigValueTypesDescription { get; private set; }
        [JsonProperty]
        public Text LoadingDefaultPresetError { get; private set; }

        /// <summary>
        /// Exact, case-sensitive key match on the file name; no fallback Text.
        /// </summary>
        public string SafeGetEventTypeDisclaimers(string eventTypePresetFileName) =>
            SafeGetTextFromDict(EventTypeDisclaimers, eventTypePresetFileName);

        /// <summary>
        /// Exact, case-sensitive key match on the value type; no fallback Text.
        /// </summary>
        public string SafeGetConfigValueTypeDescription(string valueType) =>
            SafeGetTextFromDict(ConfigValueTypesDescription, valueType);

        [JsonProperty]
        public Text PresetNetworkError { get; private set; }
        [JsonProperty]
        public Text PresetUnexpectedError { get; private set; }
        [JsonProperty]
        public Text PresetBlockTitle { get; private set; }
        [JsonProperty]
        public Text PresetEventTypeBlockTitle { get; private set; }
        [JsonProperty]
        public Text PresetBlockTitleMix { get; private set; }
        [JsonProperty]
        public Text CostSeparatorLow { get; private set; }
        [JsonProperty]
        public Text CostSeparatorAverage { get; private set; }
        [JsonProperty]
        public Text CostSeparatorHigh { get; private set; }
        [JsonProperty]
        public Text CostSeparatorUber { get; private set; }
        [JsonProperty]
        public Text CostSeparatorTest { get; private set; }
        [JsonProperty]
        public Text PresetLowName { get; private set; }
        [JsonProperty]
        public Text PresetNormalName { get; private set; }
        [JsonProperty]
        public Text PresetAverageName { get; private set; }
        [JsonProperty]
        public Text PresetHighName { get; private set; }
        [JsonProperty]
        public Text PresetCustomName { get; private set; }
        [JsonProperty]
        public Text PresetCommonName { get; private set; }
        [JsonProperty]
        public Text PresetBlankName { get; private set; }
        [JsonProperty]
        public Text SelectBitsBlockBtn { get; private set; }
        [JsonProperty]
        public Text SelectRubsBlockBtn { get; private set; }
        [JsonProperty]
        public Text SelectBitsRubsBlockBtn { get; private set; }
        [JsonProperty]
        public Text SelectPointsBlockBtn { get; private set; }
        [JsonProperty]
        public Text SelectTikTokConfigBlockBtn { get; private set; }
        [JsonProperty]
        public Text SelectNATikTokConfigBlockBtn { get; private set; }
        [JsonProperty]
        public Text CustomEventsTitle { get; private set; }
        [JsonProperty]
        public Text RandomEventsTitle { get; private set; }
        [JsonProperty]
        public Text CmdEditRandomCategoryTriggerText { get; private set; }
        [JsonProperty]
        public Text CmdEditCustomEventTriggerText { get; private set; }
        [JsonProperty]
        public Text CmdAddCustomEventTriggerText { get; private set; }
        [JsonProperty]
        public Text CustomEventsLimitIsReachedText { get; private set; }
        /// <summary>
        /// SafeGetGameEvent returns this text whenever the event id equals GetFakeEventID(), before
        /// the per-game map is consulted.
        /// </summary>
        [JsonProperty]
        public Text TikTokFakeEventText { get; private set; }
        [JsonProperty]
        public Text TikTokAuthIsRequiredText { get; private set; }

        [JsonProperty]
        public Text TestParametersBlockDescription { get; private set; }
        [JsonProperty]
        public Text TestUsernameText { get; private set; }
        [JsonProperty]
        public Text TestDelayBeforeActivationText { get; private set; }
        [JsonProperty]
        public Text TestShowDisabledEventsText { get; private set; }
        [JsonProperty]
        public Text TestEventBtnToolTip { get; private set; }

        [JsonProperty]
        public Text IsRandomPointEventsEnabledDescription { get; private set; }
        [JsonProperty]
        public Text IsCustomPointEventsEnabledDescription { get; private set; }
        [JsonProperty]
        public Text RandomPointEventsCategoryName { get; private set; }
        [JsonProperty]
        public Text CustomPointEventsCategoryName { get; private set; }
        [JsonProperty]
        public Text RandomPointEventsEmptyCategoryError { get; private set; }
        [JsonProperty]
        public Text PointEditBtn { get; private set; }
        [JsonProperty]
        public Text PointEditingBtn { get; private set; }
        [JsonProperty]
        public Text PointEditEventTitle { get; private set; }
        [JsonProperty]
        public Text AddCustomPointEventBtn { get; private set; }
        [JsonProperty]
        public Text CustomPointEventLimitIsReached { get; private set; }
        [JsonProperty]
        public Text PointEditSelectEvent { get; private set; }
        [JsonProperty]
        public Text PointEditEventRewardTitle { get; private set; }
        [JsonProperty]
        public Text PointEditEventCost { get; private set; }
        [JsonProperty]
        public Text PointEditEventGlobalCooldown { get; private set; }
        [JsonProperty]
        public Text PointEditEventLimitPerStream { get; private set; }
        [JsonProperty]
        public Text PointEditEventLimitPerUser { get; private set; }
        [JsonProperty]
        public Text PointEditEventIsRandomByCost { get; private set; }
        [JsonProperty]
        public Text PointEditEventThreshold { get; private set; }

        [JsonProperty]
        public Text PreviewBtnInstall { get; private set; }
        [JsonProperty]
        public Text PreviewInstallingDescription { get; private set; }
        [JsonProperty]
        public Text PreviewInstallingBottomDescription { get; private set; }
        [JsonProperty]
        public Text PreviewBtnGuide { get; private set; }
        [JsonProperty]
        public Text PreviewGuideDescription { get; private set; }
        [JsonProperty]
        public Text PreviewGuideBottomDescription { get; private set; }
        [JsonProperty]
        public Text PreviewChangeCostBtn { get; private set; }
        [JsonProperty]
        public Text PreviewChangeCostDescription { get; private set; }
        [JsonProperty]
        public Text PreviewSetAlertsBtn { get; private set; }
        [JsonProperty]
        public Text PreviewSetAlertsDescription { get; private set; }
        [JsonProperty]
        public Text PreviewEventsConfigBtn { get; private set; }
        [JsonProperty]
        public Text PreviewEventsConfigDescription { get; private set; }
        [JsonProperty]
        public Text PreviewTestBtn { get; private set; }
        [JsonProperty]
        public Text PreviewTestDescription { get; private set; }
        [JsonProperty]
        public Text PreviewPlayBtn { get; private set; }
        [JsonProperty]
        public Text PreviewPlayDescription { get; private set; }
        [JsonProperty]
        public Text PreviewNeedAuthText { get; private set; }
        [JsonProperty]
        public Text PreviewNeedTwitchAuthText { get; private set; }
        [JsonProperty]
        public Text PreviewNeedTikTokAuthText { get; private set; }

        [JsonProperty]
        public Text EventsSettingsLoading { get; private set; }
        [JsonProperty]
        public Text EventsSettingsNeedAuth { get; private set; }
        [JsonProperty]
        public Text EventsSettingsAuthBtn { get; private set; }

        [JsonProperty]
        public Text NeedSteamAuthText { get; private set; }
        [JsonProperty]
        public Text NeedSteamAuthBtnText { get; private set; }
        [JsonProperty]
        public Text SteamReauthText { get; private set; }
        [JsonProperty]
        public Text SteamReauthBtnText { get; private set; }
        [JsonProperty]
        public Text SteamOpenModText { get; private set; }
        [JsonProperty]
        public Text SteamOpenModBtnText { get; private set; }
        [JsonProperty]
        public Text PreviewOpenSteamModBtn { get; private set; }
        [JsonProperty]
        public Text PreviewOpenSteamModDescription { get; private set; }
        [JsonProperty]
        public Text PreviewOpenModLinkBtn { get; private set; }
        [JsonProperty]
        public Text PreviewOpenModLinkDescription { get; private set; }
        [JsonProperty]
        public Text PreviewOpenCurseForgeModLinkBtn { get; private set; }
        [JsonProperty]
        public Text PreviewCurseForgeModLinkDescription { get; private set; }
        [JsonProperty]
        public Text PreviewOpenInstallPageBtn { get; private set; }
        [JsonProperty]
        public Text PreviewOpenInstallPageDescription { get; private set; }
        [JsonProperty]
        public Text PreviewMcFabricInstallBottomDescription { get; private set; }
        [JsonProperty]
        public Text CopyButtonText { get; private set; }
        [JsonProperty]
        public Text PreviewTikTokObsUrlDescription { get; private set; }
        [JsonProperty]
        public Text PreviewTikTokObsUrlBottomDescription { get; private set; }
        [JsonProperty]
        public Text CopyObsUrlPopupText { get; private set; }

        [JsonProperty]
        public Text IsProcessRunning { get; private set; }
        [JsonProperty]
        public Text IsProcessRunningCaption { get; private set; }

        [JsonProperty]
        public Text SelectingModSkyrimSE { get; private set; }
        [JsonProperty]
        public Text SelectingModSkyrimAE { get; private set; }
        [JsonProperty]
        public Text SelectingModSkyrimQuestion { get; private set; }
        [JsonProperty]
        public Text SelectingModSkyrimTitle { get; private set; }

        [JsonProperty]
        public Text SelectModVersionText { get; private set; }

        [JsonProperty]
        public Text PresetCreateComboBoxBtn { get; private set; }
        [JsonProperty]
        public Text PresetEditComboBoxBtn { get; private set; }
        [JsonProperty]
        public Text PresetEnterNameText { get; private set; }
        [JsonProperty]
        public Text SelectBasePresetDescription { get; private set; }
        [JsonProperty]
        public Text SelectEditPresetDescription { get; private set; }
        [JsonProperty]
        public Text PresetEditNameText { get; private set; }
        [JsonProperty]
        public Text PresetDeleteText { get; private set; }

        [JsonProperty]
        public Text CommonCreateBtn { get; private set; }
        [JsonProperty]
        public Text CommonNextBtn { get; private set; }
        [JsonProperty]
        public Text CommonCancelBtn { get; private set; }
        [JsonProperty]
        public Text CommonSaveBtn { get; private set; }
        [JsonProperty]
        public Text CommonDeleteBtn { get; private set; }
        [JsonProperty]
        public Text CommonYesBtn { get; private set; }
        [JsonProperty]
        public Text CommonNoBtn { get; private set; }
        [JsonProperty]
        public Text CommonStopBtn { get; private set; }

        [JsonProperty]
        public Text SessionQuestionOnCloseApp { get; private set; }
        [JsonProperty]
        public Text SessionTitleOnCloseApp { get; private set; }
        [JsonProperty]
        public Text SessionQuestionOnCancelAuth { get; private set; }
        [JsonProperty]
        public Text SessionTitleOnCancelAuth { get; private set; }

        [JsonProperty]
        public Text PreviewStartSessionBtn { get; private set; }
        [JsonProperty]
        public Text PreviewStopSessionBtn { get; private set; }
        [JsonProperty]
        public Text PreviewStartTwitchSessionBtn { get; private set; }
        [JsonProperty]
        public Text PreviewStopTwitchSessionBtn { get; private set; }
        [JsonProperty]
        public Text PreviewStartTikTokSessionBtn { get; private set; }
        [JsonProperty]
        public Text PreviewStopTikTokSessionBtn { get; private set; }
        [JsonProperty]
        public Text PreviewStartMixSessionDescription { get; private set; }
        [JsonProperty]
        public Text PreviewStopMixSessionDescription { get; private set; }
        [JsonProperty]
        public Text PreviewStartTwitchSessionDescription { get; private set; }
        [JsonProperty]
        public Text PreviewStopTwitchSessionDescription { get; private set; }
        [JsonProperty]
        public Text PreviewStartTikTokSessionDescription { get; private set; }
        [JsonProperty]
        public Text PreviewStopTikTokSessionDescription { get; private set; }

        [JsonProperty]
        public Text SetStartSessionError { get; private set; }

        [JsonProperty]
        public Text NeedInstallTwitchExtension { get; private set; }
        [JsonProperty]
        public Text NeedInstallTwitchExtensionFirstTime { get; private set; }
        [JsonProperty]
        public Text NeedResetTwitchAuth { get; private set; }
        [JsonProperty]
        public Text TwitchChannelPointsLimitError { get; private set; }
        [JsonProperty]
        public Text TwitchChannelPointsAutomodError { get; private set; }
        [JsonProperty]
        public Text TwitchChannelPointsDuplicateError { get; private set; }
        [JsonProperty]
        public Text TwitchChannelPointsDuplicateErrorV2 { get; private set; }
        [JsonProperty]
        public Text TwitchChannelPointsUnknownBadRequest { get; private set; }

        [JsonProperty]
        public Text PopupRunAlertWindowQuestion { get; private set; }
        [JsonProperty]
        public Text PopupRunAlertWindowTitle { get; private set; }

        [JsonProperty]
        public Text WaitingStopSession { get; private set; }

        [JsonProperty]
        public Text ManageSubWindowTitle { get; private set; }
        [JsonProperty]
        public Text SubscriptionDescription { get; private set; }
        [JsonProperty]
        public Text BtnCancelSubText { get; private set; }

        [JsonProperty]
        public Text TikTokPicker_CustomEventsTitle { get; private set; }
        [JsonProperty]
        public Text TikTokPicker_RandomEventsTitle { get; private set; }

        [JsonProperty]
        public Text TikTokPicker_TriggersTabTitle { get; private set; }
        [JsonProperty]
        public Text TikTokPicker_EventsTabTitle { get; private set; }
        [JsonProperty]
        public Text TikTokPicker_EventsTabSelectEvent { get; private set; }
        [JsonProperty]
        public Text TikTokPicker_SoundsTabTitle { get; private set; }
        [JsonProperty]
        public Text TikTokPickerWindowCostText { get; private set; }
        [JsonProperty]
        public Text TikTokPickerSelectedItemsText { get; private set; }
        [JsonProperty]
        public Text TikTokSelectTrigger { get; private set; }
        [JsonProperty]
        public Text TikTokGiftTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokCoinsTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokLikeTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokAllLikesTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokFollowTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokSubscribeTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokShareTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokJoinTriggerText { get; private set; }
        [JsonProperty]
        public Text TikTokIgnoreChangesQuestion { get; private set; }
        [JsonProperty]
        public Text TikTokIgnoreChangesTitle { get; private set; }
        [JsonProperty]
        public Text TikTokShowPopularGifts { get; private set; }
        [JsonProperty]
        public Text TikTokGiftSearchPlaceholder { get; private set; }
        [JsonProperty]
        public Text TikTokEventSearchPlaceholder { get; private set; }
        [JsonProperty]
        public Text TikTokGiftCountToActivate { get; private set; }
        [JsonProperty]
        public Text TikTokLikeCountToActivate { get; private set; }
        [JsonProperty]
        public Text TikTokAllLikesCountToActivate { get; private set; }
        [JsonProperty]
        public Text TikTokFollowCooldown { get; private set; }
        [JsonProperty]
        public Text TikTokShareCooldown { get; private set; }
        [JsonProperty]
        public Text TikTokCoinsMinPrice { get; private set; }
        [JsonProperty]
        public Text TikTokCoinsMaxPrice { get; private set; }

        [JsonProperty]
        public Text TikTokTrigger_TagCost { get; private set; }
        [JsonProperty]
        public Text TikTokTrigger_TagCoins { get; private set; }
        /// <summary>
        /// Typed PluralText rather than Text, so its lang.json entry is read into that type's
        /// shape, not the usual Text shape.
        /// </summary>
        [JsonProperty]
        public PluralText TikTokTrigger_TagLike { get; private set; }
        [JsonProperty]
        public Text TikTokTrigger_TagAllLikes { get; private set; }
        [JsonProperty]
        public Text TikTokTrigger_TagSubscribe { get; private set; }
        [JsonProperty]
        public Text TikTokTrigger_TagFollow { get; private set; }
        [JsonProperty]
        public Text TikTokTrigger_TagShare { get; private set; }
        [JsonProperty]
        public Text TikTokTrigger_TagJoin { get; private set; }


        [JsonProperty]
        public Text GetVideoUrlError { get; private set; }
        [JsonProperty]
        public Text SessionTimeTitle { get; private set; }
        [JsonProperty]
        public Text ViewersAmountTitle { get; private set; }
        [JsonProperty]
        public Text EventsAmountTitle { get; private set; }
        [JsonProperty]
        public Text TransactionsAmountTitle { get; private set; }


        [JsonProperty]
        public Text EventsPowerTextParameterHades { get; private set; }

        [JsonProperty]
        public Text PluginUsedByAnotherProcess { get; private set; }
        [JsonProperty]
        public Text PluginNotFoundSecurityIssue { get; private set; }
        [JsonProperty]
        public Text PluginFileDownloadError { get; private set; }
        [JsonProperty]
        public Text RunChaosConsoleError { get; private set; }
        [JsonProperty]
        public Text ChaosConsoleInvalidFilesError { get; private set; }
        [JsonProperty]
        public Text ChaosConsoleUpdateFail { get; private set; }
        [JsonProperty]
        public Text ChaosPluginBlockDescription { get; private set; }
        [JsonProperty]
        public Text ChaosPluginParameterShowConsole { get; private set; }

        [JsonProperty]
        public Text EldenRingSpawnDifficulty { get; private set; }
        [JsonProperty]
        public Text EldenRingSpawnDifficultyByLevel { get; private set; }
        [JsonProperty]
        public Text EldenRingSpawnDifficultyMax { get; private set; }
        [JsonProperty]
        public Text EldenRingSpawnDifficultyMin { get; private set; }
        [JsonProperty]
        public Text EldenRingPlayerHitpointsReducing { get; private set; }
        [JsonProperty]
        public Text EldenRingPlayerHitpointsReducingAll { get; private set; }
        [JsonProperty]
        public Text EldenRingPlayerHitpointsReducingLast10 { get; private set; }
        [JsonProperty]
        public Text EldenRingPlayerHitpointsReducingDisabled { get; private set; }
        [JsonProperty]
        public Text EldenRingUseOnlyThirdSlot { get; private set; }
        [JsonProperty]
        public Text EldenRingKeepRandomWeaponInHand { get; private set; }
        [JsonProperty]
        public Text EldenRingIgnoreWeaponRequirements { get; private set; }
        [JsonProperty]
        public Text EldenRingBlockLeftHandWeapon { get; private set; }
        [JsonProperty]
        public Text EldenRingBlockRightHandWeapon { get; private set; }
        [JsonProperty]
        public Text EldenRingIsAlertsDisabled { get; private set; }
        [JsonProperty]
        public Text EldenRingEnableOfflineModeError { get; private set; }
        [JsonProperty]
        public Text EldenRingDisableOfflineModeError { get; private set; }
        [JsonProperty]
        public Text EldenRingCheckRunnerError { get; private set; }
        [JsonProperty]
        public Text EldenRingGameIsRunError { get; private set; }


        [JsonProperty]
        public Text ExtraModGreenHellModLoaderText { get; private set; }

        [JsonProperty]
        public Text PlayersTextParameterGreenHell { get; private set; }

        [JsonProperty]
        public Text Hades2SpawnCountDefaultPostfix { get; private set; }
        [JsonProperty]
        public Text Hades2SpawnCountUnstablePostfix { get; private set; }
        [JsonProperty]
        public Text Hades2SpawnPowerTextParameter { get; private set; }
        [JsonProperty]
        public Text Hades2SpawnMaxCountTextParameter { get; private set; }
        [JsonProperty]
        public Text Hades2IsSpawnBalanceEnabledTextParameter  { get; private set; }
        [JsonProperty]
        public Text Hades2IsEliteChanceEnabledTextParameter  { get; private set; }
        [JsonProperty]
        public Text Hades2EliteMaxChanceTextParameter  { get; private set; }


        [JsonProperty]
        public Text ApplySpawnItemsToAllTextParameter { get; private set; }
        [JsonProperty]
        public Text ApplyEffectsToAllTextParameter { get; private set; }
        [JsonProperty]
        public Text ApplyGhostExileEventsToAllTextParameter { get; private set; }

        [JsonProperty]
        public Text TargetPlayer_HytaleParameter { get; private set; }
        [JsonProperty]
        public Text SendNotifyInChat_HytaleParameter { get; private set; }
        [JsonProperty]
        public Text ShowNotify_HytaleParameter { get; private set; }
        [JsonProperty]
        public Text ReduceServerPluginLogs_HytaleParameter { get; private set; }

        [JsonProperty]
        public Text PreviewHytaleInstallBottomDescription { get; private set; }

        [JsonProperty]
        public Text PreviewHytaleDedicatedInstallBottomDescription { get; private set; }
        [JsonProperty]
        public Text CopyTextBlockBtn_HytaleDashboard { get; private set; }
        [JsonProperty]
        public Text CopyTextBlockDescription_HytaleDashboard { get; private set; }
        [JsonProperty]
        public Text CopyTextBlockBottomDescription_HytaleDashboard { get; private set; }
        [JsonProperty]
        public Text CopyTextBlockSessionError_HytaleDashboard { get; private set; }
        [JsonProperty]
        public Text CopyTextBlockSessionFetching_HytaleDashboard { get; private set; }
        [JsonProperty]
        public Text CopyTextBlockSessionNotify_HytaleDashboard { get; private set; }

        [JsonProperty]
        public Text DedicatedServerWsError { get; private set; }

        [JsonProperty]
        public Text ExtraModHytaleDedicatedText { get; private set; }

        [JsonProperty]
        public Text ApplyToAll_ZomboidParameter { get; private set; }

        /// <summary>
        /// Resolves an event's display name for one game. It returns errorResult (empty by default)
        /// for null inputs, a missing map, an unknown key, or an entry whose translation is
        /// Tools.Error. So callers that pass nothing always get an empty string on failure instead
        /// of the error marker.
        /// </summary>
        public string SafeGetGameEvent(string eventID, string currentGame, string errorResult = "")
        {
            // This null check runs before the fake-id test, so when GameEvents is unloaded even
            // the fake id returns errorResult.
            if (GameEvents == null || eventID == null || currentGame == null) return errorResult;

            // The fake id is shared across all games, so it is tested before the game prefix is
            // added. Its text comes from TikTokFakeEventText, not from GameEvents.
            if (GetFakeEventID() == eventID) return TikTokFakeEventText.Trans;

            // Example: currentGame "GTA5" and eventID "Spawn_Tank" build "GTA5_Spawn_Tank", which
            // the next line looks up as "gta5_spawn_tank". Both parts are lowercased together, so
            // callers may pass any casing.
            string fullEventKey = currentGame + "_" + eventID;
            if (GameEvents.TryGetValue(fullEventKey.ToLowerInvariant(), out var text))
            {
                // A stored entry whose translation equals Tools.Error is reported as errorResult,
                // the same as a missing one, so callers cannot tell the two apart.
                return text.Trans == Tools.Error ? errorResult : text.Trans;
            }

            return errorResult;
        }

        /// <summary>
        /// Lists every event of one game as (event id, translation) pairs, in the map's enumeration
        /// order. The "&lt;game&gt;_" prefix is removed by passing its length to SafeSubstring.
        /// Example: "gta5_spawn_tank" under "GTA5" becomes ("spawn_tank", its translation). The
        /// list is rebuilt on each call.
        /// </summary>
        public List<KeyValuePair<string, string>> GetGameEventsTransList(string currentGame)
        {
            // Only the game part is lowercased here; map keys are compared as stored, so keys with
            // capitals in their prefix are left out. The trailing underscore keeps "gta5" from
            // matching a game whose name merely begins with "gta5".
            string game = currentGame.ToLowerInvariant() + "_";

            return
                GameEvents
                 .Where(trans => trans.Key.StartsWith(game))
                 .Select(trans => new KeyValuePair<string, string>(trans.Key.SafeSubstring(game.Length), trans.Value.Trans))
                 .ToList();
        }

        /// <summary>
        /// Like GetGameEventsTransList, but keyed by lowercased event id, each mapped to the
        /// dictionary that GetLowerKeysTrans returns for that entry. ToDictionary throws on
        /// duplicate keys, so two stored keys that differ only in letter case after the prefix
        /// would make this call fail.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetGameEventNames(string currentGame)
        {
            string game = currentGame.ToLowerInvariant() + "_";

            return GameEvents
                 .Where(trans => trans.Key.StartsWith(game))
                 .Select(trans => new KeyValuePair<string, Dictionary<string, string>>(trans.Key.SafeSubstring(game.Length).ToLowerInvariant(), trans.Value.GetLowerKeysTrans()))
                 .ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Reverse lookup from a translated name to its event id. It scans the list from
        /// GetGameEventsTransList and returns the first pair whose translation matches exactly,
        /// case included. Example: passing the translation stored under "gta5_spawn_tank" with game
        /// "GTA5" returns "spawn_tank". Each call rebuilds and scans the whole list for that game.
        /// </summary>
        public string SafeGetGameEventIdByTrans(string trans, string currentGame, string errorResult = "")
        {
            // errorResult is returned only for these null inputs or an unloaded map.
            if (GameEvents == null || trans == null || currentGame == null) return errorResult;

            foreach (var pair in GetGameEventsTransList(currentGame))
            {
                if (trans == pair.Value)
                {
                    return pair.Key;
                }
            }

            // When no translation matches, an empty string is returned whatever errorResult was
            // passed.
            return "";
        }

        /// <summary>
        /// Unlike SafeGetGameParameterText, both parts are lowercased here. Example: ("GTA5",
        /// "Vehicles") looks up "gta5_vehicles". A null argument, a null map or an unknown key
        /// returns Tools.Error.
        /// </summary>
        public string SafeGetGameCategory(string categoryID, string currentGame)
        {
            if (GameCategories == null || categoryID == null || currentGame == null) return Tools.Error;

            string fullCategoryKey = currentGame.ToLowerInvariant() + "_" + categoryID.ToLowerInvariant();
            if (GameCategories.TryGetValue(fullCategoryKey, out var text))
            {
                return text.Trans;
            }

            return Tools.Error;
        }

        /// <summary>
        /// Builds "&lt;game&gt;_&lt;parameterKey&gt;" with no lowercasing, so the key must match
        /// the file's casing exactly. A null parameterKey concatenates as empty: ("gta5", null)
        /// looks up "gta5_". The map check here repeats the one inside SafeGetTextFromDict.
        /// </summary>
        public string SafeGetGameParameterText(string game, string parameterKey)
        {
            if (GameParameters == null || game == null) return Tools.Error;

            return SafeGetGameParameterText(game + "_" + parameterKey);
        }

        /// <summary>
        /// Colour names share the GameParameters map under a "color_" prefix. Example: "red" looks
        /// up "color_red", with an exact-case match.
        /// </summary>
        public string SafeGetColorText(string parameterKey)
        {
            if (GameParameters == null) return Tools.Error;

            return SafeGetGameParameterText("color_" + parameterKey);
        }

        /// <summary>
        /// Direct lookup of an already-built key in GameParameters, with no fallback Text, so
        /// misses give Tools.Error.
        /// </summary>
        public string SafeGetGameParameterText(string parameterKey)
        {
            return SafeGetTextFromDict(GameParameters, parameterKey);
        }

        /// <summary>
        /// Fixed ids for placeholder entries. Only GetFakeEventID is checked in this class, in
        /// SafeGetGameEvent; the random-event and category ids get no special handling here.
        /// </summary>
        public static string GetFakeEventID() => "fake_event_id";
        public static string GetFakeRandomEventID() => "fake_random_event_id";
        public static string GetFakeCategoryID() => "fake_category_id";


        /// <summary>
        /// The static constructor assigns instance on both its success and failure paths before
        /// this getter can run. The locked branch builds a default, empty Lang if the field is
        /// still null. The second null test inside the lock stops two threads that both saw null
        /// from each creating and publishing their own object.
        /// </summary>
        public static Lang Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockerLang)
                    {
                        if (instance == null)
                        {
                            instance = new Lang();
                            HelperLog.LogDebug("Lang instance was null. Use default.");
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Reads the whole changelog file for one JSON language key, found under the data folder's
        /// "changelogs" entry through HelperUpdater.GetAppPath. Any exception, such as a missing
        /// file, is logged and turned into Tools.Error. One language's failure therefore never
        /// stops the static constructor.
        /// </summary>
        private static string GetChangeLogText(string langKey)
        {
            try
            {
                return File.ReadAllText(HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder, "changelogs", langKey));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"GetChangeLogText error: {ex}");
                return Tools.Error;
            }
        }

        /// <summary>
        /// Merges the per-game event files into one map. It may only run after instance is
        /// assigned, which the static constructor does first.
        /// </summary>
        private static void InitGameEventsDict(string path)
        {
            // A fresh map is created before any file is read. If every file is missing or broken,
            // GameEvents ends up empty rather than null, and the SafeGet methods then report
            // misses instead of a missing map.
            instance.GameEvents = new Dictionary<string, Text>();

            // Enum.GetNames returns names in the order of their underlying values, so files are
            // merged in that order. Each game needs a file named exactly lang_<enum name>.json.
            foreach (var gameName in Enum.GetNames(typeof(GameNames)))
            {
                try
                {
                    string filePath = Path.Combine(path, "lang_" + gameName + ".json");
                    // A game without a file is skipped silently; only parse and read errors are
                    // logged.
                    if (!File.Exists(filePath)) continue;

                    Dictionary<string, Text> dict;

                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        // A file holding just the JSON literal null, or nothing at all, makes this
                        // return null. The check below skips such a file without failing.
                        dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Text>>(sr.ReadToEnd());
                    }

                    if (dict != null)
                    {
                        foreach (var item in dict)
                        {
                            // The indexer overwrites instead of throwing, so a key repeated in a
                            // later file replaces the earlier value. Keys are stored exactly as
                            // written, case included.
                            instance.GameEvents[item.Key] = item.Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The try sits inside the loop, so one unreadable or malformed file is logged
                    // and only that game's entries are lost. Entries already merged from earlier
                    // files stay.
                    HelperLog.LogWithConsole($"Lang game events for {gameName} error: {ex}");
                }
            }
        }

        /// <summary>
        /// Loads all game category names from one shared file into GameCategories.
        /// </summary>
        private static void InitGameCategoriesDict(string path)
        {
            try
            {
                string filePath = Path.Combine(path, "lang_game_events_categories.json");

                if (!File.Exists(filePath))
                {
                    HelperLog.LogWithConsole("Can't find game categories translation");
                    // Returning here leaves GameCategories null rather than empty. Both states
                    // make SafeGetGameCategory return Tools.Error.
                    return;
                }

                using (StreamReader sr = new StreamReader(filePath))
                {
                    string text = sr.ReadToEnd();

                    instance.GameCategories = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Text>>(text);
                }

                // A file that deserializes to null, such as the literal null, leaves an empty map
                // instead.
                if (instance.GameCategories == null) instance.GameCategories = new Dictionary<string, Text>();
            }
            catch (Exception ex)
            {
                // On a read or parse error the map is reset to empty. Partial results are not
                // kept, because DeserializeObject either returns a whole map or throws.
                instance.GameCategories = new Dictionary<string, Text>();
                HelperLog.LogWithConsole($"Lang InitGameCategoriesDict error: {ex}");
            }
        }

        /// <summary>
        /// Same pattern as InitGameCategoriesDict, for lang_game_parameters.json: a missing file
        /// leaves GameParameters null, and a null or failed parse leaves it empty.
        /// </summary>
        private static void InitGameParametersDict(string dataFolder)
        {
            try
            {
                string filePath = Path.Combine(dataFolder, "lang_game_parameters.json");

                if (!File.Exists(filePath))
                {
                    // This is the missing-file branch for the game parameters file, even though
                    // the logged message is worded the same as in InitGameCategoriesDict.
                    HelperLog.LogWithConsole("Can't find game categories translation");
                    return;
                }

                using (StreamReader sr = new StreamReader(filePath))
                {
                    string text = sr.ReadToEnd();

                    instance.GameParameters = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Text>>(text);
                }

                if (instance.GameParameters == null) instance.GameParameters = new Dictionary<string, Text>();
            }
            catch (Exception ex)
            {
                instance.GameParameters = new Dictionary<string, Text>();
                HelperLog.LogWithConsole($"Lang InitGameParametersDict error: {ex}");
            }
        }

        public string GetFailExternalModInstallingText(string name, string url) => 
            FailExternalModInstalling.Trans.Replace("%name%", name).Replace("%url%", url);

        /// <summary>
        /// Maps a currency code to its default alert Text: "points" and "channel_points" both give
        /// the points text, "rub" gives the rub text, and anything else, null included, gives the
        /// bits text. Matching is exact and case-sensitive. The result may be null if lang.json
        /// lacks that key.
        /// </summary>
        public static Text GetAlertCurrencyTypeText(string currency)
        {
            return currency switch
            {
                "points" => instance.AlertPointsDefaultText,
                "channel_points" => instance.AlertPointsDefaultText,
                "rub" => instance.AlertRubDefaultText,
                _ => instance.AlertBitsDefaultText,
            };
        }

        /// <summary>
        /// Maps a TikTok trigger name to its alert Text by exact, case-sensitive match on five
        /// names. Any other value, null included, falls to AlertTikTokDefaultText. Like the
        /// currency switch, it reads the static instance field and can return null for a Text
        /// missing from lang.json.
        /// </summary>
        public static Text GetAlertTikTokTriggerTypeText(string trigger)
        {
            return trigger switch
            {
                "sub" => instance.AlertTikTokSubText,
                "follow" => instance.AlertTikTokFollowText,
                "share" => instance.AlertTikTokShareText,
                "gift" => instance.AlertTikTokGiftText,
                "like" => instance.AlertTikTokLikeText,
                _ => instance.AlertTikTokDefaultText,
            };
        }

        /// <summary>
        /// Same load pattern as the game categories, for lang_event_type_categories.json. A missing
        /// file leaves EventTypeCategories null, and a null or failed parse leaves it empty.
        /// </summary>
        private static void InitEventTypeCategoriesDict(string path)
        {
            try
            {
                string filePath = Path.Combine(path, "lang_event_type_categories.json");

                if (!File.Exists(filePath))
                {
                    HelperLog.LogWithConsole("Can't find event type categories translation");
                    return;
                }

                using (StreamReader sr = new StreamReader(filePath))
                {
                    string text = sr.ReadToEnd();

                    instance.EventTypeCategories = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Text>>(text);
                }

                if (instance.EventTypeCategories == null) instance.EventTypeCategories = new Dictionary<string, Text>();
            }
            catch (Exception ex)
            {
                instance.EventTypeCategories = new Dictionary<string, Text>();
                HelperLog.LogWithConsole($"Lang InitEventTypeCategoriesDict error: {ex}");
            }
        }

        /// <summary>
        /// Looks up the category id exactly as given, with no game prefix or lowercasing, so ids
        /// must match the file's keys character for character. A null id, a null map or a miss all
        /// return Tools.Error.
        /// </summary>
        public string SafeGetEventTypeCategoryName(string categoryID)
        {
            if (EventTypeCategories == null || categoryID == null) return Tools.Error;

            if (EventTypeCategories.TryGetValue(categoryID, out var text))
            {
                return text.Trans;
            }

            return Tools.Error;
        }

        /// <summary>
        /// Runs once, before the first use of any static member, so every access to Instance or to
        /// the static helpers sees a loaded or default object. The order matters: ErrorText, then
        /// lang.json, then the four dictionary loads, which all write through instance, then
        /// Changelog.
        /// </summary>
        static Lang()
        {
            // Built before anything can fail, so SafeGetExtraModButtonText always has a non-null
            // ErrorText to return, even when lang.json is missing.
            ErrorText = Text.GenerateTextFrom(Tools.Error);

            string dataFolder = HelperUpdater.GetAppPath(HelperUpdater.NameDataFolder);

            string langPath = Path.Combine(dataFolder, "lang.json");
            
            try
            {
                // A missing or locked lang.json throws here and jumps to the catch. In that case
                // none of the four Init methods run, and GameEvents, GameCategories,
                // GameParameters and EventTypeCategories all stay null.
                using (StreamReader sr = new StreamReader(langPath))
                {
                    // Json.NET creates the object through the public parameterless constructor,
                    // then sets the [JsonProperty] members. currentLang is a private field with no
                    // attribute, so it is left null, and the getter reports "ENGLISH" when the
                    // IsValidLang check rejects that.
                    instance = Newtonsoft.Json.JsonConvert.DeserializeObject<Lang>(sr.ReadToEnd());
                }

                // An empty lang.json, or one holding only null, deserializes to null; a blank
                // object keeps the Init calls below from dereferencing null.
                if (instance == null) instance = new Lang();

                // These four calls need instance already assigned. Each catches its own errors, so
                // one bad file does not stop the loads after it.
                InitGameEventsDict(dataFolder);
                InitGameCategoriesDict(dataFolder);
                InitGameParametersDict(dataFolder);
                InitEventTypeCategoriesDict(dataFolder);
            }
            catch (Exception ex)
            {
                // Only failures that escape the Init methods arrive here, in practice from reading
                // or parsing lang.json. A parse error leaves instance null, so it is replaced with
                // a blank object whose Text members are all null.
                HelperLog.LogWithConsole($"Lang error: {ex}");
                if (instance == null) instance = new Lang();
            }


            // Runs on both paths, so Changelog is always a Text with exactly the keys "EN" and
            // "RU". A language whose changelog file is unreadable maps to Tools.Error.
            instance.Changelog = new Text(new Dictionary<string, string> {
                { "EN", GetChangeLogText("EN") },
                { "RU", GetChangeLogText("RU") },
            });
        }

        /// <summary>
        /// Public so Json.NET can construct the object during deserialization. Built directly, it
        /// leaves every Text and map null, and only the SafeGet methods guard against that.
        /// </summary>
        public Lang() { }

        /// <summary>
        /// The single shared object. It is assigned by the static constructor, with the Instance
        /// getter's locked branch as a further fallback; the static helpers read it directly.
        /// </summary>
        private static Lang instance;
        /// <summary>
        /// Lock used only by the Instance getter's null branch.
        /// </summary>
        private static readonly object lockerLang = new object();
        /// <summary>
        /// Per-object language choice. It has no serialization attribute, so lang.json never sets
        /// it; it is changed only through the CurrentLang setter.
        /// </summary>
        private string currentLang;

        /// <summary>
        /// Shared Text whose content is built from Tools.Error in the static constructor. It is
        /// what SafeGetExtraModButtonText returns on every miss. It is a writable public static
        /// field, so a new assignment changes what those calls return.
        /// </summary>
        public static Text ErrorText;
    }
}
