/*
 * Fetches the client's public IP with a short-lived cache, and downloads images into frozen WPF
 * bitmaps. Each download method passes HelperUpdater.DownloadFile a callback that decodes the
 * stream on the thread pool and stores the bitmap in a captured local. That bitmap is returned
 * only when the download state is finished.
 */
using HelperIO;
using HelperIO.Progress;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Utility
{
    public static class NetworkUtility
    {
        private static string cachedIP;
        private static DateTime lastIPFetch;

        public static async Task<string> GetPublicIPAddress()
        {
            cachedIP = await HerokuHelper.GetClientPublicIP();
            lastIPFetch = DateTime.Now;
            return cachedIP;
        }

        public static async Task<string> GetPublicIPAddressOrCached()
        {
            // Refetches when nothing is cached or the last fetch is over a minute old. For
            // example, a call 45 seconds after a fetch returns the cache, while a call 65 seconds
            // after goes to the network. The cache and its timestamp are static and shared by all
            // callers.
            if (string.IsNullOrEmpty(cachedIP) || (DateTime.Now - lastIPFetch).TotalMinutes > 1)
            {
                return await GetPublicIPAddress();
            }
            return cachedIP;
        }

        public static async Task<BitmapImage> DownloadImage(string url)
        {
            BitmapImage bitmapRes = null;

            var result = await HelperUpdater.DownloadFile(url, async (stream) =>
            {
                await Task.Run(() =>
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = stream;
                    // OnLoad decodes the whole stream during EndInit, so the bitmap stays usable
                    // after the stream is gone. Freeze lets threads other than the pool thread
                    // that built it use the bitmap.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    bitmapRes = bitmap;
                });
            }, HelperLog.LogWithConsole, null, timeoutInSec: 30);

            if (result != HelperUpdater.DownloadState.finished)
            {
                HelperLog.LogWithConsole($"Failed downloading {url} with state {result}");
                return null;
            }

            // Stays null if the callback never assigned a bitmap.
            return bitmapRes;
        }

        public static async Task<BitmapImage> DownloadImageWithWebpEncoder(string url, int timeoutInSec)
        {
            BitmapImage bitmapRes = null;

            var result = await HelperUpdater.DownloadFile(url, async (stream) =>
            {
                await Task.Run(async () =>
                {
                    // The whole stream is read into bytes and re-encoded as PNG before WPF decodes
                    // it.
                    byte[] pngBytes = ImageUtility.ConvertWebpToPng(await HelperUpdater.StreamToBytes(stream));
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = new MemoryStream(pngBytes);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    bitmapRes = bitmap;
                });
            }, HelperLog.LogWithConsole, null, timeoutInSec: timeoutInSec);

            if (result != HelperUpdater.DownloadState.finished)
            {
                HelperLog.LogWithConsole($"Failed downloading {url} with state {result}");
                return null;
            }

            return bitmapRes;
        }
    }
}
