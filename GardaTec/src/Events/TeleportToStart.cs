/*
 * Console command "teleport_to_start". It ignores its arguments, calls CharacterStartPosition on
 * the shared teleportation service and always reports success.
 */
using GardaTec.Services;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace GardaTec.Events
{
    class TeleportToStart : IConsoleCommand
    {
        public virtual string Id => "teleport_to_start";

        public virtual bool Execute(IEnumerable<string> args)
        {
            ActivateTeleportToStart();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void ActivateTeleportToStart()
        {
            var teleportationService = ServiceProvider.inst.teleportationService;
            teleportationService.CharacterStartPosition();
        }
    }
}
