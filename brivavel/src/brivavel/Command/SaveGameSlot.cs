/*
 * Saves the current game to a numbered slot given as the first argument, 1 by default, building
 * the slot name from that number and whether a multiplayer session is running, and passing that
 * name to SaveGame.Save.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;

/// <summary>
/// Command to save a game in a specific save slot
/// </summary>
namespace brivavel.Command
{
    class SaveGameSlot : IConsoleCommand
    {
        public string Id => "save";

        public bool Execute(IEnumerable<string> args)
        {
            var argValues = args?.GetEnumerator();
            int slotNum = CommandArgsReaderFactory.Reader.ReadInt(argValues, 1); // 1 2 3 etc

            SaveGameInSlot(slotNum);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void SaveGameInSlot(int slot)
        {
            SaveGame.Save(LoadSaveGameMenuCommon.GetSlotName(NetworkUtility.Instance.IsMultiplayer, slot));
        }
    }
}
