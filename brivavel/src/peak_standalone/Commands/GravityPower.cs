/*
 * Temporarily sets the local character's maxGravity to the second argument for the number of
 * seconds in the first, and restores a saved default when the timer task finishes. The default is
 * read only on the first call of this instance, so every later run restores that same value.
 * Setting a value different from the current one starts a new timer, while repeating the current
 * value appends to it.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class GravityPower : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "gravity_power";

        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// Ensures defaultPower is read from movement only once for this instance.
        /// </summary>
        private bool isInitiated;
        private float defaultPower;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            // Both arguments default to 0, so a call with no arguments sets zero gravity for zero
            // seconds.
            var durationInSec = reader.ReadFloat(0);
            var gravity = reader.ReadFloat(0);

            var movement = Character.localCharacter.refs.movement;
            if (!isInitiated)
            {
                isInitiated = true;
                defaultPower = movement.maxGravity;
            }

            // The comparison is made before the assignment. For example, if maxGravity is 5, a
            // gravity of 5 gives false and appends, while 2 gives true and starts a new task.
            bool hasСhanges = movement.maxGravity != gravity;
            movement.maxGravity = gravity;

            IsActive = true;

            var taskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    var ch = Character.localCharacter;
                    ch.refs.movement.maxGravity = defaultPower;
                    // Restoring also zeroes sinceGrounded and sinceJump along with the gravity.
                    ch.data.sinceGrounded = 0;
                    ch.data.sinceJump = 0;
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
