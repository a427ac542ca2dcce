/*
 * Temporarily multiplies horizontal mouse speed. Execute stores the second argument in
 * ChaosInputManager.mouseSpeedCoeffX. It then schedules a timer task, keyed by the command id,
 * whose finish action resets the coefficient to 1 after the duration given in the first argument.
 * ForceEnd finishes that task early through the schedule manager, looking it up by the same id.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using REPO_standalone.Commands.Interfaces;
using REPO_standalone.Patchers;
using REPO_standalone.Services;
using REPO_standalone.Wrappers;

namespace REPO_standalone.Commands;

internal class ChangeMouseSpeedX : IRepoStandaloneCommand, IForceEnd
{
    public string Id => "change_mouse_speed_x";
    public bool IsActive { get; private set; }

    public bool Execute(IEnumerable<string> args)
    {
        CommandArgsReaderWrapper argsReaderWrapper = new CommandArgsReaderWrapper(args);
        float duration = argsReaderWrapper.ReadFloat(0);
        float value = argsReaderWrapper.ReadFloat(0);

        // A value of 1 leaves speed unchanged, which matches what the finish action restores.
        ChaosInputManager.mouseSpeedCoeffX = value;
        
        TimerTaskData timerTaskData = new TimerTaskData
        {
            id = Id,
            durationInSec = duration,
            finishAction = () =>
            {
                IsActive = false;
                ChaosInputManager.mouseSpeedCoeffX = 1;
            }
        };
        ServiceProvider.inst.scheduleManager.AppendTimerTask(timerTaskData, true);
        return true;
    }

    public void ForceEnd()
    {
        ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
    }

    public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();
}
