/*
 * Spawns networked "BugfixOnYou" objects and attaches each one to the local character by its
 * Photon view ID. The count comes from the first argument and defaults to 1; a count of zero or
 * less spawns none.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;
using Photon.Pun;
using UnityEngine;
using peak_standalone;

namespace peak_standalone.Commands
{
    internal class AddTick : SyncLocalCommand, IInternalStandaloneCommand
    {
        public string Id => "add_tick";

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var tickCount = reader.ReadInt(1);

            // The view ID is read once before the loop, so every spawned object attaches to the
            // same character.
            var characterViewId = Character.localCharacter.photonView.ViewID;
            for (int i = 0; i < tickCount; i++)
            {
                // Each object is spawned at the world origin with no rotation, then handed the
                // view ID through AttachBug.
                var tick = PhotonNetwork
                    .Instantiate("BugfixOnYou", Vector3.zero, Quaternion.identity, 0)
                    .GetComponent<Bugfix>();
                tick.AttachBug(characterViewId);
            }
            return true;
        }
    }
}
