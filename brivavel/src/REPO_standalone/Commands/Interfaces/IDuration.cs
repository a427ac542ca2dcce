/*
 * Interfaces for commands that run over time: one exposes a duration, the other an active flag and
 * early stop.
 */
using ModHelper.Interfaces;

namespace REPO_standalone.Commands.Interfaces
{
    public interface IDuration : IRepoStandaloneCommand, IConsoleCommand
    {
        float DurationInSec { get; }
    }

    public interface IForceEnd : IRepoStandaloneCommand, IConsoleCommand
    {
        bool IsActive { get; }
        void ForceEnd();
    }
}
