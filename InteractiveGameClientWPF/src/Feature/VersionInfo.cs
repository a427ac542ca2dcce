/*
 * Describes one selectable mod version: its id and mod file suffix, the text shown for it, and
 * dashboard and install page texts from Lang. It also holds flags that hide menus, buttons and
 * blocks, or change how the version is installed and launched.
 */
using System;
using System.Collections.Generic;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature
{
    public class VersionInfo
    {
        public string VersionId { get; set; } = "";
        public string ModFileSuffix { get; set; } = "";

        private string displayedText = "";

        /// <summary>
        /// A set generator takes priority over the stored text, and a generator that returns null
        /// falls back to it. While a generator returns non-null, the setter has no visible effect.
        /// </summary>
        public string DisplayedText
        {
            get => DisplayedTextGenerator?.Invoke() ?? displayedText;
            set => displayedText = value;
        }
        public Func<string> DisplayedTextGenerator { get; set; }

        /// <summary>
        /// These default texts are read from Lang.Instance when each object is created.
        /// </summary>
        public Text ModLinkOnDashboardButtonText { get; set; } = Lang.Instance.PreviewOpenModLinkBtn;
        public Text ModLinkOnDashboardDescriptionText { get; set; } = Lang.Instance.PreviewOpenModLinkDescription;
        public Text OpenInstallPageOnDashboardButtonText { get; set; } = Lang.Instance.PreviewOpenInstallPageBtn;
        public Text OpenInstallPageOnDashboardDescriptionText { get; set; } = Lang.Instance.PreviewOpenInstallPageDescription;

        /// <summary>
        /// When true, GameSettingsModelVersionListValidateExe accepts an install once its base
        /// check passes, skipping the executable check.
        /// </summary>
        public bool IsAlwaysInstalled { get; set; }

        public bool HideInstallingPath { get; set; }
        public bool HideInstallingButton { get; set; }
        public bool ShowModLinkOnDashboard { get; set; }
        public string ModLinkOnDashboard { get; set; }
        public bool ShowOpenInstallPageOnDashboard { get; set; }
        public Text OpenInstallPageOnDashboardBottomDescriptionText { get; set; }
        public bool ShowOpenGuideOnInstallingPage { get; set; }
        public bool ForceHideSessionButton { get; set; }
        public bool ForceHideTestEventsMenu { get; set; }
        public bool ForceHidePricesMenu { get; set; }
        public bool ForceHideConfigMenu { get; set; }
        public bool ForceHideParametersMenu { get; set; }
        public bool ForceHideInstallMenu { get; set; }
        public bool ForceHidePreviewShortcutsBlock { get; set; }

        public bool IsRunnable { get; set; }

        public List<BaseModExtraInstallButtonVM> ExtraMods { get; set; } = new List<BaseModExtraInstallButtonVM>();
        public Text? ExtraModsCustomText { get; set; }
        public List<string> SystemInstallingNames { get; set; } = new List<string>();
        public bool UseLangPostfixInModFileName { get; set; }
        public bool ShowOpenModFolderBlock { get; set; }
        /// <summary>
        /// Passed to the launcher manager by GameSettingsModelVersionListValidateExe.RunGame.
        /// </summary>
        public bool ForceSteamLauncher { get; set; }

        /// <summary>
        /// DisplayedText goes through the generator when one is set, so the result can differ
        /// between calls.
        /// </summary>
        public override string ToString()
        {
            return $"id {VersionId}, suffix {ModFileSuffix}, name {DisplayedText}";
        }
    }
}
