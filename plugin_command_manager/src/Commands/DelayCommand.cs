/*
 * Waits a number of seconds, counted down by the frame delta passed to OnUpdate, and reports
 * completion once the timer reaches zero or below.
 */
using plugin_command_manager.Commands.Interfaces;
using plugin_command_manager.Commands.Validable;

namespace plugin_command_manager.Commands
{
    public class DelayCommand : ITimerCommand
    {
        public const string COMMAND_ID = "delay";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }
        public float Timer => timer;

        protected float timer;

        public DelayCommand(float timerInSec)
        {
            // Negative input is clamped to zero; a zero timer completes on the first OnUpdate,
            // since any positive dt takes it below zero.
            timer = timerInSec >= 0f ? timerInSec : 0f;
        }

        public void OnUpdate(float dt)
        {
            if (timer < 0f)
            {
                return;
            }

            timer -= dt;
            if (timer <= 0f)
            {
                IsCompleted = true;
            }
        }
    }
}
