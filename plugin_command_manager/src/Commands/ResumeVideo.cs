/*
 * Instant command that resumes video for the given queue type through the socket controller's
 * alert video controller, after logging a debug line.
 */
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class ResumeVideo : IInstantCommand
    {
        public const string COMMAND_ID = "resume_video";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        private readonly IPluginLogger logger;
        private readonly string queueType;

        public ResumeVideo(IPluginLogger logger, string queueType)
        {
            this.logger = logger;
            this.queueType = queueType;
        }

        public void Execute()
        {
            // Set before the call, so the command counts as done even if resuming throws.
            IsCompleted = true;
            logger?.LogDebug(Id + " triggered ResumeVideo for " + queueType);
            SocketController.Instance.AlertController.VideoController.ResumeVideo(queueType);
        }
    }
}
