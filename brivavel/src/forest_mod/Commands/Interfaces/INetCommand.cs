/*
 * Contract for an Id-keyed command run with a version string and arguments.
 */
using System.Collections.Generic;

namespace forest_mod.Commands.Interfaces
{
    public interface INetCommand
    {
        string Id { get; }
        void NetExecute(string version, IEnumerable<string> args);
    }
}
