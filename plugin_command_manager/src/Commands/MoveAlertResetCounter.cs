/*
 * Instant command that clears the move-alert effect counter for one animation id, its only
 * argument, which defaults to an empty string. It acts on the static counter owned by
 * MoveAlertResumeCounter, so it undoes what earlier resume and pause commands for that id
 * recorded. With isDebug set, it logs the counter size before the reset.
 */
using plugin_command_manager.Commands.Services;
using System.Collections.Generic;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class MoveAlertResetCounter : IInstantCommand
    {
        public const string COMMAND_ID = "reset_move_alert";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }

        private readonly IPluginLogger logger;
        private readonly bool isDebug;
        private readonly string animationId;
        
        public MoveAlertResetCounter(IEnumerable<string> args, IPluginLogger logger, bool isDebug = false)
        {
            this.logger = logger;
            this.isDebug = isDebug;
            var enumerator = args?.GetEnumerator();

            var converter = new CommandArgsConverter((string s) => { logger?.LogWarning(s); });
            animationId = converter.ReadString(enumerator, "");
        }

        public void Execute()
        {
            IsCompleted = true;
            if (isDebug)
            {
                // Size is read before Reset so the log shows what is being cleared.
                var size = MoveAlertResumeCounter.sharedCounter.GetCounterSize(animationId);
                logger?.LogDebug($"{Id} triggered {nameof(MoveAlertResetCounter)}, reset for {animationId}. Size {size}");
            }
            
            MoveAlertResumeCounter.sharedCounter.Reset(animationId);
        }
    }
}
