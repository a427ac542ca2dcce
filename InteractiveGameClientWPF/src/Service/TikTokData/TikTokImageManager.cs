/*
 * Loads trigger icons from the app's resources and caches them by trigger type, with a lock so
 * that concurrent callers share one cache.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using HelperIO;
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Service.TikTokData
{
    public class TikTokImageManager
    {
        private readonly object locker = new object();
        private readonly Dictionary<string, BitmapImage> loadedImages = new Dictionary<string, BitmapImage>();

        public BitmapImage GetImage(string triggerType)
        {
            if (triggerType == null)
            {
                // A null type is served the gift_fail image.
                return GetImage("gift_fail");
            }

            lock (locker)
            {
                if (loadedImages.ContainsKey(triggerType))
                {
                    return loadedImages[triggerType];
                }

                // A failed load stores null as well, so a missing image is logged only once and
                // later calls get null from the cache.
                loadedImages[triggerType] = LoadImage(triggerType);
                return loadedImages[triggerType];

            }
        }

        private BitmapImage LoadImage(string triggerType)
        {
            // For gift_fail, the URI ends in tiktok_trigger_gift_fail.png.
            var result = Tools.SafeLoadImage($"pack://application:,,,/Resources/ConfigImages/tiktok_trigger_{triggerType}.png", System.UriKind.Absolute);
            if (result == null)
            {
                HelperLog.LogWithConsole($"TikTokImageManager error: not found image {triggerType}");
            }

            return result;
        }
    }
}
