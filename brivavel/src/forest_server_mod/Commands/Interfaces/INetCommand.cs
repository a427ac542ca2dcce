/*
 * Contract for commands invoked over the network: a string identifier plus an execute method that
 * receives a version and an argument list.
 */
using System.Collections.Generic;

namespace forest_server_mod.Commands.Interfaces
{
    public interface INetCommand
    {
        string Id { get; }

        void Execute(string version, IEnumerable<string> args);
    }
}
