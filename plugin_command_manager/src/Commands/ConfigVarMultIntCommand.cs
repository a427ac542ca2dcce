/*
 * Parser command that reads an integer config variable, multiplies it by a float radix and returns
 * the truncated integer as a string. The arguments are the variable name, a default value string
 * ("0" if absent) and the radix (1 if absent).
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class ConfigVarMultIntCommand : IParserCommand
    {
        public const string COMMAND_ID = "config_var_mult_int";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true;

        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        protected readonly IEnumerable<string> rawArgs;

        public ConfigVarMultIntCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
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
            var defValue = converter.ReadString(enumerator, "0");
            // Unlike the divide command, a radix of zero is not replaced, so it yields "0".
            var radix = converter.ReadFloat(enumerator, 1);

            var value = CommandManager.commandConfigManager.GetConfigVar(configVarName)?.value ?? defValue;
            var result = converter.ConvertToInt(value) * radix;

            // Example: "10" with radix 1.5 gives 15 and then "15"; with radix 0.25 gives 2.5,
            // truncated to "2".
            return ((int)result).ToString();
        }
    }
}
