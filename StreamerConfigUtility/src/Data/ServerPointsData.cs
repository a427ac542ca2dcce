using System.Collections.Generic;

namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents server points configuration grouped by reward identifier.
/// </summary>
public class ServerPointsData
{
    /// <summary>
    /// Gets or sets event data map by reward identifier.
    /// </summary>
    public Dictionary<string, ServerPointsEventData> data = new();

    /// <summary>
    /// Creates deep copy of current server points configuration.
    /// </summary>
    /// <returns>Cloned configuration instance.</returns>
    public ServerPointsData DeepClone()
    {
        // Locks on the dictionary itself, so this only excludes writers that also lock the same
        // dictionary instance.
        lock (data)
        {
            var clone = new ServerPointsData();
            foreach (var kvp in data)
            {
                // Null entries become fresh empty event data, so a clone never contains null
                // values.
                clone.data[kvp.Key] = kvp.Value?.DeepClone() ?? new ServerPointsEventData();
            }

            return clone;
        }
    }
}
