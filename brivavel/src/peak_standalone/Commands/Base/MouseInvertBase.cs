/*
 * Flips an on/off setting chosen by a subclass for a timed period, then puts the saved value back
 * when the scheduled timer finishes or is ended early. Execute saves the setting's value only
 * while needStoreOldSettings is set, so a repeated call during an active period keeps the first
 * saved value instead of saving the inverted one. The timer's finish action restores that value
 * and sets needStoreOldSettings again, so the next call saves afresh.
 */
using ModHelper;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using System.Collections.Generic;
using Zorro.Core;
using Zorro.Settings;

namespace peak_standalone.Commands.Base
{
    internal abstract class MouseInvertBase : SyncLocalCommand, IForceEnd
    {
        protected OffOnMode oldMouseMode;

        public abstract string Id { get; }

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsReader = ArgsReaderFactory.NewReader(args);
            var durationInSec = argsReader.ReadFloat(30);

            var setting = this.SettingObject;
            if (this.needStoreOldSettings)
            {
                this.oldMouseMode = setting.Value;
                this.needStoreOldSettings = false;
            }

            // Inverts the saved value, not the current one, so a second call inside the window
            // keeps the setting inverted instead of flipping it back.
            ReflectionUtility.SetInternalProperty(setting, "Value", Inverted(this.oldMouseMode));
            this.IsActive = true;

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = this.Id,
                durationInSec = durationInSec,
                finishAction = () =>
                {
                    this.IsActive = false;
                    ReflectionUtility.SetInternalProperty(this.SettingObject, "Value", this.oldMouseMode);
                    this.needStoreOldSettings = true;
                }
            }, true);

            return true;
        }

        protected bool needStoreOldSettings = true;

        private static OffOnMode Inverted(OffOnMode mode)
        {
            // ON becomes OFF, and any other value becomes ON.
            return mode != OffOnMode.ON ? OffOnMode.ON : OffOnMode.OFF;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(this.Id);
        }

        protected abstract OffOnSetting SettingObject { get; }
    }
}
