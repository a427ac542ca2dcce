/*
 * Holds per-game install and preset choices: the install path, the mode id and three selected
 * preset names. Each string's getter and setter both turn null into an empty string, so readers
 * never see null even before a value is set. The two file lists track installed and backed-up file
 * paths and start out empty.
 */
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Feature
{
    public class BaseSettings
    {
        private string installPath;
        private string selectedModeId;
        private string selectedCostsPreset;
        private string selectedEventTypePreset;
        private string selectedTikTokTriggersPreset;

        public string InstallPath
        {
            get => installPath ?? string.Empty;
            set => installPath = value ?? string.Empty;
        }

        public string SelectedCostsPreset
        {
            get => selectedCostsPreset ?? string.Empty;
            set => selectedCostsPreset = value ?? string.Empty;
        }

        public string SelectedEventTypePreset
        {
            get => selectedEventTypePreset ?? string.Empty;
            set => selectedEventTypePreset = value ?? string.Empty;
        }

        public string SelectedTikTokTriggersPreset
        {
            get => selectedTikTokTriggersPreset ?? string.Empty;
            set => selectedTikTokTriggersPreset = value ?? string.Empty;
        }

        public string SelectedModeId
        {
            get => selectedModeId ?? string.Empty;
            set => selectedModeId = value ?? string.Empty;
        }

        /// <summary>
        /// Unlike the string properties, these list setters accept null as given.
        /// </summary>
        public List<string> InstalledFilesPath { get; set; } = new List<string>();
        public List<string> BackupedFilesPath { get; set; } = new List<string>();
    }
}
