/*
 * Disables camera input for a time. Execute schedules a timer under Id and a periodic task under
 * PeriodicId that disables InputManager.Controls.Camera every 0.005 seconds while IsActive is
 * true. The timer's finish action clears IsActive, re-enables the camera and removes the periodic
 * task by PeriodicId, so both tasks must keep these Ids.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using UnityEngine;
using System.Collections.Generic;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class LockCamera : IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "lock_camera";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
        public bool IsActive { get; private set; } = false;
        private string PeriodicId => Id + "_period";


        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            float durationTimeInSec = reader.ReadFloat(30f);

            IsActive = true;
            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = durationTimeInSec,
                finishAction = () => 
                { 
                    IsActive = false;
                    InputManager.Controls.Camera.Enable();
                    ServiceProvider.inst.scheduleManager.RemovePeriodicTask(PeriodicId);
                    Utils.logger.LogInfo(Id + " ends");
                },
            });

            // Disabling is repeated rather than done once. If the camera controls are enabled
            // elsewhere during the lock, they are switched off again on the next tick.
            ServiceProvider.inst.scheduleManager.NewPeriodicTask(new PeriodicTaskData 
            { 
                id = PeriodicId, 
                periodInSec = 0.005f,
                periodicAction = () => 
                {
                    if (IsActive) 
                    {
                        InputManager.Controls.Camera.Disable();
                    }
                } 
            });

            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
