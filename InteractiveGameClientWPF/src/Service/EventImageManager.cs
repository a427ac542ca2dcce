/*
 * Maps event IDs to small WPF bitmaps for display, with a plain fallback image. GetImage loads the
 * JSON that maps IDs to image names once, on first use. It then loads each named PNG from the
 * application's resources and caches it per event ID. Unknown IDs and missing resources fall back
 * to a 1×1 dark image built in the constructor. All lookups and cache writes happen under a single
 * lock.
 */
using HelperIO;
using InteractiveGameClientWPF.HelperUI;
using Newtonsoft.Json;
using StreamerConfigUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Service
{
    public class EventImageManager : IEventImageManager
    {
        public EventImageManager()
        {
            try
            {
                // A failure here is only logged, which leaves defaultImage null for every
                // fallback.
                defaultImage = CreateDefaultImage();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"EventImageManager->ctor error: {e}");
            }
        }

        public BitmapImage GetImage(string eventID)
        {
            lock (locker)
            {
                if (!isLoaded)
                {
                    // The flag is set before loading, so a failed load is not retried on later
                    // calls and every ID then falls back to the default.
                    isLoaded = true;
                    LoadImagesData();
                }

                var imageName = GetImageName(eventID);
                if (imageName == null)
                {
                    // IDs missing from the mapping get the shared default image and are not added
                    // to the cache.
                    return defaultImage;
                }
                else if (loadedImages.ContainsKey(eventID))
                {
                    return loadedImages[eventID];
                }

                // The cache is keyed by event ID, so two IDs naming the same image each load and
                // keep their own copy. A failed resource load caches the default under that ID as
                // well.
                return loadedImages[eventID] = LoadImage(imageName);
            }
        }

        private BitmapImage CreateDefaultImage()
        {
            const int width = 1;
            const int height = 1;
            var image = new Bitmap(width, height);
            using (Graphics gfx = Graphics.FromImage(image))
            using (SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(47, 47, 54)))
                gfx.FillRectangle(brush, 0, 0, width, height);
            using (var memory = new MemoryStream())
            {
                image.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the pixels during EndInit, so the image stays usable after the
                // MemoryStream is disposed at the end of the using block.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        private void LoadImagesData()
        {
            try
            {
                var dataFile = Path.Combine(StreamerEventTypeConfigService.defaultPresetFolder, "event_type_background.json");
                using (var streamReader = new StreamReader(dataFile, Encoding.UTF8))
                {
                    eventImageNames = JsonConvert.DeserializeObject<Dictionary<string, string>>(streamReader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"EventImageManager->LoadImagesData error: {e}");
            }
        }

        /// <summary>
        /// Returns null when the ID has no mapping, which GetImage treats as a request for the
        /// default image.
        /// </summary>
        private string GetImageName(string eventID)
        {
            if (eventImageNames.ContainsKey(eventID))
            {
                return eventImageNames[eventID];
            }
            return null;
        }

        private BitmapImage LoadImage(string imageName)
        {
            // An image name x resolves to the resource Resources/EventTypeImages/x.png in the
            // application.
            string uriPath = $"pack://application:,,,/Resources/EventTypeImages/{imageName}.png";
            var image = Tools.SafeLoadImage(uriPath, UriKind.Absolute);
            if (image == null)
            {
                HelperLog.LogDebugWithConsole($"EventImageManager error: not found image {imageName}");
                return defaultImage;
            }
            return image;
        }

        private readonly BitmapImage defaultImage;
        private bool isLoaded = false;
        private readonly object locker = new object();
        private readonly Dictionary<string, BitmapImage> loadedImages = new Dictionary<string, BitmapImage>();
        private Dictionary<string, string> eventImageNames = new Dictionary<string, string>();
    }
}
