/*
 * Reads three floats as X, Y and Z, each defaulting to 0, and applies that vector as a force to
 * the local player through GameUtils. With no arguments the force is the zero vector.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using UnityEngine;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class ApplyForceToPlayer : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "apply_force_to_player";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);

            var x = reader.ReadFloat(0);
            var y = reader.ReadFloat(0);
            var z = reader.ReadFloat(0);

            var force = new Vector3(x, y, z);
            GameUtils.ApplyForceToLocalPlayer(in force);
            return true;
        }
    }
}
