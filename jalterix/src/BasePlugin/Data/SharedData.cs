/*
 * Gathers command and event identifiers as compile-time string constants, so that senders and
 * receivers match on identical text. C# copies const values into each assembly that uses them at
 * build time, so changing a value means rebuilding those users.
 */
namespace jalterix.BasePlugin.Data
{
    public static class SharedData
    {
        /// <summary>
        /// Two of the TYPE strings begin with the full command id, so prefix matching on the id
        /// would also catch them.
        /// </summary>
        public const string CAPTURE_COMMAND_ID = "notify_capture_window";
        public const string CAPTURE_COMMAND_TYPE_WAIT = "notify_capture_window_wait_focus";
        public const string CAPTURE_COMMAND_TYPE_FIRST = "notify_capture_window_first";
        public const string CAPTURE_COMMAND_TYPE_HIDE_ANIM = "hide_with_animation";

        public const string PAUSE_ALL_EVENTS_COMMAND_ID = "app_pause_all_events";
        public const string PAUSE_ALERT_EVENTS_COMMAND_ID = "app_pause_alert_events";
        public const string PAUSE_MACROS_EVENTS_COMMAND_ID = "app_pause_macros_events";

        public const string RESUME_ALL_EVENTS_COMMAND_ID = "app_resume_all_events";
        public const string RESUME_ALERT_EVENTS_COMMAND_ID = "app_resume_alert_events";
        public const string RESUME_MACROS_EVENTS_COMMAND_ID = "app_resume_macros_events";

        public const string CANCEL_ALL_EVENTS_COMMAND_ID = "app_cancel_all_events";
        public const string CANCEL_ALERT_EVENTS_COMMAND_ID = "app_cancel_alert_events";
        public const string CANCEL_MACROS_EVENTS_COMMAND_ID = "app_cancel_macros_events";

        public const string PLUGIN_MANAGER_COMMAND_ID = "plugin_manager_command";

        public const string CUSTOM_APP_EVENT_ID = "custom_app_event";
        public const string CUSTOM_PLUGIN_EVENT_ID = "custom_plugin_event";
    }
}
