/*
 * Console command "kick_to_sky" launches the player upward. Each accepted call starts a god-mode
 * timer, a periodic task that keeps overwriting the vertical velocity, and a timer task that stops
 * the push. A counter caps how many launches can be pending at once.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using forest_mod;
using forest_mod.Helpers;

namespace forest_mod.Commands
{
    class KickToSky : IConsoleCommand
    {
        public virtual string Id => "kick_to_sky";

        /// <summary>
        /// Counts launches accepted since the last finish, up to 3. Any finishing timer resets it
        /// to 0.
        /// </summary>
        private int stackCount = 0;

        public bool Execute(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // Arguments in order, with defaults: push duration 3 s, upward speed 20, god-mode
            // duration 5 s.
            var timer = CommandsArgsReader.ReadInt(argsList, 3);
            var speed = CommandsArgsReader.ReadFloat(argsList, 20f);
            var godModeTimer = CommandsArgsReader.ReadInt(argsList, 5);
            // A fourth call while three are pending is only logged, and Execute still returns
            // true.
            if (stackCount < 3)
            {
                stackCount++;
                CreateSpeedTimer(timer, speed, godModeTimer);
            }
            else
            {
                LoggerFactory.Logger.Log($"Kick in sky limit is reached: count {stackCount}");
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void CreateSpeedTimer(int timer, float speed, int timerGodMode)
        {
            // The "_god_mode" suffix gives the god-mode timer its own id, apart from the push
            // tasks registered under Id.
            GodMode.CreateGodModTimer(timerGodMode, Id + "_god_mode");
            var periodicData = new PeriodicTaskData
            {
                id = Id,
                periodInSec = 0.00f,
                periodicAction = () =>
                {
                    var playerRigidbody = TheForest.Utils.LocalPlayer.Rigidbody;
                    // Only the y component is replaced and x and z are kept, so the player keeps
                    // their horizontal motion while being pushed up at the given speed.
                    playerRigidbody.velocity = new UnityEngine.Vector3(playerRigidbody.velocity.x, speed, playerRigidbody.velocity.z);
                }
            };
            ScheduleFactory.Instance.NewPeriodicTask(periodicData);

            var timerData = new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = () => { 
                    // The counter is reset before the log line, so the logged count is 0.
                    this.stackCount = 0;
                    ScheduleFactory.Instance.RemovePeriodicTask(Id);
                    LoggerFactory.Logger.Log($"Kick in sky finished, count {stackCount}");
                }
            };
            ScheduleFactory.Instance.AppendTimerTask(timerData);
        }

    }
}
