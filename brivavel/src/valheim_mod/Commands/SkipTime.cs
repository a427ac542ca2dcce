/*
 * Moves the shared network time forward by a fixed amount. A client that is not the server asks
 * every peer through bft_SkipTime, and the server applies the jump itself with ZNet.SetNetTime.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class SkipTime : IConsoleCommand
    {
        public static SkipTime sharedInstance;

        public string Id => "player_skiptime";

        public SkipTime()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (!ZNet.instance.IsServer())
            {
                ZPackage package = new ZPackage();
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_SkipTime", package);
            }
            else
            {
                SkipHalfDay();
            }

            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public void SkipHalfDay()
        {
            double netTime = ZNet.instance.GetTimeSeconds();

            // Adds 1020 seconds, which the method name treats as half a day. SetNetTime takes an
            // absolute time, so the current time is read first and the sum is written back.
            const float halfDayIrl = 1020f;

            netTime += halfDayIrl;

            ZNet.instance.SetNetTime(netTime);
        }
    }
}
