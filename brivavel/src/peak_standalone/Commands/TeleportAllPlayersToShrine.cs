/*
 * On the master client, schedules a one second delayed teleport of every alive player to a point
 * two units in front of the current scout statue. Non-host clients return true without acting, and
 * a pending task with the same id blocks new requests. If a downward raycast from ten units above
 * the current statue hits nothing within twenty units, the previous statue is used instead.
 */
using ModHelper;
using ModHelper.Interfaces;
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace peak_standalone.Commands
{
    // ReSharper disable once UnusedType.Global
    internal class TeleportAllPlayersToShrine : IInternalStandaloneCommand, IHostNetworkCommand
    {
        public string Id => "teleport_all_to_shrine";
        public bool IsValidCommandArgs(IEnumerable<string> args) => throw new System.NotImplementedException();

        public bool Execute(IEnumerable<string> args)
        {
            return this.ExecuteHostAction(args, Character.localCharacter);
        }

        public bool ExecuteHostAction(IEnumerable<string> args, Character targetCharacter)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return true;
            }

            if (ServiceProvider.inst.scheduleManager.IsTaskExists(this.Id))
            {
                Utils.logger.LogWarn(this.Id + " spams too much. Old teleport is not finished");
                return true;
            }

            var shrinkInstance = MapHandler.CurrentScoutStatue;
            if (shrinkInstance == null)
            {
                Utils.logger.LogWarn(this.Id + " can't find not used Shrine. Skip teleporting.");
                // Returning false reports the command as not handled, unlike the non-host and
                // pending-task cases.
                return false;
            }

            if (!Physics.Raycast(shrinkInstance.transform.position + Vector3.up * 10.0f, Vector3.down, out _, 20))
            {
                shrinkInstance = MapHandler.PreviousScoutStatue;
            }

            // The target point is computed when the command runs and captured by the timer
            // callback, so later statue changes do not move it.
            var shrinePos = shrinkInstance.Center() + shrinkInstance.transform.forward.normalized * 2;
            ServiceProvider.inst.scheduleManager.NewTimerTask(new TimerTaskData
            {
                id = this.Id,
                durationInSec = 1.0f,
                finishAction = () =>
                {
                    foreach (var alivePlayer in GameUtils.AlivePlayers.ToArray())
                    {
                        GameUtils.TeleportPlayer(alivePlayer, shrinePos);
                    }
                }
            }, false);
            return true;
        }}
}
