/*
 * Parser command that reads an integer config variable, divides it by a radix and returns the
 * truncated integer as a string. The arguments are the variable name, a default value string ("0"
 * if absent) and a float radix (1 if absent).
 */
using System.Collections.Generic;
using utility_plugin;

namespace plugin_command_manager.Commands
{
    public class ConfigVarDivideIntCommand : IParserCommand
    {
        public const string COMMAND_ID = "config_var_divide_int";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => true;

        private readonly utility_plugin.Interfaces.IPluginLogger logger;
        protected readonly IEnumerable<string> rawArgs;

        public ConfigVarDivideIntCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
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
            // The default is always read, even when the variable exists, so the radix is always
            // the third argument.
            var defValue = converter.ReadString(enumerator, "0");
            var radix = converter.ReadFloat(enumerator, 1);

            // A radix of zero is replaced by 1, which leaves the value unchanged.
            if (!Utils.IsNotZeroFloat(radix))
            {
                radix = 1;
            }

            var value = CommandManager.commandConfigManager.GetConfigVar(configVarName)?.value ?? defValue;
            var result = converter.ConvertToInt(value) / radix;

            // The cast truncates toward zero: value 7 with radix 2 gives 3.5 and then "3".
            return ((int)result).ToString();
        }
    }
}
