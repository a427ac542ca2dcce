/*
 * Gives the local player a speed boost by calling PlayerMovement's AddSpeedBoost with the
 * duration, reached through HarmonyLib Traverse. Before that, it sets the knockout state to None
 * if the player is knocked out or recovering, and zeroes knockoutTimestamp.
 */
using brivavel.Commands.Interfaces;
using HarmonyLib;
using ModHelper;
using System.Collections.Generic;
using System;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class SpeedBoost : IInternalStandaloneCommand
    {
        public string Id => "speed_boost";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            float durationTimeInSec = reader.ReadFloat(30f);

            PlayerMovement movement = GameUtils.GetCurrentPlayer().Movement;

            try
            {
                if (movement.IsKnockedOutOrRecovering)
                {
                    Traverse.Create(movement).Method("SetKnockOutState", KnockoutState.None).GetValue();
                }
                Traverse.Create(movement).Field<double>("knockoutTimestamp").Value = 0d;
            }
            catch (Exception e)
            {
                // A failure in the knockout reset is only logged, and the boost is still applied.
                Utils.logger.LogError($"fix {nameof(PlayerMovement.IsKnockedOutOrRecovering)} error: {e}");
            }
     
            Traverse.Create(movement).Method("AddSpeedBoost", durationTimeInSec).GetValue();
            return true;
        }
    }
}
