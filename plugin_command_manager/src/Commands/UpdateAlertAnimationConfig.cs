/*
 * Instant command that turns alert animations on or off in the shared plugin config, using one
 * bool argument (true when absent), and logs the new value.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class UpdateAlertAnimationConfig : IInstantCommand
    {
        public const string COMMAND_ID = "update_alert_animation_config";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }

        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        private readonly bool isEnabled;

        public UpdateAlertAnimationConfig(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
        {
            this.logger = logger;
            var enumerator = args?.GetEnumerator();

            var converter = CommandArgsConverter.SafeCreateCommandArgsConverter(logger);
            // Read once at construction, so each execution writes the same value.
            isEnabled = converter.ReadBool(enumerator, true);
        }

        public void Execute()
        {
            IsCompleted = true;
            Utils.pluginConfigInstance.isEnabledAlertAnimation = isEnabled;
            logger?.Log($"{COMMAND_ID} changes config to {isEnabled}");
        }
    }
}
