/*
 * Instant command that asks the window capture notify manager to show a notification. Its
 * arguments are a window caption (cut to 24 characters), a notify type and a translation key, and
 * the translation service is passed along. When the notify manager or the translation service is
 * not set, Execute logs a warning and does nothing, and the command still counts as completed.
 */
using System.Collections.Generic;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class NotifyCaptureWindowCommand : IInstantCommand
    {
        public const string COMMAND_ID = "notify_capture_window";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        
        private readonly string windowCaption;
        private readonly string notifyType;
        private readonly string langKey;

        private readonly IPluginLogger logger;

        public NotifyCaptureWindowCommand(IEnumerable<string> args, IPluginLogger logger)
        {
            this.logger = logger;
            var enumerator = args?.GetEnumerator();
            
            // Binding logger.LogWarning as a method group needs a non-null logger here.
            var converter = new CommandArgsConverter(logger.LogWarning);
            windowCaption = converter.ReadString(enumerator, "");
            if (windowCaption != null)
            {
                // Keeps at most the first 24 characters: a 30-character caption is cut to 24, and
                // a shorter one stays whole.
                windowCaption = windowCaption.Substring(0, System.Math.Min(24, windowCaption.Length));
            }

            notifyType = converter.ReadString(enumerator, "");
            langKey = converter.ReadString(enumerator, "");
        }

        public void Execute()
        {
            // Marked completed first, so the early returns below still finish the command.
            IsCompleted = true;

            if (CommandManager.windowCaptureNotifyManager == null)
            {
                logger?.LogWarning($"NotifyCommand, windowCaptureNotifyManager is null ");
                return;
            }

            if (CommandManager.translation == null)
            {
                logger?.LogWarning($"NotifyCommand, translation is null ");
                return;
            }
            
            // The null checks guard windowCaptureNotifyManager and translation before
            // the call goes to windowCaptureNotifyManager.
            CommandManager.windowCaptureNotifyManager.SetActiveNotify(windowCaption, notifyType, langKey, CommandManager.translation);
        }
    }
}
