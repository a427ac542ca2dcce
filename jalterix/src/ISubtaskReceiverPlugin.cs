/*
 * Plugin contract that takes a source id with a sequence of subtasks.
 */
using System.Collections.Generic;

namespace jalterix
{
    public interface ISubtaskReceiverPlugin : IBasePlugin
    {
        void ProcessSubtasks(string sourceId, IEnumerable<Subtask> tasks);
    }
}
