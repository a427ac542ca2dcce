/*
 * Turns on quick tree chopping and infinite energy for a number of seconds, then switches both off
 * when a timer task keyed by the command id finishes. On a Bolt client, ActivateQuickChop also
 * forwards the command to the server as a chat message, and NetExecute replays it there through
 * Execute. The client still applies the effect locally as well.
 */
using System.Collections.Generic;
using System.Text;
using Bolt;
using forest_mod.Commands.Interfaces;
using forest_mod.Helpers;
using forest_mod.Pacthers;
using forest_server_mod.Pacthers;
using global::ModHelper;
using global::ModHelper.Interfaces;
using TheForest.Utils;
using TheForest.Utils.Settings;
using UnityEngine;

namespace forest_mod.Commands
{
    internal class GivePlayerQuickTreeChop : IConsoleCommand, INetCommand
    {
        public string Id => "player_chopchop";

        public bool Execute(IEnumerable<string> args)
        {
            // Duration in seconds, with 10 passed as the fallback.
            int timer = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 10);
            ActivateQuickChop(timer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsIterator = args?.GetEnumerator();
            return CommandsValidator.IsValidFloat(argsIterator, 0f, 500f);
        }
        public void NetExecute(string version, IEnumerable<string> args)
        {
            Execute(args);
        }

        public void CreateQuickTreeChopTimer(int timer)
        {
            DamageTreePatcher.needToQucikCutTree = true;
            CoopServerCallbacksPatcher.IsEnableQuickCut = true;
            WriteLogsEverywhere.Log($"QuickTreeChop set to true");
            // Infinite energy is enabled only when no task with this id is running yet. The two
            // patcher flags above are set on every call.
            if (!ScheduleFactory.Instance.IsTaskExists(Id))
            {
                Game.SetInfiniteEnergy(true, true);
            }
            
            ScheduleFactory.Instance.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,
                finishAction = delegate
                {
                    DamageTreePatcher.needToQucikCutTree = false; 
                    CoopServerCallbacksPatcher.IsEnableQuickCut = false;
                    Game.SetInfiniteEnergy(false, true);
                    WriteLogsEverywhere.Log($"QuickTreeChop set to false");
                }
            });
        }

        public void ActivateQuickChop(int timer)
        {
            if (BoltNetwork.isClient)
            {
                LoggerFactory.Logger.Log("ActivateQuickChop try to send command to server");
                var chatEvent = ChatEvent.Create(GlobalTargets.OnlyServer);
                // The message is the prefix, then the id and the duration, each preceded by the
                // separator. A 10 second run yields the prefix, "player_chopchop" and "10".
                chatEvent.Message = new StringBuilder()
                    .Append(Game.NetCmdPrefix)
                    .Append($"{Game.NetCmdArgsSeparator}{Id}")
                    .Append($"{Game.NetCmdArgsSeparator}{timer}")
                    .ToString();
                LoggerFactory.Logger.Log($"Net cmd: {chatEvent.Message}");
                chatEvent.Send();
            }

            CreateQuickTreeChopTimer(timer);
        }
    }
}
