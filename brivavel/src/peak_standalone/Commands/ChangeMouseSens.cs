/*
 * Temporarily overrides the mouse and controller sensitivity settings, then restores saved values
 * when a timer task with this command's Id finishes. The arguments are the duration in seconds
 * (default 30), then mouse and controller sensitivity (each default 2.5). The originals are
 * captured only while needStoreOldSettings is true, so a repeat call during an active run does not
 * save an overridden value as the original. A call whose mouse value differs from the previous
 * call starts a new timer; an equal value appends to the existing one.
 */
using System.Collections.Generic;
using peak_standalone.Commands.Base;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Zorro.Core;
using Zorro.Settings;
using ModHelper;

namespace peak_standalone.Commands
{
    internal class ChangeMouseSens : SyncLocalCommand, IInternalStandaloneCommand, IForceEnd
    {
        public string Id => "change_mouse_move_sens";

        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// Sensitivities saved before the first override of a run; the finish action writes them
        /// back.
        /// </summary>
        private float oldMouseSens;
        private float oldConstrollerSens;

        /// <summary>
        /// Cleared once the originals are saved, and set again by the finish action, so the next
        /// run captures fresh originals.
        /// </summary>
        private bool needStoreOldSettings = true;
        /// <summary>
        /// Mouse value of the previous call. It starts at 0, so a first call with mouse 0 takes the
        /// append branch.
        /// </summary>
        private float lastMouseCommandSens;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = ArgsReaderFactory.NewReader(args);
            var durationInSec = reader.ReadFloat(30);
            var mouse = reader.ReadFloat(2.5f);
            var controller = reader.ReadFloat(2.5f);

            var mouseSettings = GetMouseSetting();
            var controllerSettings = GetControllerSetting();
            if (needStoreOldSettings)
            {
                oldMouseSens = mouseSettings.Value;
                oldConstrollerSens = controllerSettings.Value;
                needStoreOldSettings = false;
            }
            // Value is written through ReflectionUtility by property name rather than assigned
            // directly.
            ReflectionUtility.SetInternalProperty(mouseSettings, "Value", mouse);
            ReflectionUtility.SetInternalProperty(controllerSettings, "Value", controller);

            var taskData = new TimerTaskData()
            {
                id = Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    IsActive = false;
                    // The finish action fetches the settings again when it runs instead of reusing
                    // the objects read above.
                    ReflectionUtility.SetInternalProperty(GetMouseSetting(), "Value", oldMouseSens);
                    ReflectionUtility.SetInternalProperty(GetControllerSetting(), "Value", oldConstrollerSens);
                    needStoreOldSettings = true;
                }
            };
            // Only the mouse value is compared. For example, 2.5 followed by 5 creates a new timer
            // task, while 5 followed by 5 appends. A change to the controller value alone also
            // appends.
            if (lastMouseCommandSens != mouse)
            {
                if (IsActive)
                {
                    Utils.logger.LogInfo($"ChangeMouseSens reset timer");
                }
                ServiceProvider.inst.scheduleManager.NewTimerTask(taskData, false);
            }
            else
            {
                ServiceProvider.inst.scheduleManager.AppendTimerTask(taskData, true);
            }
            IsActive = true;
            lastMouseCommandSens = mouse;

            return true;
        }

        private FloatSetting GetMouseSetting()
        {
            return GameHandler.Instance.SettingsHandler.GetSetting<MouseSensitivitySetting>();
        }

        private FloatSetting GetControllerSetting()
        {
            return GameHandler.Instance.SettingsHandler.GetSetting<ControllerSensitivitySetting>();
        }

        /// <summary>
        /// Asks the schedule manager to finish the task with this Id immediately; restoring the
        /// settings depends on that task's finish action.
        /// </summary>
        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
