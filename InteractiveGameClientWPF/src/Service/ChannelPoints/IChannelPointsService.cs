/*
 * Manages channel point rewards per game and version. A PointsGameConfig, keyed by a GameNames
 * value plus a version string, can be loaded, saved and fetched. Rewards can be enabled or
 * disabled, and the custom and random sets can be updated or hidden. Reward titles are generated
 * from event or category ids, and a custom event id can be found from a title. GetGameConfig is
 * the synchronous lookup, while GetOrLoadGameConfig is awaitable.
 */
using HelperIO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service.ChannelPoints
{
    public interface IChannelPointsService
    {
        Task SaveGameConfig(GameNames gameID, string versionID);
        Task LoadGameConfig(GameNames gameID, string versionID);
        Task<PointsGameConfig> GetOrLoadGameConfig(GameNames gameID, string versionID);
        PointsGameConfig GetGameConfig(GameNames gameID, string versionID);

        Task<List<System.Exception>> EnableChannelPoints(GameNames gameEnumID, string versionID);
        Task DisableChannelPoints();

        Task UpdateChannelPointReward(GameNames gameEnumID, string versionID, CustomReward reward);
        Task UpdateCustomChannelPointRewards(GameNames gameEnumID, string versionID);
        Task UpdateRandomChannelPointRewards(GameNames gameEnumID, string versionID);

        /// <summary>
        /// Unlike the other hide calls, this one takes no game or version.
        /// </summary>
        Task HideLastEnabledChannelPointRewards();

        Task HideCustomChannelPointRewards(GameNames gameEnumID, string versionID);
        Task HideRandomChannelPointRewards(GameNames gameEnumID, string versionID);

        string GenerateEventRewardTitle(GameNames gameEnumID, string eventID);
        string GenerateCategoryRewardTitle(GameNames gameEnumID, string categoryID);
        string GetCustomEventIdByTitle(GameNames gameEnumID, string title);
    }
}
