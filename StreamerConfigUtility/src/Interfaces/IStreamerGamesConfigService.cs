using System.Threading.Tasks;

namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents service for manipulating streamer's games costs configuration.
/// </summary>
public interface IStreamerGamesConfigService
{
    /// <summary>
    /// Sets games cost configs asynchronously.
    /// </summary>
    /// <param name="guid">User identifier.</param>
    /// <param name="game">Game identifier.</param>
    /// <param name="category">Category identifier.</param>
    /// <param name="eventID">Event identifier.</param>
    /// <param name="cost">Event cost.</param>
    /// <returns>Task.</returns>
    Task SetEventCost(string guid, string game, string category, string eventID, int cost);

    /// <summary>
    /// Sets games cost configs asynchronously.
    /// </summary>
    /// <param name="guid">User identifier.</param>
    /// <param name="game">Game identifier.</param>
    /// <param name="data">Cost configuration.</param>
    /// <returns>Task.</returns>
    Task SetGameConfig(string guid, string game, IGameConfig data);

    /// <summary>
    /// Sets string game identifier asynchronously.
    /// </summary>
    /// <param name="guid">User identifier.</param>
    /// <param name="game">Game identifier.</param>
    /// <returns>Task.</returns>
    Task SetSelectedGame(string guid, string game);
}
