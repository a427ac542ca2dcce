/*
 * Sets the local character's statusesLocked property to true through reflection for the number of
 * seconds in the first argument (default 0), and sets it back to false when the timer task
 * finishes. Every call appends to the timer rather than starting a new one.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Zorro.Core;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class LockStatus : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "lock_status";

        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat(0);

            IsActive = true;
            // The property is written by name through ReflectionUtility rather than assigned
            // directly.
            ReflectionUtility.SetInternalProperty(Character.localCharacter, "statusesLocked", true);
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    ReflectionUtility.SetInternalProperty(Character.localCharacter, "statusesLocked", false);
                    Utils.logger.LogInfo($"{Id} ends");
                }
            }, false);
            return true;
        }

        /// <summary>
        /// Asks the schedule manager to finish this Id's task immediately; unlocking depends on
        /// that task's finish action.
        /// </summary>
        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
