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

namespace InteractiveGTA5.Events
{
    using ModHelper.Interfaces;

    /// <summary>
    /// A story-mode console command; InitCommands creates and registers every class that
    /// implements it.
    /// </summary>
    public interface IStoryModeConsoleCommand : IConsoleCommand
    {
    }

    /// <summary>
    /// A story-mode command that also takes the event's data (the viewer's name).
    /// </summary>
    public interface IStoryModeConsoleCommandWithData : IStoryModeConsoleCommand, IConsoleCommandWithData
    {
    }
}

// Named by `using` in several event files; holds nothing.
namespace InteractiveGTA5.Mod
{
}
