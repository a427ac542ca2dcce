/*
 * Placeholder for a command that could not be built. It keeps the requested id and an error
 * message for callers, and executing it only marks it completed, with no other effect.
 */
namespace plugin_command_manager.Commands
{
    /// <summary>
    /// Dummy command / null-object pattern for invalid commands
    /// </summary>
    public class InvalidCommand : IInstantCommand
    {
        public bool IsCompleted { get; protected set; }
        public string Id { get; protected set; }
        public string ErrorMessage { get; protected set; }

        public InvalidCommand(string id, string errorMessage)
        {
            Id = id;
            ErrorMessage = errorMessage;
        }

        public void Execute()
        {
            IsCompleted = true;
        }
    }
}
