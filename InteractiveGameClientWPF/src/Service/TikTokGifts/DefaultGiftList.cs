using System.Collections.Generic;
using InteractiveGameClientWPF.Service.TikTokData;

namespace InteractiveGameClientWPF.Service.TikTokGifts
{
    /// <summary>
    /// The gift list used when neither the country's nor the "us" list could be downloaded. No
    /// gift catalogue ships with the app, so it is empty and the picker shows the cached gifts only.
    /// </summary>
    public static class DefaultGiftList
    {
        public static List<Gift> GetDefaultList()
        {
            return new List<Gift>();
        }
    }
}
