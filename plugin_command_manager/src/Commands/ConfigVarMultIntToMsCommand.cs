/*
 * Parser command that reads an integer config variable, scales it by a float radix and converts
 * the product to milliseconds, returned as a string. The arguments are the variable name, a
 * default value string ("0" if absent) and the radix (1 if absent).
 */
using System.Collections.Generic;

namespace plugin_command_manager.Commands
{
    public class ConfigVarMultIntToMsCommand : IParserCommand
    {
        public const string COMMAND_ID = "config_var_mult_int_to_ms";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true;

        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        protected readonly IEnumerable<string> rawArgs;

        public ConfigVarMultIntToMsCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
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
            var radix = converter.ReadFloat(enumerator, 1);

            var value = CommandManager.commandConfigManager.GetConfigVar(configVarName)?.value ?? defValue;
            // Example: "4" with radix 0.5 gives 2, times 1000 is 2000, so "2000"; the fraction is
            // cut only after the multiply by 1000.
            var result = converter.ConvertToInt(value) * radix * 1000;

            return ((int)result).ToString();
        }
    }

}
