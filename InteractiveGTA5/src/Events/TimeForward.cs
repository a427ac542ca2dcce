/*
 * Advances the in-game clock gradually: each Execute adds eight hours to a pending budget, and an
 * update handler moves the clock forward by a small step each frame and spends the same amount of
 * budget until it is used up.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace InteractiveGTA5.Events
{
    public class TimeForward : IStoryModeConsoleCommand, IForceEnd
    {
        public string Id => "time_forward";
        public bool IsActive { get; private set; } = false;

        private float subHours = 0f;
        private const float phase = 0.02f;
        private const float hours = 8f;

        public bool Execute(IEnumerable<string> args)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            // Repeated runs stack; a second Execute midway adds another eight hours to whatever is
            // left.
            subHours += hours;
            IsActive = true;

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive)
                return;

            var plusTime = TimeSpan.FromHours(phase * Tools.ScaleCoeffFPS);

            // When a step would pass 24 hours the clock is set to midnight instead, dropping the
            // part beyond it; for example 23.99 hours plus 0.02 becomes 0, not 0.01.
            if (GTA.World.CurrentTimeOfDay + plusTime <= TimeSpan.FromHours(24))
                GTA.World.CurrentTimeOfDay += plusTime;
            else
                GTA.World.CurrentTimeOfDay = TimeSpan.FromHours(0);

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
