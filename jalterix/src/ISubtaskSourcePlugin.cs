/*
 * Plugin contract that supplies a sequence of prepared subtasks when asked.
 */
using System.Collections.Generic;

namespace jalterix
{
    public interface ISubtaskSourcePlugin : IBasePlugin
    {
        IEnumerable<Subtask> GetPreparedSubtasks();
    }
}
