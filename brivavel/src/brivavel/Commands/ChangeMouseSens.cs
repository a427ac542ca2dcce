/*
 * Sets mouse and controller sensitivity in GameSettings for a limited time, then restores the
 * values that were in place when the effect began. The old values are captured once per
 * activation, guarded by needStoreOldSettings, which the timer's finish action sets back to true.
 * A repeat call with a different mouse sensitivity goes through the scheduler's NewTimerTask,
 * while one with the same value goes through AppendTimerTask. ForceEnd hands the Id to the
 * scheduler's immediate finish.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class ChangeMouseSens : IInternalStandaloneCommand, IForceEnd
    {
        /// <summary>
        /// Stays true until settings are captured. Overlapping calls therefore keep the pre-effect
        /// values instead of an already changed one.
        /// </summary>
        private bool needStoreOldSettings = true;

        private float oldMouseSens; 
        private float oldConstrollerSens;

        /// <summary>
        /// Mouse sensitivity from the previous call. It starts at 0, so the first call with any
        /// nonzero value takes the NewTimerTask branch.
        /// </summary>
        private float lastMouseCommandSens = 0f;

        public string Id => "change_mouse_move_sens";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
        public bool IsActive { get; private set; } = false;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            float durationTimeInSec = reader.ReadFloat(30f);
            float mouseSens = reader.ReadFloat(2.5f);
            float controllerSens = reader.ReadFloat(2.5f);

            var currentMouseSens = GetMouseSetting();
            var currentControllerSens = GetControllerSetting();

            if (needStoreOldSettings)
            {
                oldMouseSens = currentMouseSens;
                oldConstrollerSens = currentControllerSens;
                needStoreOldSettings = false;
            }

            GameSettings.All.Controls.Mouse.sensitivity = mouseSens;
            GameSettings.All.Controls.Controller.sensitivity = controllerSens;

            var timerTaskData = new TimerTaskData
            {
                id = Id,
                durationInSec = durationTimeInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    GameSettings.All.Controls.Mouse.sensitivity = oldMouseSens;
                    GameSettings.All.Controls.Controller.sensitivity = oldConstrollerSens;
                    needStoreOldSettings = true;
                },
            };
            // Only the mouse value is compared. A call with 2.5 after 2.5 goes to AppendTimerTask
            // even if the controller value differs, while 2.5 after 3.0 goes to NewTimerTask.
            if (lastMouseCommandSens != mouseSens)
            {
                if (IsActive)
                {
                    Utils.logger.LogInfo($"{nameof(ChangeMouseSens)} reset timer");
                }
                ServiceProvider.inst.scheduleManager.NewTimerTask(timerTaskData);
            }
            else
            {
                ServiceProvider.inst.scheduleManager.AppendTimerTask(timerTaskData, true);
            }
            IsActive = true;
            lastMouseCommandSens = mouseSens;

            return true;
        }


        private float GetMouseSetting()
        {
           return GameSettings.All.Controls.Mouse.sensitivity;
        }

        private float GetControllerSetting()
        {
            return GameSettings.All.Controls.Controller.sensitivity;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
