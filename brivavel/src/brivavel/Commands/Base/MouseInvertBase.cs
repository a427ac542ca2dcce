/*
 * Inverts a mouse setting for a limited time and then restores it. Execute reads a duration in
 * seconds (30 if none is given), records the current setting unless one is already held, applies
 * its opposite and schedules a timer whose finish action restores the record and allows a new one.
 * ForceEnd asks the scheduler to finish that timer now.
 */
using ModHelper.Interfaces;
using brivavel.Commands.Interfaces;
using System.Collections.Generic;
using brivavel.Services;
using ModHelper;

namespace brivavel.Commands.Base
{
    internal abstract class MouseInvertBase : IInternalStandaloneCommand, IForceEnd
    {
        public abstract string Id { get; }
        public bool IsActive { get; private set; }

        protected bool oldState;
        protected bool needStoreOldSettings = true;

        protected abstract void SetInverted(bool invert);
        protected abstract bool GetInvertSetting();

        public bool Execute(IEnumerable<string> args)
        {
            float time = ArgsReaderFactory.NewReader(args).ReadFloat(30);

            bool invertSetting = GetInvertSetting();
            if (needStoreOldSettings)
            {
                oldState = invertSetting;
                needStoreOldSettings = false;
            }
            // Negating the recorded value rather than the live one means a repeat call during an
            // active period keeps the setting inverted instead of toggling it back.
            SetInverted(!oldState);
            IsActive = true;

            ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = time,
                finishAction = () =>
                {
                    IsActive = false;
                    SetInverted(oldState);
                    needStoreOldSettings = true;
                }
            }, true);

            return true;
        }

        public void ForceEnd()
        {
            ServiceProvider.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;
    }
}
