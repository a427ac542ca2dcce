/*
 * Calls DropItem on the current player's inventory. It reads no arguments and returns true
 * unconditionally.
 */
using brivavel.Commands.Interfaces;
using ModHelper;
using System.Collections.Generic;
using brivavel.Services;

namespace brivavel.Commands
{
    internal class DropSelectedItem : IInternalStandaloneCommand
    {
        public string Id => "drop_item";
        public bool IsValidCommandArgs(IEnumerable<string> args) => true;

        public bool Execute(IEnumerable<string> args)
        {
            GameUtils.GetCurrentPlayer().Inventory.DropItem();
            return true;
        }
    }
}
