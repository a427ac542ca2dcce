/*
 * Triggers the game's "recall" console command. A client that is not the server sends the empty
 * bft_Recall RPC to every peer, while the server runs the command itself.
 */
using ModHelper.Interfaces;
using System.Collections.Generic;

namespace valheim_mod.Commands
{
    public class Recall : IConsoleCommand
    {
        public static Recall sharedInstance;

        public string Id => "player_recall";

        public Recall()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            // This branches on server role rather than on the all-players setting that most other
            // commands use.
            if (!ZNet.instance.IsServer())
            {
                ZPackage package = new ZPackage();
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_Recall", package);
            }
            else
            {
                SendRecall();
            }

            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        /// <summary>
        /// Runs the text through the game console, so the effect is whatever the game defines for
        /// "recall".
        /// </summary>
        public void SendRecall()
        {
            GameProxy.RunGameConsoleCommand("recall");
        }
    }
}
