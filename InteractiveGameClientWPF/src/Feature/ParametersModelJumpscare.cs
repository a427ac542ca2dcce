/*
 * Serializable settings for the alert app with snake_case JSON names; the flags default to false,
 * Volume to 50 and SelectedDisplay to 0.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelJumpscare : GameParametersBase
    {
        public const double DEFAULT_VOLUME = 50;
        public const bool DEFAULT_IS_EVENT_ALERTS_DISABLED = false;
        public const bool DEFAULT_IS_FORCE_FRONT_WINDOW_NON_TOPMOST = false;
        public const bool DEFAULT_IS_RUN_WITH_ADMIN_RIGHTS = false;
        
        [JsonProperty("selected_display")] public int SelectedDisplay { get; set; }

        [JsonProperty("volume")] public double Volume { get; set; } = DEFAULT_VOLUME;

        [JsonProperty("is_event_alerts_disabled")]
        public bool IsEventAlertsDisabled { get; set; } = DEFAULT_IS_EVENT_ALERTS_DISABLED;
        
        /// <summary>
        /// Read by GameSettingsViewModelJumpscare after launch to decide whether
        /// AlertWindowPriorityManager runs.
        /// </summary>
        [JsonProperty("is_force_front_window_non_topmost")]
        public bool IsForceFrontWindowNonTopmost { get; set; } = DEFAULT_IS_FORCE_FRONT_WINDOW_NON_TOPMOST;
        
        [JsonProperty("is_run_with_admin_rights")]
        public bool IsRunWithAdminRights { get; set; } = DEFAULT_IS_RUN_WITH_ADMIN_RIGHTS;

        /// <summary>
        /// ShowInTaskbar and ShowWelcomeUI have no initializer, so they default to false.
        /// </summary>
        [JsonProperty("show_in_taskbar")]
        public bool ShowInTaskbar { get; set; }
        
        [JsonProperty("show_welcome_ui")]
        public bool ShowWelcomeUI { get; set; }
    }
}
