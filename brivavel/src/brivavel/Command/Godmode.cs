/*
 * Console command "player_god" that turns on the game's god mode flag and schedules a timer task,
 * keyed by the command id, whose finish action turns the flag and the local active marker back
 * off.
 */
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;

namespace brivavel.Command
{
    /// <summary>
    /// Command to  set the game in godmod for a specific time
    /// </summary>
    internal class Godmode : ModHelper.Interfaces.IConsoleCommand
    {
        public virtual string Id { get; } = "player_god";

        /// <summary>
        /// Set on each run and cleared only by the timer's finish action. It gates nothing but a
        /// log line.
        /// </summary>
        private bool isActive = false;

        public virtual bool Execute(IEnumerable<string> args)
        {
            IEnumerator<string> args2 = args?.GetEnumerator();
            CommandArgsReader commandArgsReader = Helper.CommandArgsReaderFactory.Reader;
            // Duration in seconds, 30 when no number is given.
            int timer = commandArgsReader.ReadInt(args2, 30);
            if (!this.isActive)
            {
                Helper.LoggerFactory.Logger.Log("Godmode active was false");
                this.isActive = true;
            }
            this.CreateGodmodeTimer(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public void CreateGodmodeTimer(int timer)
        {
            Cheats.m_GodMode = true;
            Helper.LoggerFactory.Logger.Log("Godemode is set to true");

            // The task carries the command id. God mode stays on until its finish action runs
            // after durationInSec seconds.
            Helper.ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData()
            {
                id = this.Id,
                durationInSec = timer,
                finishAction = () =>
                {
                    Cheats.m_GodMode = false;
                    this.isActive = false;
                    Helper.LoggerFactory.Logger.Log("Godemode is set to false");
                }
            }, false);
        }
    }
}
