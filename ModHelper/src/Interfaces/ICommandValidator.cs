using System.Collections.Generic;

namespace ModHelper.Interfaces
{
    /// <summary>
    /// Lets callers act only on arguments that match an expected shape and ignore the rest.
    /// </summary>
    public interface ICommandValidator
    {
        /// <summary>
        /// Checks command args for validity.
        /// If command is valid - returns true.
        /// If not - returns false.
        /// Usefull if u want to process command args only if they conform to specific template,
        /// otherwise they can be ignored.
        /// For example: process commands if (args[0] == "specific_cmd") { ... } 
        /// </summary>
        bool IsValidCommandArgs(IEnumerable<string> args);
    }
}
