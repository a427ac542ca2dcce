/*
 * Carries one alert's id and JSON payload and, when executed, passes both to the supplied
 * callback. Just before that call, the payload's duration may be replaced from a command config
 * variable named inside the payload itself, given in seconds or in milliseconds. A missing
 * variable or any error leaves the payload exactly as given.
 */
using jalterix.BasePlugin.Data;
using Newtonsoft.Json;
using System;
using utility_plugin.Interfaces;
using UnitySharedTools.Data;

namespace plugin_command_manager.Commands
{
    /// <summary>
    /// Used as an alert in AlertController.
    /// It's impossible to use index for alert ids, because it will break other commands.
    /// So, this command is introduced for working with ids properly.
    /// </summary>
    public class CustomAlertCommand : IInstantCommand
    {
        public const string COMMAND_ID = "custom_alert";

        public string Id { get; private set; } = COMMAND_ID;
        public bool IsCompleted { get; private set; }

        private readonly IPluginLogger logger;
        private readonly string alertId;
        private readonly string alertData;
        private readonly Action<string, string> onExecute;

        public CustomAlertCommand(IPluginLogger logger, string alertId, string alertData, Action<string, string> onExecute)
        {
            this.logger = logger;
            this.alertId = alertId;
            this.alertData = alertData;
            this.onExecute = onExecute;
        }

        /// <summary>
        /// Returns alertData unchanged unless it names a config variable that exists; only then is
        /// Duration replaced and the object serialized again. The seconds name is checked first, so
        /// the milliseconds name is used only when the seconds name is empty.
        /// </summary>
        private string ApplyConfigToAlert(string alertData)
        {
            // config override
            try
            {
                var alertDataJson = JsonConvert.DeserializeObject<AlertData>(alertData);
                if (!string.IsNullOrEmpty(alertDataJson.DurationConfigVarInSec))
                {
                    // converted config value is in seconds - have to convert it to ms
                    var durationConfig = CommandManager.commandConfigManager.GetConfigVar(alertDataJson.DurationConfigVarInSec);
                    if (durationConfig == null)
                    {
                        return alertData;
                    }

                    var argConv = CommandArgsConverter.SafeCreateCommandArgsConverter(logger);
                    // Example: a config value of 2.5 gives 2500; the int cast truncates, so 0.0015
                    // seconds gives 1.
                    alertDataJson.Duration = (int)(argConv.ConvertToFloat(durationConfig.value) * 1000f);
                    return JsonConvert.SerializeObject(alertDataJson);
                }
                else if (!string.IsNullOrEmpty(alertDataJson.DurationConfigVarInMs))
                {
                    var durationConfig = CommandManager.commandConfigManager.GetConfigVar(alertDataJson.DurationConfigVarInMs);
                    if (durationConfig == null)
                    {
                        return alertData;
                    }

                    var argConv = CommandArgsConverter.SafeCreateCommandArgsConverter(logger);
                    alertDataJson.Duration = argConv.ConvertToInt(durationConfig.value);
                    return JsonConvert.SerializeObject(alertDataJson);
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON or a failing conversion ends up here, and the original payload is
                // then returned below.
                logger?.LogError($"CustomAlertCommand->ApplyConfigToAlert unexpected error: {ex}");
            }

            return alertData;
        }

        public void Execute()
        {
            // Marked completed before the callback, so the command counts as done even if the
            // callback throws. The config is read now, at execution, not at construction.
            IsCompleted = true;
            onExecute?.Invoke(alertId, ApplyConfigToAlert(alertData));
        }
    }
}
