using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

/// <summary>
/// Command to change player running and walking speed
/// </summary>
namespace brivavel.Command
{
    /// <summary>
    /// Stores base speeds across calls so the timer can restore them.
    /// </summary>
    class PlayerSpeed : IConsoleCommand
    {
        private float basePlayerWalkSpeed;
        private float basePlayerRunSpeed;
        private float currentSpeedCoef;
        private bool isActive;

        public string Id => "player_speed";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            CommandArgsReader reader = CommandArgsReaderFactory.Reader;
            float speed = reader.ReadFloat(argValues, 1.0f);
            // Arguments: multiplier (default 1.0), then timer duration (default 30).
            int time = reader.ReadInt(argValues, 30);

            ChangeSpeed(speed, time);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        /// <summary>
        /// Change speed of the player
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="timer"></param>
        public void ChangeSpeed(float speed, int timer)
        {
            if (this.currentSpeedCoef != speed)
            {
                // Need to reset timer if admin changed speed coef and timer still active
                LoggerFactory.Logger.Log(string.Format("current speed: {0} new speed {1} finish task", this.currentSpeedCoef, speed));
                ScheduleFactory.Instance.FinishImmediatlyTimerTask(this.Id);
            }

            // Get base speed for player if timer is not active
            if (!this.isActive)
            {
                // Bases are captured only while no boost is active; otherwise a boosted speed
                // would become the new base.
                this.basePlayerWalkSpeed = Game.FPPController.m_WalkSpeed;
                this.basePlayerRunSpeed = Game.FPPController.m_RunSpeed;

                LoggerFactory.Logger.Log(string.Format("Base Player Walk Speed: {0}, Run Speed: {1}", this.basePlayerWalkSpeed, this.basePlayerRunSpeed));

                // The coefficient is only recorded here, when no boost is active.
                this.currentSpeedCoef = speed;
                this.isActive = true;
            }
            
            // Set walk and running speed
            Game.FPPController.m_WalkSpeed = basePlayerWalkSpeed * speed;
            // Multiplies the stored base, not the current speed, so calls don't compound: base 4
            // with 1.5 gives 6, then with 2.0 gives 8.
            Game.FPPController.m_RunSpeed = basePlayerRunSpeed * speed;

            LoggerFactory.Logger.Log(string.Format("Player Walk Speed set: {0}, Run Speed: {1}", Game.FPPController.m_WalkSpeed, Game.FPPController.m_RunSpeed));

            // Launch timer to reset back changes after time
            ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData() {
                id = Id,
                durationInSec = timer,
                finishAction = () => {
                    // Restores the captured bases, not values derived from the current speed.
                    Game.FPPController.m_WalkSpeed = this.basePlayerWalkSpeed;
                    Game.FPPController.m_RunSpeed = this.basePlayerRunSpeed;
                    // Clearing this lets the next call capture fresh base speeds.
                    this.isActive = false;

                    LoggerFactory.Logger.Log(string.Format("Timer end. Walk Speed set: {0}, Run Speed: {1}", Game.FPPController.m_WalkSpeed, Game.FPPController.m_RunSpeed));
                }
            }, false);
        }
    }
}
