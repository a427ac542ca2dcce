/*
 * Resolves a name to an equipment or item index through the game catalogs. Any exception is logged
 * and becomes the None index, so callers compare against None instead of catching.
 */
using RoR2;
using System;

namespace ror2_interactive_mod
{
    public class HelperEquip
    {
        /// <summary>
        /// get EquipmentIndex by name
        /// </summary>
        public static EquipmentIndex GetEquipFromString(string name)
        {
            try
            {
                // An exception thrown here is logged and turned into EquipmentIndex.None below.
                return EquipmentCatalog.FindEquipmentIndex(name);
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("GetEquipFromString error: {0}", ex));
            }
            return EquipmentIndex.None;
        }

        /// <summary>
        /// get ItemIndex by name
        /// </summary>
        public static ItemIndex GetItemFromString(string name)
        {
            try
            {
                return ItemCatalog.FindItemIndex(name);
            }
            catch (Exception ex)
            {
                Tools.Log(string.Format("GetItemFromString error: {0}", ex));
            }
            return ItemIndex.None;
        }
    }
}
