/*
 * Cycles the custom primary and secondary colors of the player character's last vehicle through a
 * rainbow for a set time. OnUpdate, registered under Id, acts at most every 0.02 seconds. It first
 * walks each color toward a start color of (220, 35, 0), then rotates red into green, green into
 * blue and blue into red, one unit per step. Switching vehicles restarts the walk for the new
 * vehicle. The timer's finish action clears IsActive, which stops OnUpdate.
 */
using GTA;
using ModHelper;
using System;
using System.Collections.Generic;
using System.Drawing;
using static GTA.Native.Function;
using static GTA.Native.Hash;
using static InteractiveGTA5.EventsSharedData;

namespace InteractiveGTA5.Events
{
    public class KappaPrideCar : IStoryModeConsoleCommand, IForceEnd, IDuration
    {
        private const float checkPeriod = 0.02f;
        private float lastCheckTime;
        /// <summary>
        /// True while the primary color is still walking to the start color. TickColor returns the
        /// updated flag, and isInitSecondary works the same way for the secondary color.
        /// </summary>
        private bool isInitPrimary;
        private bool isInitSecondary;

        /// <summary>
        /// Vehicle being colored, compared on each tick to detect a change of vehicle.
        /// </summary>
        private Vehicle target;

        public string Id => "kappa_pride_car";
        public bool IsActive { get; private set; }

        public bool Execute(IEnumerable<string> args)
        {
            var argsIter = args?.GetEnumerator();
            var timer = HelperServices.inst.commandArgsReader.ReadFloat(argsIter, 120);
            // State is reset only on a fresh start. A repeat command while active just appends
            // another timer task.
            if (!IsActive)
            {
                lastCheckTime = checkPeriod;
                isInitPrimary = true;
                isInitSecondary = true;
                IsActive = true;
            }

            ActivateKappaPrideCarTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ActivateKappaPrideCarTimer(float timer)
        {
            HelperServices.inst.eventEmitter.ReplaceOrAddOnUpdateHandler(Id, OnUpdate);
            HelperServices.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    IsActive = false;
                    isInitPrimary = false;
                    isInitSecondary = false;
                    Tools.Log("kappa_pride_car ends");
                }

            }, false);

        }

        private void OnUpdate(object sender, float dt)
        {
            if (!IsActive) { return; }
            // Accumulates frame time until the period has passed. The tick that runs resets the
            // counter to 0, so at least one frame is skipped between color steps.
            if (lastCheckTime < checkPeriod)
            {
                lastCheckTime += dt;
                return;
            }
            lastCheckTime = 0f;

            Vehicle currentVeh = GTA.Game.Player.Character.LastVehicle;

            if (currentVeh == null || !currentVeh.Exists()) { return; }
            if (target != currentVeh)
            {
                target = currentVeh;
                isInitPrimary = true;
                isInitSecondary = true;
            }

            ValueTuple<Color, bool> resTup;

            resTup = TickColor(currentVeh.Mods.CustomPrimaryColor, isInitPrimary);
            currentVeh.Mods.CustomPrimaryColor = resTup.Item1;
            isInitPrimary = resTup.Item2;

            resTup = TickColor(currentVeh.Mods.CustomSecondaryColor, isInitSecondary);
            currentVeh.Mods.CustomSecondaryColor = resTup.Item1;
            isInitSecondary = resTup.Item2;

        }

        /// <summary>
        /// Returns the next color and whether the walk to the start color should continue.
        /// </summary>
        private (Color, bool) TickColor(Color color, bool isInit)
        {
            (int r, int g, int b) = (color.R, color.G, color.B);
            // During the walk, b drops by one and r rises by one per step toward 220. A g below 35
            // or an r above 220 jumps straight to its target.
            if (isInit && (b != 0 || g != 35 || r != 220))
            {
                if (b > 0) { b--; }
                g = (g > 35) ? g - 1 : 35;
                r = (r < 220) ? r + 1 : 220;
            }
            else
            {
                // From the start color the sum r+g+b stays at 255. For example, (220, 35, 0)
                // becomes (219, 36, 0), red keeps flowing into green until r is 0, and then green
                // flows into blue.
                isInit = false;
                if (r > 0 && b == 0) { r--; g++; }
                if (g > 0 && r == 0) { g--; b++; }
                if (b > 0 && g == 0) { b--; r++; }
            }
            return (Color.FromArgb(r, g, b), isInit);
        }

        public float DurationInSec => HelperServices.inst.scheduleManager.GetTimerTaskDurationInSec(Id);

        public void ForceEnd()
        {
            HelperServices.inst.scheduleManager.FinishImmediatlyTimerTask(Id);
        }
    }
}
