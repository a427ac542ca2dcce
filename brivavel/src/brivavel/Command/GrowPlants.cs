/*
 * Console command grow_all_plants that walks every crop plot known to PlantManager. For each slot
 * that holds a plant, it waters the slot and completes the plant's growth, then logs a single
 * line.
 */
using brivavel.Helper;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Command
{
    class GrowPlants : IConsoleCommand
    {
        public string Id => "grow_all_plants";

        public bool Execute(IEnumerable<string> args)
        {
            GrowAllPlants();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public void GrowAllPlants()
        {
            foreach (var item in PlantManager.allCropplots)
            {
                foreach (var slot in item.plantationSlots)
                {
                    // Slots may be null or may hold no plant, and both are skipped. Plots with no
                    // plants are therefore left as they are, and the log line is still written.
                    if (slot is not null && slot.plant != null)
                    {
                        slot.AddWater(true);
                        slot.plant.Complete();
                    }
                }
            }
            LoggerFactory.Logger.Log("Grow all plants");
        }
    }
}
