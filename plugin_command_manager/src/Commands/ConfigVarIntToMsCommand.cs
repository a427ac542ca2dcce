/*
 * Parser command that reads a config variable as an integer number of seconds and returns that
 * number times 1000, as milliseconds in a string. The arguments are the variable name and a
 * fallback value, "0" when absent.
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class ConfigVarIntToMsCommand : IParserCommand
    {
        public const string COMMAND_ID = "config_var_int_to_ms";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true;

        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        protected readonly IEnumerable<string> rawArgs;

        public ConfigVarIntToMsCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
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
            // Example: "3" gives "3000".
            var result = converter.ConvertToInt(value) * 1000;
            return result.ToString();
        }
    }
}
