/*
 * Hands out the same command text a fixed number of times. Each GetGroup call returns the text and
 * uses up one run, and the command is completed once no runs remain.
 */
using plugin_command_manager.Commands.Interfaces;
using plugin_command_manager.Commands.Validable;

namespace plugin_command_manager.Commands
{
    public class RepeatCommand : IIterationGroupCommand
    {
        public const string COMMAND_ID = "repeat";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted => remainingRunAmount <= 0;

        protected string commandText;
        protected int remainingRunAmount;

        public RepeatCommand(string commandText, int remainingRunAmount)
        {
            this.commandText = commandText;
            // Zero or negative counts become 0, so the command is already completed and GetGroup
            // returns an empty string. Example: a count of 2 gives the text twice, then an empty
            // string.
            this.remainingRunAmount = remainingRunAmount > 0 ? remainingRunAmount : 0;
        }

        public string GetGroup()
        {
            if (remainingRunAmount > 0)
            {
                remainingRunAmount--;
                return commandText;
            }

            return "";
        }

        public int RemainingRunAmount => remainingRunAmount;
    }
}
