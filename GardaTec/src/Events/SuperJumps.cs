/*
 * Console command granting super jump for a timed period. Execute reads a duration in seconds
 * (default 30), sets isActive, registers OnUpdate under "super_jumps" and appends a timer task
 * whose finish action clears the flag. OnUpdate requests super jump every update while the flag is
 * set, so clearing the flag ends the effect without undoing anything.
 */
using EventsIO;
using GTA;
using GTA.Math;
using ModHelper;
using ModHelper.Interfaces;
using GardaTec.Services;
using System.Collections.Generic;
using GardaTec.Tools;

namespace GardaTec.Events
{
    internal class SuperJumps : IConsoleCommand
    {
        public string Id => "super_jumps";

        private readonly ServiceProvider serviceProvider = ServiceProvider.inst;

        private bool isActive = false;

        public bool Execute(IEnumerable<string> args)
        {
            var argsEnumerator = args?.GetEnumerator();

            var timer = serviceProvider.commandArgsReader.ReadInt(argsEnumerator, 30);

            if (!isActive) isActive = true;
            ActivateSuperJumpsTimer(timer);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        private void OnUpdate(object sender, float dt)
        {
            if (!isActive) return;
            Game.Player.SetSuperJumpThisFrame();
        }

        public void ActivateSuperJumpsTimer(int timer)
        {
            serviceProvider.eventEmitter.ReplaceOrAddOnUpdateHandler("super_jumps", OnUpdate);

            serviceProvider.scheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = Id,
                durationInSec = timer,

                finishAction = () =>
                {
                    isActive = false;
                    serviceProvider.logger.LogInfo("Super jumps ends");
                }
            });
        }
    }
}
