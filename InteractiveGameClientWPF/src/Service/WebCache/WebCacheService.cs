/*
 * Keeps cached files on disk under the app's "cache" folder, with one subfolder per group name and
 * one file per id. Two JSON index files at the root map each group to an integer version and to
 * its last update time. LoadGroupVersions reads them into memory, and each save or update rewrites
 * a whole map, so loading first keeps earlier entries. Text is stored as is, single images as raw
 * bytes, and image batches as one binary file of PNG entries. One semaphore serializes index
 * access and text reads and writes; the image methods run without it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using HelperIO;
using InteractiveGameClientWPF.Service.WebCache.Data;
using InteractiveGameClientWPF.Utility;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.WebCache;

public class WebCacheService : IWebCacheService
{
    private readonly string cacheDirectory;
    private readonly string versionFilePath;
    private readonly string versionDataFilePath;
    private readonly SemaphoreSlim locker = new(1, 1);
    /// <summary>
    /// 20 * 1024 * 1024 = 20,971,520 bytes, checked against each PNG-encoded image in
    /// SaveImageBatch.
    /// </summary>
    private const int MAX_FILE_SIZE = 20 * 1024 * 1024;

    /// <summary>
    /// GroupName, Version
    /// </summary>
    private Dictionary<string, int> versions = new();
    /// <summary>
    /// Maps group name to its update record; filled by LoadGroupVersions and
    /// UpdateCacheChangedTime.
    /// </summary>
    private Dictionary<string, VersionData> versionsData = new();

    public WebCacheService()
    {
        cacheDirectory = HelperUpdater.GetAppPath("cache");
        versionFilePath = Path.Combine(cacheDirectory, "versions.json");
        versionDataFilePath = Path.Combine(cacheDirectory, "versions_data.json");
    }

    /// <summary>
    /// Rejects only null and ""; a whitespace name such as " " passes.
    /// </summary>
    static void ThrowIfArgNullOrEmpty(string param, string name)
    {
        if (param == null)
            throw new ArgumentNullException(name);
        if (param == "")
            throw new ArgumentException($"empty argument {name}");
    }
    

    /// <summary>
    /// An unknown group returns 0, the same as a stored version 0.
    /// </summary>
    public async Task<int> GetGroupVersion(string groupName)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        await locker.WaitAsync();
        try
        {
            if (versions.ContainsKey(groupName))
            {
                return versions[groupName];   
            }
            return 0;
        }
        finally
        {
            locker.Release();
        }
    }

    /// <summary>
    /// Returns the stored instance, so a later UpdateCacheChangedTime on the group changes the
    /// object the caller holds.
    /// </summary>
    public async Task<VersionData?> GetVersionDataOrNull(string groupName)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        await locker.WaitAsync();
        try
        {
            if (versionsData.ContainsKey(groupName))
            {
                return versionsData[groupName];   
            }
            return null;
        }
        finally
        {
            locker.Release();
        }
    }

    public async Task LoadGroupVersions()
    {
        await locker.WaitAsync();
        try
        {
            // Both files are read under one lock hold, so no save can slip in between them. A
            // malformed file throws out of here after the lock is released.
            await InternalLoadVersions();
            await InternalLoadVersionsData();
        }
        finally
        {
            locker.Release();
        }
    }

    private async Task InternalLoadVersions()
    {
        var dataRaw = await HelperUpdater.FileReadAllText(versionFilePath);
        // An empty file resets the map. When deserializing yields null, the map set earlier is
        // kept.
        if (dataRaw == "")
        {
            versions = new Dictionary<string, int>();
        }
        var obj = JsonConvert.DeserializeObject<Dictionary<string, int>>(dataRaw);
        if (obj != null)
        {
            versions = obj;
        }
    }
    
    private async Task InternalLoadVersionsData()
    {
        var dataRaw = await HelperUpdater.FileReadAllText(versionDataFilePath);
        if (dataRaw == "")
        {
            versionsData = new Dictionary<string, VersionData>();
        }
        var obj = JsonConvert.DeserializeObject<Dictionary<string, VersionData>>(dataRaw);
        if (obj != null)
        {
            versionsData = obj;
        }
    }

    /// <summary>
    /// Has no argument check or lock; callers that need them apply them before calling.
    /// </summary>
    public async Task CreateCacheDirectoryIfNoExist(string groupName)
    {
        var path = Path.Combine(cacheDirectory, groupName);
        await Task.Run(() => HelperUpdater.CreateDirectory(path, HelperLog.LogWithConsole));
    }

    public async Task SaveGroupVersion(string groupName, int version)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        await locker.WaitAsync();
        try
        {
            await CreateCacheDirectoryIfNoExist(groupName);
            // The whole map is written each time, not just this entry.
            versions[groupName] = version;
            await HelperUpdater.FileWriteObject(versionFilePath, versions);
        }
        finally
        {
            locker.Release();
        }
    }

    public async Task UpdateCacheChangedTime(string groupName)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        await locker.WaitAsync();
        try
        {
            await CreateCacheDirectoryIfNoExist(groupName);
            if (versionsData.ContainsKey(groupName))
            {
                // An existing record is updated in place, so holders of it from
                // GetVersionDataOrNull see the new ticks.
                versionsData[groupName].LastUpdateTimeUTC = DateTime.UtcNow.Ticks;
            }
            else
            {
                versionsData[groupName] = new VersionData()
                {
                    LastUpdateTimeUTC = DateTime.UtcNow.Ticks
                };
            }
            await HelperUpdater.FileWriteObject(versionDataFilePath, versionsData);
        }
        finally
        {
            locker.Release();
        }
    }

    private string GetGroupPath(string groupName, string fileId)
    {
        return Path.Combine(cacheDirectory, groupName, fileId);
    }

    /// <summary>
    /// Takes no lock. An empty or absent result from the read helper gives null. With OnLoad,
    /// EndInit decodes the whole stream at once, and Freeze lets the bitmap be used from other
    /// threads.
    /// </summary>
    public async Task<BitmapImage?> LoadImage(string groupName, string fileId)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        ThrowIfArgNullOrEmpty(fileId, nameof(fileId));
        var data = await HelperUpdater.FileReadAllBytes(GetGroupPath(groupName, fileId));
        if (data == null || data.Length == 0)
        {
            return null;
        }
        var bmp = new BitmapImage();
        bmp.BeginInit();
        bmp.StreamSource = new MemoryStream(data);
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.EndInit();
        bmp.Freeze();
        return bmp;
    }

    public async Task SaveImage(string groupName, string fileId, Stream imageStream)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        ThrowIfArgNullOrEmpty(fileId, nameof(fileId));
        await CreateCacheDirectoryIfNoExist(groupName);
        await HelperUpdater.FileWriteStream(GetGroupPath(groupName, fileId), imageStream);
    }

    /// <summary>
    /// Reads the layout SaveImageBatch writes: an int32 count, then, for each image, a
    /// length-prefixed UTF-8 key, an int32 byte size and that many PNG bytes. A missing file gives
    /// an empty map, and a repeated key keeps the last image. Runs on the thread pool without the
    /// lock or argument checks.
    /// </summary>
    public async Task<Dictionary<string, BitmapImage>> LoadImageBatch(string groupName, string fileId)
    {
        return await Task.Run(() =>
        {
            var path = GetGroupPath(groupName, fileId);
            if (!File.Exists(path))
            {
                return new Dictionary<string, BitmapImage>();
            }

            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            using var reader = new BinaryReader(stream, Encoding.UTF8, false);
            int count = reader.ReadInt32();
            Dictionary<string, BitmapImage> images = new Dictionary<string, BitmapImage>(count);
            var builder = new StringBuilder();
            try
            {
                builder.AppendLine($"binary reader: found {count} images");
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    if (key == null)
                    {
                        builder.AppendLine("binary reader: found invalid image key");
                        return images;
                    }
                    builder.AppendLine($"binary reader found key: {key}");
                    int size = reader.ReadInt32();
                    // ReadBytes returns fewer than size bytes if the file ends early.
                    var bytes = reader.ReadBytes(size);
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.StreamSource = new MemoryStream(bytes);
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    bmp.Freeze();
                    images[key] = bmp;
                    builder.AppendLine($"binary reader added: {key} {size}");
                }
                return images;
            }
            finally
            {
                // Logged in the finally, so the trace appears both on success and when a truncated
                // file makes a read throw.
                HelperLog.LogWithConsole("WebCacheService->LoadImageBatch log stack:\n" + builder);
            }
        });
    }

    /// <summary>
    /// Writes a placeholder count first and rewrites it at the end with the number of images
    /// actually written.
    /// </summary>
    public async Task SaveImageBatch(string groupName, string fileId, Dictionary<string, BitmapImage> images)
    {
        await Task.Run(async () =>
        {
            await CreateCacheDirectoryIfNoExist(groupName);
            var path = GetGroupPath(groupName, fileId);
            // FileMode.Create replaces any existing batch with the same id.
            using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            using var writer = new BinaryWriter(stream, Encoding.UTF8, false);
            writer.Write(0);
            var written = 0;
            var buffer = new byte[50 * 1024];
            foreach (var item in images)
            {
                try
                {
                    // Every bitmap is re-encoded as PNG, whatever its source format.
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(item.Value));
                    var ms = new MemoryStream();
                    encoder.Save(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    if (ms.Length > MAX_FILE_SIZE)
                    {
                        // An image over 20 MB is left out of the batch.
                        HelperLog.LogWithConsole($"WebCacheService->SaveImageBatch image {item.Key} skipped: size {ms.Length}");
                        continue;
                    }
                    writer.Write(item.Key);
                    // The size limit above keeps the length within int range, so this cast cannot
                    // overflow.
                    writer.Write((int)ms.Length);
                    int read;
                    // Copies the encoded image into the file in 50 KB chunks.
                    while ((read = ms.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, read);
                    }
                    written++;
                }
                catch (Exception e)
                {
                    // A failing image is logged and skipped, and written doesn't count it.
                    HelperLog.LogWithConsole($"WebCacheService->SaveImageBatch image {item.Key} error: {e}");
                }
            }
            // Example: of four images, one over the limit and one failing to encode leave a header
            // of 2 followed by two entries.
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(written);
        });
    }

    public async Task<string> LoadText(string groupName, string fileId)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        ThrowIfArgNullOrEmpty(fileId, nameof(fileId));
        await locker.WaitAsync();
        try
        {
            return await HelperUpdater.FileReadAllText(GetGroupPath(groupName, fileId));
        }
        finally
        {
            locker.Release();
        }
    }

    /// <summary>
    /// Shares the lock with the index methods, so text writes and version saves never overlap.
    /// </summary>
    public async Task SaveText(string groupName, string fileId, string text)
    {
        ThrowIfArgNullOrEmpty(groupName, nameof(groupName));
        ThrowIfArgNullOrEmpty(fileId, nameof(fileId));
        await locker.WaitAsync();
        try
        {
            await CreateCacheDirectoryIfNoExist(groupName);
            await HelperUpdater.FileWriteAllText(GetGroupPath(groupName, fileId), text);
        }
        finally
        {
            locker.Release();
        }
    }

    /// <summary>
    /// Распаковка кеша, который был из стартового набора или из файла
    /// </summary>
    public async Task SaveCustomCacheFromZip(Stream cacheStream)
    {
        // Сохраняем только если что-то получилось
        if (cacheStream == null)
        {
            return;
        }
        // Создаем папку, чтобы не было удаления кеша (расширить может только)
        await Task.Run(() => HelperUpdater.CreateDirectory(cacheDirectory, HelperLog.LogWithConsole));
        // Runs without the lock. The in-memory version maps are not reloaded here; they change
        // only through LoadGroupVersions or the save and update methods.
        await ZipFileUtility.ExtractZipSafe(cacheStream, cacheDirectory, true, HelperLog.LogWithConsole);
    }
}
