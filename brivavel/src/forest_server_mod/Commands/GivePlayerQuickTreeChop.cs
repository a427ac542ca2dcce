/*
 * Turns on a server-wide quick-cut switch for a limited time. The network entry point reads a
 * duration in seconds, sets the static flag on the patcher, and queues a timer task on the shared
 * schedule whose finish action clears the flag again.
 */
using System.Collections.Generic;
using forest_mod.Commands.Interfaces;
using forest_server_mod.Helpers;
using forest_server_mod.Pacthers;
using ModHelper;

namespace forest_server_mod.Commands
{
    internal class GivePlayerQuickTreeChop : INetCommand
    {
        public virtual string Id => "player_chopchop";

        public void NetExecute(string version, IEnumerable<string> args)
        {
            // With no arguments, or an unparsable first one, the duration stays 120 seconds; "60"
            // gives 60.
            int timer = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 120);
            CreateQuickTreeChopTimer(timer);
        }

        public void CreateQuickTreeChopTimer(int timer)
        {
            CoopServerCallbacksPatcher.IsEnableQuickCut = true;
            LoggerFactory.Logger.Log("QuickTreeChop set to true");
            ScheduleFactory.Instance.AppendTimerTask(
                new TimerTaskData
                {
                    id = Id,
                    durationInSec = timer,
                    finishAction = delegate
                    {
                        CoopServerCallbacksPatcher.IsEnableQuickCut = false;
                        LoggerFactory.Logger.Log("QuickTreeChop set to false");
                    }
                }
            );
        }
    }
}
