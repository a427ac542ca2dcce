/*
 * Enlarges the local player's head for a limited time by raising the shared factor kept in
 * PlayerHeadScaleDown. It reuses that class's apply, count and restore steps, so both commands act
 * on one head state.
 */
using ModHelper;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Commands
{
    class PlayerHeadScaleUp : Interfaces.IInternalStandaloneCommand, ModHelper.Interfaces.IConsoleCommand
    {
        public string Id => "head_scale_up";

        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var reader = Services.ArgsReaderFactory.NewReader(args);
            // Arguments are duration (default 30 s), step to add (default 0.5) and cap (default
            // 10), with signs dropped. Starting from 1, default calls give 1.5, 2.0 and so on, up
            // to 10.
            var duration = reader.ReadFloat(30);
            var scaleSpeed = Mathf.Abs(reader.ReadFloat(0.5f));
            var maxCoeff = Mathf.Abs(reader.ReadFloat(10f));
            
            PlayerHeadScaleDown.scaleCoeff += scaleSpeed;
            PlayerHeadScaleDown.scaleCoeff = Mathf.Min(PlayerHeadScaleDown.scaleCoeff, maxCoeff);
            PlayerHeadScaleDown.ApplyScale(PlayerHeadScaleDown.scaleCoeff);

            // As in the shrink command, only the first call per active period adds to the shared
            // counter.
            if(!IsActive)
            {
                PlayerHeadScaleDown.MarkActive();
                IsActive = true;
            }

            Services.ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = duration,
                finishAction = () =>
                {
                    // The restore takes effect only once the shared counter falls to zero, so an
                    // active shrink effect keeps the current scale.
                    IsActive = false;
                    PlayerHeadScaleDown.RestoreDefault();
                }
            }, true);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
