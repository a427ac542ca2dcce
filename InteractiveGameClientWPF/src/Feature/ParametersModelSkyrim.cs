/*
 * Mod settings read by the nested event generator in GameSettingsModelSkyrim, whose no-parameters
 * branch uses these same static defaults.
 */
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelSkyrim : GameParametersBase
    {
        public static string DefaultEffectsType = "all";
        public static int DefaultMinEventPower = 75;
        public static int DefaultMaxEventPower = 100;
        public static int DefaultAutosaveCostLimit = 0;

        public bool IsSaveOnTriggerEvent { get; set; } = true;
        /// <summary>
        /// With the default of 0, any non-negative or unparsable event cost passes the generator's
        /// check, so such events force a save while IsSaveOnTriggerEvent is true.
        /// </summary>
        public int AutosaveCostLimit { get; set; } = DefaultAutosaveCostLimit;
        public string EventsPower { get; set; } = ComboBoxDifficultyConverter.DefaultDifficultyValue;
        public string EffectsType { get; set; } = DefaultEffectsType;
        public int MinEventPower { get; set; } = DefaultMinEventPower;
        public int MaxEventPower { get; set; } = DefaultMaxEventPower;
    }
}
