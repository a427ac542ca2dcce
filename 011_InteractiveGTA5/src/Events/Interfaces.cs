namespace InteractiveGTA5.Events
{
    using ModHelper.Interfaces;

    /// <summary>
    /// Marks commands which can be ended before
    /// timer end.
    /// </summary>
    public interface IForceEnd : IStoryModeConsoleCommand, IConsoleCommand
    {
        /// <summary>
        /// Is event active.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Method for finishing the event
        /// immediately.
        /// </summary>
        void ForceEnd();
    }


    /// <summary>
    /// Mark commands which have duration.
    /// </summary>
    public interface IDuration : IStoryModeConsoleCommand, IConsoleCommand
    {
        /// <summary>
        /// Return duration in sec.
        /// </summary>
        float DurationInSec { get; }

    }
}
