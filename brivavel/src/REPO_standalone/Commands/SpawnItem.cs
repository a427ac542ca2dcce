using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Wrappers;
using System.Collections.Generic;
using UnityEngine;

namespace REPO_standalone.Commands
{
    class SpawnItem : IRepoStandaloneCommand, IConsoleCommand, INetworkCommand
    {
        public string Id => "spawn_item";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            return Execute(args, GameUtils.LocalPlayer);
        }

        /// <summary>
        /// Arguments in order: item name (may contain spaces), distance and lateral angle of the
        /// spawn point relative to the target player's facing.
        /// </summary>
        public bool Execute(IEnumerable<string> args, PlayerAvatar targetPlayer)
        {
            CommandArgsReaderWrapper a = new(args);
            string item = a.ReadSpacedString();

            float length = a.ReadFloat(),
                latAngle = a.ReadFloat();

            Transform pTransform = targetPlayer.transform;
            // The spawn point is the player's forward point plus an offset built from the distance
            // and angle. The item spawns with no rotation.
            Vector3 pos = GameUtils.GetPlayerForward(pTransform) + GameUtils.GetForwardOffset(pTransform, length, latAngle);
            var go = GameUtils.SpawnItem(item, pos, Quaternion.identity);
            GameUtils.ChargeItem(go, 0f);
            GameUtils.RegisterItemInGame(item);

            return true;
        }
    }
}
