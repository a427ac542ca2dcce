/*
 * Rewinds the in-game clock gradually: each Execute adds eight hours to a pending budget, and an
 * update handler subtracts a small step from both the clock and the budget every frame until the
 * budget reaches zero.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class TimeBack : IStoryModeConsoleCommand, IForceEnd
    {
        public string Id => "time_back";
        public bool IsActive { get; private set; } = false;

        private float subHours = 0f;
        private const float phase = 0.02f;
        private const float hours = 8f;

        public bool Execute(IEnumerable<string> args)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            // Budgets add up, so two runs before the first finishes rewind 16 hours in total.
            subHours += hours;
            IsActive = true;

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            // With ScaleCoeffFPS at 1, each step is 0.02 hours, about 72 seconds of game time, so
            // eight hours takes 400 updates.
            var minusTime = TimeSpan.FromHours(phase * Tools.ScaleCoeffFPS);

            // Less than one step after midnight the clock jumps to 23.99 hours, about 23:59,
            // instead of going negative.
            if (GTA.World.CurrentTimeOfDay >= minusTime)
                GTA.World.CurrentTimeOfDay -= minusTime;
            else
                GTA.World.CurrentTimeOfDay = TimeSpan.FromHours(23.99);

            subHours -= phase * Tools.ScaleCoeffFPS;
            if (subHours <= 0f)
            {
                subHours = 0f;
                IsActive = false;
            }
        }

        public void ForceEnd()
        {
            subHours = 0f;
            IsActive = false;
        }
    }
}
