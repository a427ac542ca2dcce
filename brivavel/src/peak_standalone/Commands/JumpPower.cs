/*
 * Temporarily sets the local character's jumpGravity to the second argument for the number of
 * seconds in the first, and restores a saved default when the timer task finishes. The default is
 * read only on the first call of this instance, so every later run restores that same value. A
 * value different from the current one starts a new timer, while repeating the current value
 * appends to it.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class JumpPower : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "jump_power";

        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// Ensures defaultJumpGravity is read from movement only once for this instance.
        /// </summary>
        private bool isInitiated;
        private float defaultJumpGravity;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat(0);
            // Both arguments default to 0, so a call with no arguments sets jumpGravity to 0 for
            // zero seconds.
            var gravity = reader.ReadFloat(0);

            var movement = Character.localCharacter.refs.movement;
            if (!isInitiated)
            {
                isInitiated = true;
                defaultJumpGravity = movement.jumpGravity;
            }

            // The comparison is made before the assignment. For example, if jumpGravity is 3, a
            // value of 3 appends to the timer, while 6 starts a new task.
            bool hasСhanges = movement.jumpGravity != gravity;
            movement.jumpGravity = gravity;

            IsActive = true;

            var taskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    // Only jumpGravity is restored; unlike the gravity command, the grounded and
                    // jump timers are left alone.
                    Character.localCharacter.refs.movement.jumpGravity = defaultJumpGravity;
                    Utils.logger.LogInfo($"{Id} ends");
                }
            };
            if (hasСhanges)
            {
                ServiceProvider.inst.scheduleManager.NewTimerTask(taskData, false);
            }
            else
            {
                ServiceProvider.inst.scheduleManager.AppendTimerTask(taskData, false);
            }
            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
