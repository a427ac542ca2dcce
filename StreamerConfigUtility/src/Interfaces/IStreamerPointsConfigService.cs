using StreamerConfigUtility.Data;
using System.Threading.Tasks;

namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents service for manipulating streamer's points server configuration.
/// </summary>
public interface IStreamerPointsConfigService
{
    /// <summary>
    /// Sets server event configuration for reward identifier asynchronously.
    /// </summary>
    /// <param name="guid">User identifier.</param>
    /// <param name="rewardID">Reward identifier.</param>
    /// <param name="eventData">Server point event data.</param>
    /// <returns>Task.</returns>
    Task ServerSetEvent(string guid, string rewardID, ServerPointsEventData eventData);

    /// <summary>
    /// Sets server points configuration asynchronously.
    /// </summary>
    /// <param name="guid">User identifier.</param>
    /// <param name="data">Server points configuration.</param>
    /// <returns>Task.</returns>
    Task ServerSetConfig(string guid, IPointsServerConfig data);
}
