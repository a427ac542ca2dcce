/*
 * Temporarily scales the local player's run speed by a coefficient and restores it when a timer
 * finishes. Execute reads the coefficient and duration. It then either sends them in a package to
 * every peer or applies them locally through ActivateChangeSpeedTimer. The isActive flag and
 * basePlayerSpeed are shared between the start of a change and the timer's finish callback, so the
 * base speed is captured once per active period.
 */
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class ChangeSpeed : IConsoleCommand
    {
        /// <summary>
        /// The constructor sets this to the most recently constructed instance, so other code can
        /// reach the command through it.
        /// </summary>
        public static ChangeSpeed sharedInstance;

        /// <summary>
        /// Run speed captured when no change was active; the finish callback writes it back.
        /// </summary>
        public float basePlayerSpeed;
        public bool isActive;

        public string Id => "change_speed";

        public ChangeSpeed()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> argsEnumerator = args?.GetEnumerator();
            // A missing coefficient defaults to 1, which leaves the speed unchanged, and a missing
            // duration defaults to 0 seconds.
            float speedCoeff = CommandsArgsReader.ReadFloat(argsEnumerator, 1f);
            int timer = CommandsArgsReader.ReadInt(argsEnumerator, 0);

            // While a change is active, Execute does nothing and still returns true, so the new
            // request is dropped rather than stacked.
            if (!isActive)
            {
                if (InteractiveMod.Settings.isAllPlayers)
                {
                    // The coefficient is widened to double before writing, so a receiver must read
                    // a double and then an int, in that order.
                    ZPackage package = new ZPackage();
                    package.Write((double)speedCoeff);
                    package.Write(timer);
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_ChangeSpeed", package);
                }
                else
                {
                    ActivateChangeSpeedTimer(speedCoeff, timer);
                }
            }

            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void ChangePlayerSpeed(Character player, float speed)
        {
            player.m_runSpeed = speed;
        }

        public void ActivateChangeSpeedTimer(float speedCoeff, int timer)
        {
            // The base is captured only when no change is active, so it is never taken from an
            // already scaled speed. For example, with base 7 and coefficient 2 the player runs at
            // 14; a later call with coefficient 3 still scales from 7 to 21.
            if (!isActive)
            {
                basePlayerSpeed = GameProxy.CurrentPlayer.m_runSpeed;

                LoggerFactory.Logger.Log($"Base player speed {basePlayerSpeed}");
                isActive = true;
            }

            Player player = GameProxy.CurrentPlayer;
            float forceSpeed = basePlayerSpeed * speedCoeff;

            ChangePlayerSpeed(player, forceSpeed);

            LoggerFactory.Logger.Log($"Change speed for {forceSpeed}");

            // The finish action restores basePlayerSpeed on whichever player is current when the
            // timer ends, then clears isActive so a new change can start.
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    ChangePlayerSpeed(GameProxy.CurrentPlayer, basePlayerSpeed);

                    LoggerFactory.Logger.Log($"Changed speed ends, default speed is set to {basePlayerSpeed}");
                    isActive = false;
                }
            }, false);
        }
    }
}
