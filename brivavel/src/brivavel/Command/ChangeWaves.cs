/*
 * Console command with the id change_waves; Execute gets an argument enumerator and the shared
 * argument reader, then returns true without reading any arguments or changing game state.
 */
using brivavel.Helper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class ChangeWaves : IConsoleCommand
    {
        public string Id => "change_waves";

        public bool Execute(IEnumerable<string> args)
        {
            var argEnu = args?.GetEnumerator();
            var reader = CommandArgsReaderFactory.Reader;
            // Returns true whatever arguments are passed, so the command is always reported as
            // handled.
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void AddWaves(float speed, Vector3 rotation)
        {
            
        }
    }
}
