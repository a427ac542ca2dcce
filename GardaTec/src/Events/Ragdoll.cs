/*
 * Console command "ragdoll". It ragdolls the player character for the number of seconds in the
 * first argument, 30 by default, and passes the time to the game in milliseconds, so 30 becomes
 * 30000.
 */
using GardaTec.Services;
using GTA;
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace GardaTec.Events
{
    class Ragdoll : IConsoleCommand
    {
        public virtual string Id => "ragdoll";

        public virtual bool Execute(IEnumerable<string> args)
        {
            var reader = args?.GetEnumerator();
            var timer = ServiceProvider.inst.commandArgsReader.ReadInt(reader, 30);

            Game.Player.Character.Ragdoll(timer * 1000, RagdollType.Normal);

            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }
    }
}
