/*
 * Instant command that pauses sound for the given queue type through the socket controller's alert
 * sound controller, after logging a debug line.
 */
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class PauseSound : IInstantCommand
    {
        public const string COMMAND_ID = "pause_sound";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        private readonly IPluginLogger logger;
        private readonly string queueType;

        public PauseSound(IPluginLogger logger, string queueType)
        {
            this.logger = logger;
            this.queueType = queueType;
        }

        public void Execute()
        {
            // Set before the call, so the command counts as done even if pausing throws.
            IsCompleted = true;
            logger?.LogDebug(Id + " triggered PauseSound for " + queueType);
            SocketController.Instance.AlertController.SoundController.PauseSound(queueType);
        }
    }
}
