/*
 * Instant command that reloads the command config from a path argument (empty when absent) and
 * logs it. The config_var commands that run after it read their values from this reloaded config.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class UpdateCommandConfig : IInstantCommand
    {
        public const string COMMAND_ID = "update_command_config";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        
        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        private readonly string configPath;

        public UpdateCommandConfig(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
        {
            this.logger = logger;
            var enumerator = args?.GetEnumerator();
            
            var converter = CommandArgsConverter.SafeCreateCommandArgsConverter(logger);
            configPath = converter.ReadString(enumerator, "");
        }

        public void Execute()
        {
            IsCompleted = true;
            logger?.Log($"{COMMAND_ID} changes config using {configPath}");
            // Later config variable lookups read from this reloaded manager.
            CommandManager.commandConfigManager.LoadConfig(configPath);
        }
    }
}
