/*
 * Adds move, climb, rope and vine speed modifiers to the local character for a duration, and
 * subtracts the same amounts when the timer finishes. The arguments are the duration, four
 * modifier deltas (each default 0) and an activation key string. A call while inactive, or with a
 * different key, applies the modifiers and starts a new timer. The same key while active only
 * appends to the timer, so the modifiers do not stack.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class SpeedBonus : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "speed_bonus";

        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// Key of the run that currently has its modifiers applied.
        /// </summary>
        private string oldActivationKey;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat(0);
            var modifierMove = reader.ReadFloat(0);
            var modifierClimb = reader.ReadFloat(0);
            var modifierRope = reader.ReadFloat(0);
            var modifierVine = reader.ReadFloat(0);
            var activationKey = reader.ReadString("");

            // The finish action captures this call's four values and subtracts exactly those
            // amounts.
            var taskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    SetModifiers(
                        Character.localCharacter,
                        -modifierMove,
                        -modifierClimb,
                        -modifierRope,
                        -modifierVine
                    );
                    Utils.logger.LogInfo($"{Id} ends");
                }
            };
            // For example, while a run with key "a" is active, another "a" only appends to the
            // timer. A "b" adds the modifiers again and starts a new timer task.
            if (!IsActive || activationKey != oldActivationKey)
            {
                IsActive = true;
                oldActivationKey = activationKey;
                SetModifiers(
                    Character.localCharacter,
                    modifierMove,
                    modifierClimb,
                    modifierRope,
                    modifierVine
                );
                ServiceProvider.inst.scheduleManager.NewTimerTask(taskData, true);
            }
            else
            {
                ServiceProvider.inst.scheduleManager.AppendTimerTask(taskData, true);
            }

            return true;
        }

        /// <summary>
        /// The modifiers are additive deltas. For example, a movementModifier of 1 plus 0.5 gives
        /// 1.5, and the finish action's -0.5 brings it back to 1.
        /// </summary>
        private void SetModifiers(Character ch, float modifierMove, float modifierClimb, float modifierRope, float modifierVine)
        {
            ch.refs.movement.movementModifier += modifierMove;
            ch.refs.climbing.climbSpeedMod += modifierClimb;
            ch.refs.ropeHandling.climbSpeedMod += modifierRope;
            ch.refs.vineClimbing.climbSpeedMod += modifierVine;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
