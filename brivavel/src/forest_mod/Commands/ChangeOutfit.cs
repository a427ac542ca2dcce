/*
 * Console command "random_outfit" puts a randomly chosen clothing item on the local player. The
 * constructor loads item groups once from "outfits" files into a name-to-list map. Execute takes a
 * group name and picks one entry from it. SetOutfit parses that entry as a numeric clothing id and
 * adds it through the player's clothing component.
 */
using ModHelper;
using ModHelper.Interfaces;
using forest_mod.Helpers;
using System.Collections.Generic;
using TheForest.Player.Clothing;
using TheForest.Utils;

namespace forest_mod.Commands
{
    class ChangeOutfit : IConsoleCommand
    {
        public virtual string Id => "random_outfit";

        /// <summary>
        /// Maps a group name to its list of clothing id strings. It is filled once per instance.
        /// </summary>
        private readonly Dictionary<string, List<string>> itemGroups;

        public ChangeOutfit()
        {
            itemGroups = HelperGroups.GenerateGroupsFromFiles("outfits");
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            var groupName = CommandsArgsReader.ReadString(args != null ? args.GetEnumerator() : null);
            // The indexer throws KeyNotFoundException for an unknown name. IsValidCommandArgs
            // checks the same key with ContainsKey.
            var itemsList = itemGroups[groupName];
            if (itemsList.Count == 0)
            {
                LoggerFactory.Logger.Log($"error: group {groupName} is empty");
                return false;
            }

            LoggerFactory.Logger.Log($"group size {itemsList.Count}");
            SetOutfit(UtilityRandom.GetRandomItemFromList(itemsList));
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var argsList = args != null ? args.GetEnumerator() : null;
            // The first argument must name an existing group and the second must be an integer
            // from 1 to 500. Neither check is skippable, so both arguments are required.
            return CommandsValidator.IsValidString(argsList, (name) => itemGroups.ContainsKey(name))
                && CommandsValidator.IsValidInt(argsList, 1, 500);
        }

        public void SetOutfit(string clothingId)
        {
            WriteLogsEverywhere.Log("Clothing Id is " + clothingId);
            var clothingOutfit = new List<int>();
            int value;
            // An entry that is not an integer leaves clothingOutfit empty, so the later check
            // skips adding it and logs a failure.
            if (int.TryParse(clothingId, out value))
            {
                var clothingItem = ClothingItemDatabase.ClothingItemById(value);
                ClothingItemDatabase.CombineClothingItemWithOutfit(clothingOutfit, clothingItem);
            }
            else
            {
                WriteLogsEverywhere.Log("Need to use int value Id");
            }

            // Visible clothing and arm state are refreshed only when the outfit is non-empty and
            // AddClothingOutfit reports success.
            if (clothingOutfit.Count > 0 && LocalPlayer.Clothing.AddClothingOutfit(clothingOutfit, true))
            {
                LocalPlayer.Clothing.RefreshVisibleClothing();
                LocalPlayer.Stats.CheckArmsStart();
                WriteLogsEverywhere.Log("Added outfit successfully");
                return;
            }
            WriteLogsEverywhere.Log("Add outfit failed");
        }
    }
}
