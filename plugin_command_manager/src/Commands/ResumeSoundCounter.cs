/*
 * Instant command that resets, resumes or pauses a sound queue through a static effect counter
 * shared by all instances. The action string picks the mode, and the counter's answer decides
 * whether SoundController resumes or pauses the queue type. With isDebug set it logs the counter
 * size.
 */
using plugin_command_manager.Commands.Services;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
	public class ResumeSoundCounter : IInstantCommand
	{
		public const string COMMAND_ID = "resume_sound_counter";

		public string Id { get; protected set; } = COMMAND_ID;

		public bool IsCompleted { get; protected set; }

		/// <summary>
		/// Separate from the move-alert counter, so sound and animation requests are tracked apart.
		/// </summary>
		internal static readonly EffectCounterManager sharedCounter = new EffectCounterManager();


		private readonly IPluginLogger logger;
		private readonly string queueType;
		private readonly string triggerSource;
		private readonly bool isResume;
		private readonly bool isReset;
		private readonly bool isDebug;

		public ResumeSoundCounter(IPluginLogger logger, string action, string queueType, string triggerSource, bool isDebug)
		{
			this.queueType = queueType;
			this.triggerSource = triggerSource;
			this.logger = logger;
			this.isDebug = isDebug;
			
			// Matched without regard to case; any other action leaves both flags false, which
			// Execute treats as a pause request; action must be non-null.
			switch (action.ToLowerInvariant())
			{
				case "reset":
					isReset = true;
					break;
				case "resume":
					isResume = true;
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
					var size = sharedCounter.GetCounterSize(queueType);
					logger?.LogDebug($"{Id} triggered {nameof(ResumeSoundCounter)}, reset {isReset} for {queueType}. Size {size}");
				}
				
				// Reset clears the counter and returns without resuming or pausing the sound.
				sharedCounter.Reset(queueType);
				return;
			}

			// Returns whether the sound should play once this request is counted; that answer, not
			// isResume alone, picks resume or pause.
			var isStartingSound = sharedCounter.SetAndGetStatus(queueType, triggerSource, isResume);

			if (isStartingSound)
			{
				SocketController.Instance.AlertController.SoundController.ResumeSound(queueType);
			}
			else
			{
				SocketController.Instance.AlertController.SoundController.PauseSound(queueType);
			}

			if (isDebug)
			{
				var size = sharedCounter.GetCounterSize(queueType);
				logger?.LogDebug($"{Id} triggered {nameof(ResumeSoundCounter)}, isResume {isResume}, isReset {isReset} for {queueType}. Size {size}");
			}
		}
	}
}
