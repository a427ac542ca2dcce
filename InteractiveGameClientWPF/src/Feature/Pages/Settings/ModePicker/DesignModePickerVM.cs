/*
 * Fixed English labels and two hard-coded mode entries with the same property names that
 * ModePickerVM exposes.
 */
namespace InteractiveGameClientWPF.Feature.Pages.Settings.ModePicker
{
    public class DesignModePickerVM
    {
        public string WindowTitle => "Select Game Mode";

        public string SelectModeText => "SELECT MODE";

        public string SelectedModeText => "SELECTED MODE";

        public string ReadMoreText => "READ MORE";

        /// <summary>
        /// A new array is built on every read. The first mode has two tags, one with IsNew, and is
        /// marked selected. The second has no tags and long description text.
        /// </summary>
        public GameSettingsModelModes.ModeInfo[] ModesInfo => new[]
        {
            new GameSettingsModelModes.ModeInfo()
            {
                modeId = "test_mode_1",
                DataUI = new GameSettingsModelModes.ModeInfoUI()
                {
                    Name = "TEST 1",
                    Description = $"test description 1",
                    Tags = new GameSettingsModelModes.ModeInfoUI.ModeInfoTag[]
                    {
                        new GameSettingsModelModes.ModeInfoUI.ModeInfoTag(){ Name = "SURVIVAL" },
                        new GameSettingsModelModes.ModeInfoUI.ModeInfoTag(){ Name = "NEW", IsNew = true },
                    },
                    IsSelected = true,
                }
            },
            new GameSettingsModelModes.ModeInfo()
            {
                modeId = "test_mode_2",
                DataUI = new GameSettingsModelModes.ModeInfoUI()
                {
                    Name = "TEST 2",
                    Description = $"test description 2 1111111 erfjekrfh erfgejrllg eljergkjerhgkjerh ekr jgerkg kergerkg j ergjergj erlgj erig lergkj eigwegewkgwe;g kw h wkefhwk f weifhwieuhw ihg wieguh wig",
                }
            },
        };
    }
}
