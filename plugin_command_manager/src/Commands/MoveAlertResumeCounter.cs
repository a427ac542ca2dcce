/*
 * Instant command that records a resume or pause request for one animation id and switches the
 * matching frame task on or off. The arguments are the animation id, a trigger source and a resume
 * flag that defaults to false. The counter is static, so every instance, and
 * MoveAlertResetCounter, share one state per id.
 */
using plugin_command_manager.Commands.Services;
using System.Collections.Generic;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class MoveAlertResumeCounter : IInstantCommand
    {
        /// <summary>
        /// One counter for all move-alert commands; it is kept separate from the sound counter in
        /// ResumeSoundCounter.
        /// </summary>
        internal static readonly EffectCounterManager sharedCounter = new EffectCounterManager();
        
        public const string COMMAND_ID = "resume_move_alert";

        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        
        private readonly string animationId;
        private readonly string triggerSource;
        private readonly bool isResume;

        public MoveAlertResumeCounter(IEnumerable<string> args,  IPluginLogger logger)
        {
            var enumerator = args?.GetEnumerator();

            var converter = new CommandArgsConverter((string s) => {logger?.LogWarning(s);});
            animationId = converter.ReadString(enumerator, "");
            triggerSource = converter.ReadString(enumerator, "");
            isResume = converter.ReadBool(enumerator, false);
        }

        public void Execute()
        {
            IsCompleted = true;
            // The counter returns whether the animation should run after this request, and that
            // result becomes the task's active state.
            var isRun = sharedCounter.SetAndGetStatus(animationId, triggerSource, isResume);
            CommandManager.FrameCommandTaskManager.SetTaskActiveState(MoveAlertCounter.GetTaskId(animationId), isRun);
        }
    }
}
