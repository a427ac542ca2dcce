/*
 * Base for commands whose forwarding to other players follows the shared applyEffectsToAll
 * setting, the same for every such command.
 */
using peak_standalone.Commands.Interfaces;
using peak_standalone.Services;

namespace peak_standalone.Commands.Base
{
    internal abstract class SyncLocalCommand : INetworkSyncCommand
    {
        public bool NeedSendToOthers()
        {
            return SettingsManager.Data.applyEffectsToAll;
        }

        public bool IsValidCommandArgs(System.Collections.Generic.IEnumerable<string> args) => throw new System.NotImplementedException();
    }
}
