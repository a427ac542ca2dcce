/*
 * Grants god mode for a number of seconds through both the game console and a game-side flag. Both
 * are turned off when a timer task keyed by the given id finishes.
 */
using System.Collections.Generic;
using forest_mod.Helpers;
using global::ModHelper;
using global::ModHelper.Interfaces;

namespace forest_mod.Commands
{
    public class GodMode : IConsoleCommand
    {
        public virtual string Id => "player_godmode";

        public virtual bool Execute(IEnumerable<string> args)
        {
            CreateGodModTimer(
                CommandsArgsReader.ReadInt(args?.GetEnumerator(), 10),
                Id
                );
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Only the duration is checked, as an integer within 0 to 500.
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500, false);
        }

        /// <summary>
        /// Maps the flag onto the console command text "Godmode on" or "Godmode off".
        /// </summary>
        public static void SetGodMode(bool isNeedToBeGod)
        {
            string consoleCommand;
            if (isNeedToBeGod)
            {
                consoleCommand = "Godmode on";
            }
            else
            {
                consoleCommand = "Godmode off";
            }
            Game.RunConsoleCommand(consoleCommand);
        }

        public static void CreateGodModTimer(int timer, string id)
        {
            SetGodMode(true);
            WriteLogsEverywhere.Log($"Godmode set on");
            // Game.SetGodMode(true) runs only for the first activation under this id, while the
            // console command above is reissued every time.
            if (!ScheduleFactory.Instance.IsTaskExists(id))
            {
                Game.SetGodMode(true);
            }
            ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData
            {
                id = id,
                durationInSec = timer,
                finishAction = delegate
                {
                    Game.SetGodMode(false);
                    // Console god mode is switched off only when Game.IsGodModeFinished reports
                    // so, after the game-side flag has been cleared.
                    if (Game.IsGodModeFinished())
                    {
                        SetGodMode(false);
                    }
                    WriteLogsEverywhere.Log($"Godmode set off");
                }
            });
        }
    }
}
