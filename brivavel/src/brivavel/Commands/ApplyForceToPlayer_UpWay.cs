/*
 * Pushes the current player along their up direction. It reads two force magnitudes and an integer
 * multiplier in that order, scales the up vector by each magnitude, and passes both vectors to
 * GameUtils.ApplyForceToPlayer. The literals are the fallbacks given to the reader.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using brivavel.Services;
using UnityEngine;

namespace brivavel.Commands
{
    class ApplyForceToPlayer_UpWay : IInternalStandaloneCommand
    {
        public string Id => "apply_force_to_player_up";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            float upwardsMagnitude = reader.ReadFloat(5000f);
            float downwardsMagnitude = reader.ReadFloat(25000f);
            int multiplier = reader.ReadInt(1);

            // With multiplier 1 the forces are up*5000 and up*25000. A multiplier of -1 makes both
            // push downward, and 2 doubles both.
            var wayDir = GameUtils.GetLocalPlayerUpWay() * multiplier;
            var upForce = wayDir * upwardsMagnitude;
            var downForce = wayDir * downwardsMagnitude;

            var player = GameUtils.GetCurrentPlayer();
            GameUtils.ApplyForceToPlayer(player, in upForce, in downForce);

            return true;
        }
    }
}
