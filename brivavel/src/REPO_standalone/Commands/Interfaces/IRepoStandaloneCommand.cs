using ModHelper.Interfaces;

namespace REPO_standalone.Commands.Interfaces
{
    /// <summary>
    /// A command of this mod: InteractiveMod.InitCommands creates and registers every class that
    /// implements it.
    /// </summary>
    public interface IRepoStandaloneCommand : IConsoleCommand
    {
    }
}
