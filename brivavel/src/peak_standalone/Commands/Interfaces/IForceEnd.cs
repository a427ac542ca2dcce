/*
 * Timed commands that report whether they are running and can be stopped early.
 */
using ModHelper.Interfaces;

namespace peak_standalone.Commands.Interfaces
{
    public interface IForceEnd : IInternalStandaloneCommand, IConsoleCommand
    {
        bool IsActive { get; }

        void ForceEnd();
    }
}
