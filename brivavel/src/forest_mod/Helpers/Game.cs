/*
 * Static helpers shared by the commands: network-command prefix settings, running console input,
 * the earthquake effect, and counters for infinite energy and god mode. The counters let
 * overlapping timed effects end only when the last one ends. They are shared by the whole process,
 * and ResetCounters zeroes them.
 */
using System;
using TheForest;
using TheForest.Items;
using TheForest.Items.Utils;
using TheForest.Utils;
using UnityEngine;

namespace forest_mod.Helpers
{
    public static class Game
    {
        public static string NetCmdId { get; set; } = "bft_cmd";

        public static string NetCmdArgsSeparator { get; set; } = "|";

        public static string NetCmdVersion { get; set; } = "1";

        /// <summary>
        /// The defaults give "bft_cmd|1". The prefix is rebuilt on every access, so changes to the
        /// three parts are picked up.
        /// </summary>
        public static string NetCmdPrefix => NetCmdId + NetCmdArgsSeparator + NetCmdVersion;

        private static int infiniteEnergyCounter;

        private static int godModeCounter;


        /// <summary>
        /// Zeroes the counters only and leaves Cheats.InfiniteEnergy as it is.
        /// </summary>
        public static void ResetCounters()
        {
            infiniteEnergyCounter = 0;
            godModeCounter = 0;
        }


        public static void RunConsoleCommand(string command)
        {
            try
            {
                // null, empty and whitespace-only commands are rejected before they reach the
                // console.
                if (string.IsNullOrEmpty(command?.Trim()))
                {
                    LoggerFactory.Logger.Log("command invalid");
                    return;
                }

                // Exceptions thrown by the console are logged and not passed on to the caller.
                DebugConsole.GetInstance().HandleConsoleInput(command);
                LoggerFactory.Logger.Log("ExecuteCmd success");
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"ExecuteCmd error: {ex}");
            }
        }

        public static string Vector3ToString(Vector3 v)
        {
            // Uses a fixed pipe rather than NetCmdArgsSeparator: (1, 2, 3) becomes "1|2|3".
            return $"{v.x}|{v.y}|{v.z}";
        }

        public static void TriggerEarthquakeAnimation(float dist, float magnitude, bool isPlaySound = true)
        {
            try
            {
                LocalPlayer.HitReactions.enableFootShake(dist, magnitude);
                if (isPlaySound)
                {
                    // Plays only when isPlaySound is true, and the Earthquake command passes
                    // false.
                    FMODCommon.PlayOneshot("event:/mutants/creepies/Worm/worm_fall_impact", LocalPlayer.Transform);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"TriggerEarthquakeAnimation error: {ex}");
            }
        }

        /// <summary>
        /// A reference count: each enable adds 1, each disable subtracts 1, and the cheat stays on
        /// while the count is above 0. If extra disables pushed the count below 0, a forced enable
        /// resets it to 1. For example, at -2 a forced enable gives 1 and turns the cheat on, while
        /// an unforced one gives -1 and leaves it off.
        /// </summary>
        public static void SetInfiniteEnergy(bool isEnable, bool isForceEnable = true)
        {
            if (isEnable)
            {
                infiniteEnergyCounter++;
                if (isForceEnable && infiniteEnergyCounter <= 0)
                {
                    infiniteEnergyCounter = 1;
                }

                if (infiniteEnergyCounter > 0)
                {
                    Cheats.InfiniteEnergy = true;
                }
            }
            else
            {
                infiniteEnergyCounter--;
                if (infiniteEnergyCounter <= 0)
                {
                    Cheats.InfiniteEnergy = false;
                }
            }
        }

        /// <summary>
        /// Only adjusts the counter, which IsGodModeFinished reads. It does not change any game
        /// state itself.
        /// </summary>
        public static void SetGodMode(bool isEnable)
        {
            if (isEnable)
            {
                godModeCounter++;
            }
            else
            {
                godModeCounter--;
            }
        }

        public static bool IsGodModeFinished()
        {
            // Also returns true when the count has gone negative.
            return godModeCounter <= 0;
        }
    }
}
