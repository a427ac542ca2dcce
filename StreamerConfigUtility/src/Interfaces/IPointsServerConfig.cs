using StreamerConfigUtility.Data;
using System.Collections.Generic;

namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents server points configuration by reward identifier.
/// </summary>
public interface IPointsServerConfig
{
    /// <summary>
    /// Gets server event by reward identifier.
    /// </summary>
    /// <param name="rewardID">Reward identifier.</param>
    /// <returns>Server point event data.</returns>
    ServerPointsEventData GetEventByRewardID(string rewardID);

    /// <summary>
    /// Updates server event by reward identifier.
    /// </summary>
    /// <param name="rewardID">Reward identifier.</param>
    /// <param name="data">Server point event data.</param>
    void UpdateEventByRewardID(string rewardID, ServerPointsEventData data);

    /// <summary>
    /// Gets all server events.
    /// </summary>
    /// <returns>Server events map.</returns>
    Dictionary<string, ServerPointsEventData> GetEvents();

    /// <summary>
    /// Converts configuration to JSON string.
    /// </summary>
    /// <returns>JSON string.</returns>
    string ConfigToJsonString();

    /// <summary>
    /// Creates deep copy of current configuration.
    /// </summary>
    /// <returns>Cloned configuration instance.</returns>
    IPointsServerConfig DeepClone();
}
