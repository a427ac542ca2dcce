/*
 * Parser command that reads a config variable as a float number of seconds and returns it as whole
 * milliseconds in a string. The arguments are the variable name and a fallback value, "0" when
 * absent.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class ConfigVarFloatToMsCommand : IParserCommand
    {
        public const string COMMAND_ID = "config_var_float_to_ms";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true;
        
        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        protected readonly IEnumerable<string> rawArgs;

        public ConfigVarFloatToMsCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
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

            var configVarName = converter.ReadString(enumerator);
            var value = CommandManager.commandConfigManager.GetConfigVar(configVarName)?.value ?? converter.ReadString(enumerator, "0");

            // Example: "1.5" gives 1500, and "0.0015" gives 1.5, which the int cast truncates to
            // 1.
            var result = converter.ConvertToFloat(value) * 1000;
            return ((int)result).ToString();
        }
    }
}
