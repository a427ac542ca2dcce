/*
 * Sets the local character's stamina to 1 and turns on its infiniteStam property through Traverse
 * for the number of seconds in the first argument (default 0). The timer task's finish action
 * turns the property off again. Every call appends to the timer rather than starting a new one.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using ModHelper;
using HarmonyLib;

namespace peak_standalone.Commands
{
    internal class InfiniteStamina : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "infinite_stamina";

        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat(0);

            IsActive = true;
            Character.localCharacter.data.currentStamina = 1;
            // The property is set by name through Traverse, so the compiler cannot check the name
            // "infiniteStam".
            Traverse.Create(Character.localCharacter).Property("infiniteStam").SetValue(true);
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    // The finish action reads Character.localCharacter when it runs, not the
                    // character that was current when the effect started.
                    Traverse.Create(Character.localCharacter).Property("infiniteStam").SetValue(false);
                    Utils.logger.LogInfo($"{Id} ends");
                }
            }, false);
            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
