/*
 * Adds a selected mod version to the base settings, with the same null-to-empty rule.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class Settings : BaseSettings
    {
        private string selectedModVersion;

        public string SelectedModVersion
        {
            get => selectedModVersion ?? string.Empty;
            set => selectedModVersion = value ?? string.Empty;
        }
    }
}
