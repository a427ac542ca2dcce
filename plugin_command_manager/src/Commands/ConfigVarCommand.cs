/*
 * Parser command that turns its arguments into a string. The first argument is a config variable
 * key, and the result is that variable's value from the shared command config manager. When the
 * variable is not found, the second argument is used, or an empty string when it is absent.
 * GetCommandParameterWithCustomArgs lets the same lookup run on other arguments.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class ConfigVarCommand : IParserCommand
    {
        public const string COMMAND_ID = "config_var";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true;

        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        protected readonly IEnumerable<string> rawArgs;

        public ConfigVarCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
        {
            this.logger = logger;
            rawArgs = args;
        }

        public string GetCommandParameter()
        {
            return GetCommandParameterWithCustomArgs(rawArgs);
        }

        public string GetCommandParameterWithCustomArgs(IEnumerable<string> args)
        {
            var converter = CommandArgsConverter.SafeCreateCommandArgsConverter(logger);
            var enumerator = args?.GetEnumerator();
            
            var configVarKey = converter.ReadString(enumerator);
            
            // The fallback argument is read only when the variable is missing, since the
            // null-coalescing operator skips the right side otherwise.
            return CommandManager.commandConfigManager.GetConfigVar(configVarKey)?.value ?? converter.ReadString(enumerator, "");
        }
    }
}
