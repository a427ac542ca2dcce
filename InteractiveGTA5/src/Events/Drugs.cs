/*
 * Applies a timed effect built from one random drugList pair: a movement clipset set on the player
 * character and a timecycle modifier. ActivateDrugsTimer loads the clipset, saves and zeroes the
 * SP0 to SP2 wheelie ability stats, and halves the weapon and melee defense modifiers. It then
 * schedules a timer task whose finish action restores all of these. OnUpdate, registered under Id,
 * fades the timecycle strength in while the event is active. After the finish action sets
 * isForceEnd, it fades the strength out to zero and clears the modifier. ForceEnd finishes the
 * timer at once, so the same restore and fade-out run.
 */
using GTA.Native;
using ModHelper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static GTA.Native.Function;
using static GTA.Native.Hash;
using static InteractiveGTA5.EventsSharedData;

namespace InteractiveGTA5.Events
{
    public class Drugs : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        public string Id => "drugs";

        public bool IsActive { get; private set; }

        /// <summary>
        /// Set by the finish action to start the fade-out. OnUpdate clears it once the strength
        /// reaches zero.
        /// </summary>
        private bool isForceEnd;
        /// <summary>
        /// Current timecycle strength from 0 to 1, shared by fade-in and fade-out. It is never
        /// reset on activation. A run started during a fade-out sets isForceEnd to false and fades
        /// in from the current value.
        /// </summary>
        private float power;
        /// <summary>
        /// Modifier name that OnUpdate reapplies on every fade step, including after the event has
        /// ended.
        /// </summary>
        private string lastName;

        private readonly ValueTuple<string, string>[] drugList = new ValueTuple<string, string>[] {
      (  "move_m@drunk@verydrunk", "BikerFilter") ,
      (  "move_m@drunk@moderatedrunk", "BeastIntro02") ,
      (  "move_m@leaf_blower", "WATER_lab") ,
      (  "move_m@hobo@a", "underwater_deep") ,
      (  "move_m@hurry_butch@c", "NG_filmic23") ,
      (  "move_m@drunk@slightlydrunk", "drug_flying_base") ,
      (  "move_m@hurry@a", "drug_drive_blend01") ,
      (  "move_m@hurry@c", "rply_saturation") ,
      (  "move_m@quick", "drug_gas_huffin") ,
      (  "move_f@arrogant@a", "WATER_cove") ,
      (  "move_m@hurry@a", "REDMIST_blend")
    };
        /// <summary>
        /// Stat values for SP0, SP1 and SP2 as read before the first zeroing.
        /// </summary>
        private readonly int[] oldWheel = new int[3];
        private bool oldWheelSaved;

        public bool Execute(IEnumerable<string> args)
        {
            var argsIter = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsIter, 90);
            IsActive = true;
            ActivateDrugsTimer(timer);
            return true;
        }



        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateDrugsTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);

            // Clipset and modifier are picked together. "move_m@hurry@a" appears in two entries,
            // so it comes up twice as often as the other clipsets.
            var elem = drugList[Tools.rnd.Next(drugList.Length)];
            isForceEnd = false;
            var ped = GTA.Game.Player.Character;

            var MovementAnimationSet = elem.Item1;
            Tools.Log($"try to apply MovementAnimationSet = '{MovementAnimationSet}'");
            ped.Task.ClearAll();
            // Polls until the clipset is loaded, requesting it and yielding one script frame per
            // pass. After 4 seconds it logs and applies the clipset anyway.
            var timeout = DateTime.Now + TimeSpan.FromSeconds(4);
            while (!Call<bool>(Hash.HAS_ANIM_SET_LOADED, new GTA.Native.InputArgument[1] { MovementAnimationSet }))
            {
                Call(Hash.REQUEST_ANIM_SET, new GTA.Native.InputArgument[1] { (GTA.Native.InputArgument)MovementAnimationSet });
                GTA.Script.Yield();
                Tools.Log("try load animation");
                if (DateTime.Now >= timeout)
                {
                    Tools.Log($"can't load animation");
                    break;
                }
            }


            Call(Hash.SET_PED_MOVE_ANIMS_BLEND_OUT, ped.Handle, 0.0f);

            Call(Hash.SET_PED_MOVEMENT_CLIPSET, ped.Handle, MovementAnimationSet, 0.25f);
            // Cant use helper
            for (int i = 0; i < 3; i++)
            {
                int abilityNameHash = GTA.Game.GenerateHash($"SP{i}_WHEELIE_ABILITY");
                var oldWheelState = new GTA.Native.OutputArgument();
                Call(Hash.STAT_GET_INT, abilityNameHash, oldWheelState, -1);
                if (!oldWheelSaved) oldWheel[i] = oldWheelState.GetResult<int>();
                // Saved values are kept while the effect is active, so triggering again does
                // not overwrite them with the zero set here.
                Call(Hash.STAT_SET_INT, abilityNameHash, 0, 1);
            }
            oldWheelSaved = true;
            // Both modifiers are set back to 1.0 by the finish action.
            Call(Hash.SET_PLAYER_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 0.5f);
            Call(Hash.SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 0.5f);

            var st = elem.Item2;
            Tools.Log($"try to apply TIMECYCLE_MODIFIE = '{st}'");
            Call(Hash.SET_TIMECYCLE_MODIFIER, st);

            lastName = st;

            IsActive = true;

            // The finish action resets the clipset, restores the saved stats and the defense
            // modifiers, and hands the timecycle over to the OnUpdate fade-out.
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    ped.Task.ClearAll();
                    Call(Hash.SET_PED_MOVE_ANIMS_BLEND_OUT, ped.Handle, 0f);
                    Call(Hash.RESET_PED_MOVEMENT_CLIPSET, ped.Handle, 0.0f);
                    for (int i = 0; i < 3; i++)
                    {
                        int abilityNameHash = GTA.Game.GenerateHash($"SP{i}_WHEELIE_ABILITY");
                        Call(Hash.STAT_SET_INT, abilityNameHash, oldWheel[i], 1);
                    }
                    oldWheelSaved = false;
                    isForceEnd = true;
                    IsActive = false;

                    Call(Hash.SET_PLAYER_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 1.0f);
                    Call(Hash.SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER, GTA.Game.Player, 1.0f);
                    Tools.Log("Drugs ends");
                }

            }, false);

        }

        private void OnUpdate(object sender, float dt)
        {

            // Fade-out step. With Tools.ScaleCoeffFPS at 1, strength drops 0.004 per update, so a
            // full fade from 1 takes 250 updates.
            if (isForceEnd)
            {
                power -= 0.004f * Tools.ScaleCoeffFPS;
                if (power <= 0)
                {
                    power = 0;
                    isForceEnd = false;
                    Call(Hash.CLEAR_TIMECYCLE_MODIFIER);
                }
                else
                {
                    Call(Hash.SET_TIMECYCLE_MODIFIER, lastName);
                    Call(Hash.SET_TIMECYCLE_MODIFIER_STRENGTH, power);
                }
            }
            else if (IsActive && power <= 1)
            {
                // The power <= 1 condition still holds at exactly 1. The step then overshoots to
                // 1.004, is clamped back to 1, and the modifier is reapplied on every update while
                // the event is active.
                power += 0.004f * Tools.ScaleCoeffFPS;
                if (power > 1) { power = 1; }
                Call(Hash.SET_TIMECYCLE_MODIFIER, lastName);
                Call(Hash.SET_TIMECYCLE_MODIFIER_STRENGTH, power);
            }
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        /// <summary>
        /// Runs the timer's finish action now, which starts the fade-out.
        /// </summary>
        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
