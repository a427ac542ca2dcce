/*
 * Plain settable alert settings with their starting values; nothing here acts on them.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class AlertParameters
    {
        /// <summary>
        /// Static and writable: CommonVoiceAlertText's initializer reads it at each construction,
        /// so a later change affects only instances built afterwards.
        /// </summary>
        public static string CommonVoiceAlertTextDefault = "{default}";

        public bool IsRandomNicknamesEnabled { get; set; } = false;

        public bool IsEnabledCommonSoundAlert { get; set; } = true;

        public string CommonSoundAlertPath { get; set; } = "test path";

        public double CommonSoundAlertVolume { get; set; } = 80;

        public bool IsEnabledCommonVoiceAlert { get; set; } = true;

        public string CommonVoiceAlertText { get; set; } = CommonVoiceAlertTextDefault;

        public double CommonVoiceAlertVolume { get; set; } = 100;

        public string CommonVoiceAlertSelectedVoice { get; set; } = string.Empty;
    }
}
