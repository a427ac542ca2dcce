/*
 * Kills every non-player character by dealing huge damage and showing a ghost-death effect at each
 * victim, either locally or on all peers through the bft_EnemiesRemover routed RPC.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class EnemiesRemover : ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "kill_all";

        public bool Execute(IEnumerable<string> args)
        {
            if (!InteractiveMod.Settings.isAllPlayers)
            {
                KillAll();
            }
            else
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(0, "bft_EnemiesRemover", Array.Empty<object>());
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void Kill(Character c)
        {
            HitData hit = new HitData();
            // Only the generic damage field is set, to float.MaxValue, so the kill relies on that
            // single huge value rather than any specific damage type.
            hit.m_damage.m_damage = float.MaxValue;
            c.Damage(hit);
        }

        public static void KillAll()
        {
            foreach (Character allCharacter in Character.GetAllCharacters())
            {
                // Players are skipped, so only non-player characters are hit; the effect spawns
                // half a unit above each victim.
                if(!allCharacter.IsPlayer())
                {
                    Kill(allCharacter);
                    FxEffectSpawner.SpawnFXAtCharacter(allCharacter, "vfx_ghost_death", new Vector3(0f, 0.5f, 0f));
                }
            }
        }
    }
}
