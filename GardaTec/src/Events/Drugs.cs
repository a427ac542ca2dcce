/*
 * Applies a timed, random intoxication effect to the player. Execute picks one pair of movement
 * clipset and timecycle modifier, ActivateDrugsEffect applies it together with zeroed wheelie
 * stats and halved weapon and melee defense, and a timer task undoes those changes when it runs
 * out. The visual filter is not switched on or off in one step: OnUpdate, a per-frame handler,
 * raises the modifier strength held in power while isActive is set and lowers it after the finish
 * action sets isForceEnd. lastName carries the modifier name from activation to these fades.
 */
using GardaTec.Services;
using GardaTec.Tools;
using GTA;
using GTA.Native;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace GardaTec.Events
{
    class Drugs : IConsoleCommand
    {
        /// <summary>
        /// Wheelie stat values for SP0 to SP2, read when wheelSaved is false and written back by
        /// the finish action.
        /// </summary>
        readonly int[] oldWheel = new int[3];
        readonly ServiceProvider serviceProvider = ServiceProvider.inst;

        /// <summary>
        /// Each pair is a movement clipset and a timecycle modifier name, and Execute picks one
        /// pair uniformly. "move_m@hurry@a" appears in two pairs with different modifiers.
        /// </summary>
        private readonly (string effect, string effectName)[] drugList =
        {
            ("move_m@drunk@verydrunk", "BikerFilter"),
            ("move_m@drunk@moderatedrunk", "BeastIntro02"),
            ("move_m@leaf_blower", "WATER_lab"),
            ("move_m@hobo@a", "underwater_deep"),
            ("move_m@hurry_butch@c", "NG_filmic23"),
            ("move_m@drunk@slightlydrunk", "drug_flying_base"),
            ("move_m@hurry@a", "drug_drive_blend01"),
            ("move_m@hurry@c", "rply_saturation"),
            ("move_m@quick", "drug_gas_huffin"),
            ("move_f@arrogant@a", "WATER_cove"),
            ("move_m@hurry@a", "REDMIST_blend")
        };

        bool isActive = false;
        bool isForceEnd = false;
        bool wheelSaved = false;
        /// <summary>
        /// Current timecycle modifier strength, kept between 0 and 1 by OnUpdate.
        /// </summary>
        float power = 0f;
        string lastName;

        public virtual string Id => "drugs";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var reader = args?.GetEnumerator();
            // The first argument is the duration in seconds, 30 when absent.
            var timer = serviceProvider.commandArgsReader.ReadInt(reader, 30);

            var (effect, effectName) = drugList[MathHelper.rnd.Next(drugList.Length)];
            serviceProvider.logger.LogInfo($"drugs: {(effect, effectName)}");

            if (!isActive)
            {
                isActive = true;
            }
            ActivateDrugsTimer(timer, effect, effectName);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        void OnUpdate(object sender, float dt)
        {
            if (isForceEnd)
            {
                // Fade-out: with a frame coefficient of 1, power falls by 0.004 per update, so a
                // full-strength filter takes 250 updates to reach 0. The modifier is then cleared,
                // and the handler does nothing until the next activation.
                power -= 0.004f * MathHelper.ScaleCoeffFPS;
                if (power <= 0f)
                {
                    power = 0f;
                    isForceEnd = false;
                    Function.Call(Hash.CLEAR_TIMECYCLE_MODIFIER);
                    return;
                }
                Function.Call(Hash.SET_TIMECYCLE_MODIFIER, lastName);
                Function.Call(Hash.SET_TIMECYCLE_MODIFIER_STRENGTH, power);
            }
            else if (isActive)
            {
                // Fade-in uses the same step as the fade-out and clamps at 1; at full strength the
                // modifier is still reapplied on every update.
                if (power <= 1f)
                {
                    power += 0.004f * MathHelper.ScaleCoeffFPS;
                    if (power > 1f)
                    {
                        power = 1f;
                    }
                    Function.Call(Hash.SET_TIMECYCLE_MODIFIER, lastName);
                    Function.Call(Hash.SET_TIMECYCLE_MODIFIER_STRENGTH, power);
                }
            }
        }

        void ActivateDrugsEffect(string effect, string effectName)
        {
            // Clearing isForceEnd lets an activation made during a fade-out switch OnUpdate back
            // to fading in from the current power.
            isForceEnd = false;
            var player = Game.Player.Character;

            serviceProvider.logger.LogInfo($"try to apply MovementAnimationSet = '{effect}'");
            player.Task.ClearAll();
            var timeOut = DateTime.Now + TimeSpan.FromSeconds(4);
            // Requests the animation set and yields a frame between checks for up to 4 seconds. On
            // timeout the loop only logs, and the clipset below is still set.
            while (!Function.Call<bool>(Hash.HAS_ANIM_SET_LOADED, effect))
            {
                Function.Call(Hash.REQUEST_ANIM_SET, effect);
                Script.Yield();
                serviceProvider.logger.LogInfo("try load animation");
                if (DateTime.Now >= timeOut)
                {
                    serviceProvider.logger.LogInfo("can't load animation");
                    break;
                }
            }
            Function.Call(Hash.RESET_PED_MOVEMENT_CLIPSET, player.Handle, 0.0f);
            Function.Call(Hash.SET_PED_MOVEMENT_CLIPSET, player.Handle, effect, 0.25f);

            // A second activation before the timer ends keeps the values saved by the first, so
            // the originals are written back on restore.
            for (int i = 0; i < 3; i++)
            {
                int hash = (int)StringHash.AtStringHashUtf8($"SP{i}_WHEELIE_ABILITY", 0u);
                OutputArgument arg = new OutputArgument();
                Function.Call(Hash.STAT_GET_INT, hash, arg, -1);
                if (!wheelSaved)
                {
                    oldWheel[i] = arg.GetResult<int>();
                }
                Function.Call(Hash.STAT_SET_INT, hash, 0, 1);
            }
            wheelSaved = true;

            // Halves the player's weapon and melee defense modifiers; the finish action sets both
            // back to 1.
            Function.Call(Hash.SET_PLAYER_WEAPON_DEFENSE_MODIFIER, Game.Player, 0.5f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER, Game.Player, 0.5f);

            serviceProvider.logger.LogInfo($"try to apply TIMECYCLE_MODIFIE = '{effectName}'");
            // OnUpdate then drives the strength of this modifier on each frame, using the name
            // stored in lastName.
            Function.Call(Hash.SET_TIMECYCLE_MODIFIER, effectName);
            lastName = effectName;
        }

        public void ActivateDrugsTimer(int timer, string effect, string effectName)
        {
            ActivateDrugsEffect(effect, effectName);
            serviceProvider.eventEmitter.ReplaceOrAddOnUpdateHandler("drugs", OnUpdate);
            var data = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    // These two flags switch OnUpdate to the fade-out branch, so the filter fades
                    // gradually while the clipset, stats and defense below are restored at once.
                    isForceEnd = true;
                    isActive = false;
                    var player = Game.Player.Character;
                    player.Task.ClearAll();
                    Function.Call(Hash.RESET_PED_MOVEMENT_CLIPSET, player.Handle, 0.0f);
                    for (int i = 0; i < 3; i++)
                    {
                        int hash = (int)StringHash.AtStringHashUtf8($"SP{i}_WHEELIE_ABILITY", 0u);
                        Function.Call(Hash.STAT_SET_INT, hash, oldWheel[i], 1);
                    }
                    // Lets the next activation read fresh wheelie values.
                    wheelSaved = false;
                    Function.Call(Hash.SET_PLAYER_WEAPON_DEFENSE_MODIFIER, Game.Player, 1f);
                    Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER, Game.Player, 1f);
                    serviceProvider.logger.LogInfo("drugs ends");
                }
            };
            serviceProvider.scheduleManager.AppendTimerTask(data);
        }
    }
}
