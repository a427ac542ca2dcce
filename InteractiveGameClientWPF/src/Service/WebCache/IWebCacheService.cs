/*
 * Caches web assets in named groups. Each group has an integer version that can be loaded, read
 * and saved, plus a change time and VersionData returned by GetVersionDataOrNull. Images,
 * string-keyed image batches and text are saved and loaded by group name and file id.
 * SaveCustomCacheFromZip imports a cache from a zip stream, and every member returns a Task.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using HelperIO;
using InteractiveGameClientWPF.Service.WebCache.Data;

namespace InteractiveGameClientWPF.Service.WebCache
{
    public interface IWebCacheService
    {
        Task UpdateCacheChangedTime(string groupName);

        Task<int> GetGroupVersion(string groupName);
        Task LoadGroupVersions();
        Task SaveGroupVersion(string groupName, int version);

        Task<VersionData> GetVersionDataOrNull(string groupName);

        Task<BitmapImage> LoadImage(string groupName, string fileId);
        Task SaveImage(string groupName, string fileId, Stream image);

        Task<Dictionary<string, BitmapImage>> LoadImageBatch(string groupName, string fileId);
        Task SaveImageBatch(string groupName, string fileId, Dictionary<string, BitmapImage> images);

        Task<string> LoadText(string groupName, string fileId);
        Task SaveText(string groupName, string fileId, string text);

        Task SaveCustomCacheFromZip(Stream cacheData);
    }
}
