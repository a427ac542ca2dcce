using System.Collections.Generic;

namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents event costs grouped by game-mode key and event id.
/// </summary>
public class CostPresetData
{
    /// <summary>
    /// Gets or sets event costs map by game-mode key and event id.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> data = new();

    /// <summary>
    /// Copies one event-cost map; int values need no deeper copy. A null map throws here.
    /// </summary>
    private Dictionary<string, int> DeepCloneEventData(Dictionary<string, int> eventData)
    {
        var clone = new Dictionary<string, int>();
        foreach (var kvp in eventData)
        {
            clone[kvp.Key] = kvp.Value;
        }

        return clone;
    }

    /// <summary>
    /// Creates deep copy of current cost preset data.
    /// </summary>
    /// <returns>Cloned preset data instance.</returns>
    public CostPresetData DeepClone()
    {
        // Only writers that lock the same dictionary instance are held off during the copy.
        lock (data)
        {
            var clone = new CostPresetData();

            foreach (var kvp in data)
            {
                // Each inner map is copied too, so editing a clone's costs never changes this
                // instance.
                clone.data[kvp.Key] = DeepCloneEventData(kvp.Value);
            }

            return clone;
        }
    }
}
