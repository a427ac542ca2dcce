/*
 * Instant command that queues an event notification. The constructor reads an event id, a user
 * name, an integer cost (default 0) and a translation key into an EventData. Execute hands that
 * data and the translation service to the notify manager, and when either is missing it logs a
 * warning and skips.
 */
using System.Collections.Generic;
using plugin_command_manager.Translation;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class NotifyCommand : IInstantCommand
    {
        public const string COMMAND_ID = "notify";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        
        private readonly EventData data;

        private readonly utility_plugin.Interfaces.IPluginLogger logger;

        public NotifyCommand(IEnumerable<string> args, utility_plugin.Interfaces.IPluginLogger logger)
        {
            this.logger = logger;
            var enumerator = args?.GetEnumerator();

            // Binding logger.LogWarning as a method group needs a non-null logger here.
            var converter = new CommandArgsConverter(logger.LogWarning);
            data = new EventData
            {
                eventId = converter.ReadString(enumerator, ""),
                username = converter.ReadString(enumerator, ""),
                cost = converter.ReadInt(enumerator, 0),
                langKey = converter.ReadString(enumerator, ""),
            };
        }

        public void Execute()
        {
            // Marked completed first, so the early returns below still finish the command.
            IsCompleted = true;

            if (CommandManager.notifyManager == null)
            {
                logger?.LogWarning($"NotifyCommand, notifyManager is null ");
                return;
            }

            if (CommandManager.translation == null)
            {
                logger?.LogWarning($"NotifyCommand, translation is null ");
                return;
            }

            CommandManager.notifyManager.AddNotifyToQueue(data, CommandManager.translation);
        }
    }
}
