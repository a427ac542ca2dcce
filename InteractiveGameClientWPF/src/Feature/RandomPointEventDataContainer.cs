/*
 * A channel point reward container for random events. It copies cost and enabled state from a
 * reward and names itself from the game's category text.
 */
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.ChannelPoints;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature
{
    public class RandomPointEventDataContainer : BasePointEventDataContainer
    {
        [JsonIgnore]
        protected string gameName;

        public RandomPointEventDataContainer()
        {

        }

        public RandomPointEventDataContainer(CustomReward reward, string gameName)
        {
            this.gameName = gameName;
            // With a null reward, Reward, cost and isEnabled keep their defaults and only the game
            // name is stored.
            if (reward != null)
            {
                Reward = reward;
                this.cost = reward.Cost;
                this.isEnabled = reward.IsEnabled;
            }
        }

        /// <summary>
        /// Reads the localized category for Reward.EventID in the stored game, so it depends on
        /// both Reward and gameName being set.
        /// </summary>
        [JsonIgnore]
        public override string DisplayedName => Lang.Instance.SafeGetGameCategory(Reward.EventID, gameName);
    }
}
