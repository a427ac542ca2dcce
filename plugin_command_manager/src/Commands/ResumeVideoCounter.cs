/*
 * Resumes, pauses or resets video for a queue type by way of a static EffectCounterManager that
 * every instance shares. A reset clears that queue's entry in it. Otherwise the trigger source and
 * resume flag are passed to it, and its returned status decides whether the video controller
 * resumes or pauses the queue.
 */
using plugin_command_manager.Commands.Services;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class ResumeVideoCounter : IInstantCommand
    {
        public const string COMMAND_ID = "resume_video_counter";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        private readonly IPluginLogger logger;

        private readonly string queueType;
        private readonly string triggerSource;
        private readonly bool isResume;
        private readonly bool isReset;
        private readonly bool isDebug;
        /// <summary>
        /// Static, so state recorded by one command is seen by every later command of this type.
        /// </summary>
        internal static readonly EffectCounterManager sharedCounter = new EffectCounterManager();

        public ResumeVideoCounter(IPluginLogger logger, string action, string queueType, string triggerSource, bool isDebug)
        {
            this.queueType = queueType;
            this.triggerSource = triggerSource;
            this.logger = logger;
            this.isDebug = isDebug;

            // Action is matched case-insensitively and must not be null. Any value other than
            // resume or reset leaves both flags false and is handled as a pause request.
            switch (action.ToLowerInvariant())
            {
                case "resume":
                    isResume = true;
                    break;
                case "reset":
                    isReset = true;
                    break;
            }
        }

        public void Execute()
        {
            IsCompleted = true;

            if (isReset)
            {
                if (isDebug)
                {
                    // The size is read before the reset, so the log shows the state being cleared.
                    var size = sharedCounter.GetCounterSize(queueType);
                    logger?.LogDebug($"{Id} triggered ResumeVideoCounter, reset for {queueType}. Size {size}");
                }

                sharedCounter.Reset(queueType);
                return;
            }

            if (sharedCounter.SetAndGetStatus(queueType, triggerSource, isResume))
            {
                SocketController.Instance.AlertController.VideoController.ResumeVideo(queueType);
            }
            else
            {
                SocketController.Instance.AlertController.VideoController.PauseVideo(queueType);
            }

            if (isDebug)
            {
                var size = sharedCounter.GetCounterSize(queueType);
                logger?.LogDebug($"{Id} triggered ResumeVideoCounter, isResume {isResume}, isReset {isReset} for {queueType}. Size {size}");
            }
        }
    }
}
