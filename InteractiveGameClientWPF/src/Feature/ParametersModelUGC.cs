/*
 * Stores the ugc game's settings under snake_case JSON keys. A property with an initializer keeps
 * that default when its key is absent from the JSON. The rest start at zero, false or null.
 */
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelUGC : GameParametersBase
    {
        public const double DEFAULT_VOLUME = 50d;
        public const bool DEFAULT_IS_ENABLED_ALERT_ANIMATION = true;
        public const bool DEFAULT_IS_ENABLED_APP_STOP_ALERTS_HOTKEY = true;
        /// <summary>
        /// These false defaults equal the bool default, which is the value the matching properties
        /// below start with, since they have no initializer.
        /// </summary>
        public const bool DEFAULT_IS_RUN_WITH_ADMIN_RIGHTS = false;
        public const bool DEFAULT_IS_EVENT_ALERTS_DISABLED = false;
        public const bool DEFAULT_IS_CAPTURE_WINDOW_DISABLED = false;
        public const string DEFAULT_CAPTURE_NOTIFY_MODE = "all";
        public const bool DEFAULT_IS_FORCE_FRONT_WINDOW_NON_TOPMOST = false;

        /// <summary>
        /// Starts at 0 when the key is absent.
        /// </summary>
        [JsonProperty("selected_display")]
        public int SelectedDisplay { get; set; }

        [JsonProperty("volume")]
        public double Volume { get; set; } = DEFAULT_VOLUME;

        [JsonProperty("is_enabled_alert_animation")]
        public bool IsEnabledAlertAnimation { get; set; } = DEFAULT_IS_ENABLED_ALERT_ANIMATION;

        [JsonProperty("is_enabled_app_stop_alerts_hotkey")]
        public bool IsEnabledAppStopAlertsHotkey { get; set; } = DEFAULT_IS_ENABLED_APP_STOP_ALERTS_HOTKEY;

        [JsonProperty("is_event_alerts_disabled")]
        public bool IsEventAlertsDisabled { get; set; }

        [JsonProperty("is_capture_window_disabled")]
        public bool IsCaptureWindowDisabled { get; set; }

        /// <summary>
        /// Read together with IsCaptureWindowDisabled to decide whether the priority manager runs
        /// or the window is forced topmost.
        /// </summary>
        [JsonProperty("is_force_front_window_non_topmost")]
        public bool IsForceFrontWindowNonTopmost { get; set; }

        [JsonProperty("is_run_with_admin_rights")]
        public bool IsRunWithAdminRights { get; set; }

        [JsonProperty("show_in_taskbar")]
        public bool ShowInTaskbar { get; set; }

        [JsonProperty("show_welcome_ui")]
        public bool ShowWelcomeUI { get; set; }

        [JsonProperty("capture_notify_mode")]
        public string CaptureNotifyMode { get; set; } = DEFAULT_CAPTURE_NOTIFY_MODE;
    }
}
