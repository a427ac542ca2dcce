using RoR2;

namespace ror2_interactive_mod
{
    /// <summary>
    /// A command that InteractiveMod runs for an event: Id is the first word of the command's text in
    /// commands.data, and Execute gets the words after it with the target player as sender.
    /// </summary>
    public interface ICommandExecutor
    {
        string Id { get; }

        void Execute(ConCommandArgs args);
    }
}
