/*
 * Command contracts: each command has an Id and a completion flag, and the subinterfaces add
 * grouping, immediate execution, a remaining run count, parameter text and per-tick updates.
 */
namespace plugin_command_manager.Commands
{
    using System.Collections.Generic;

    public interface ICommand
    {
        string Id { get; }

        bool IsCompleted { get; }
    }

    public interface IGroupCommand : ICommand
    {
        string GetGroup();
    }

    public interface IInstantCommand : ICommand
    {
        void Execute();
    }

    /// <summary>
    /// This extends IInstantCommand, so an implementer must supply both the parameterless Execute
    /// and this overload.
    /// </summary>
    public interface IInstantCommandWithEventId : IInstantCommand, ICommand
    {
        void Execute(string eventId);
    }

    public interface IIterationGroupCommand : IGroupCommand, ICommand
    {
        int RemainingRunAmount { get; }
    }

    public interface IParserCommand : ICommand
    {
        string GetCommandParameter();
        string GetCommandParameterWithCustomArgs(IEnumerable<string> args);
    }

    public interface ITimerCommand : ICommand
    {
        void OnUpdate(float dt);
    }
}
