/*
 * Console command bring_down: reads time and then power from the arguments (power's read passes
 * 0.3f), plays the earthquake animation with them, then fetches the local player's animator by
 * reflection and fires its knock-back trigger.
 */
using System.Collections.Generic;
using System.Reflection;
using ModHelper.Interfaces;
using TheForest.Utils;
using UnityEngine;
using forest_mod.Helpers;
using TheForest.Weather;

namespace forest_mod.Commands
{
    class BringDown : IConsoleCommand
    {
        public string Id => "bring_down";

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();
            float time = CommandsArgsReader.ReadFloat(argsEnumerator);
            float power = CommandsArgsReader.ReadFloat(argsEnumerator, 0.3f);

            Game.TriggerEarthquakeAnimation(time, power);

            // PlayerStats keeps animator in a non-public instance field, so it is read by
            // reflection from the LocalPlayer.Stats instance.
            var animator = typeof(PlayerStats)
                    .GetField("animator", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(LocalPlayer.Stats) as Animator;

            // knockBackInt is set before knockBackTrigger fires, so the value is already in place
            // when the trigger is consumed.
            animator.SetInteger("knockBackInt", 1);
            animator.SetTrigger("knockBackTrigger");

            return true;
        }

        /// <summary>
        /// Accepts any arguments, including none.
        /// </summary>
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
