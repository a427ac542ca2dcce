/*
 * Builds the gift catalog: it fetches the current gift list, merges it with the last-used list
 * kept in the web cache, and downloads pictures for gifts that lack one or whose data changed.
 * LoadGifts runs the whole pipeline under a one-slot semaphore, then rebuilds the id lookups from
 * GiftsData. The pipeline order is download list, validate, load cached list, diff, merge, save
 * list, load cached images, download missing images, assign images, save images, sort, then mark
 * deprecated gifts. The isGiftsInfoLoaded flag stops the pipeline from running again after it
 * succeeds, and a failure clears the flag so a later call retries. The lookup methods read the
 * dictionaries without the lock, and LoadGifts replaces them with new instances instead of
 * changing them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HelperIO.Progress;
using HelperIO;
using System.Windows.Media.Imaging;
using System.IO;
using InteractiveGameClientWPF.Utility;
using InteractiveGameClientWPF.Service.TikTokData;
using SoundUtility;
using InteractiveGameClientWPF.Service.WebCache;
using System.Windows;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;

namespace InteractiveGameClientWPF.Service.TikTokGifts
{
    public class TikTokGiftsService
    {
        /// <summary>
        /// Group and file names in the web cache: one group holds the per-language gift info JSON,
        /// and the other holds the single image batch stored under the batch file id.
        /// </summary>
        private const string TIKTOK_CACHE_GIFT_IMAGES_GROUP = "tiktok_gifts";
        private const string TIKTOK_CACHE_GIFTS_INFO_GROUP = "tiktok_gifts_info";
        private const string TIKTOK_CACHE_GIFTS_FILE_ID = "gifts_batch_v1";
        /// <summary>
        /// Gift id to display name, rebuilt from GiftsData after each LoadGifts call.
        /// </summary>
        public IReadOnlyDictionary<string, string> GiftsNames { get; private set; } = new Dictionary<string, string>();
        public List<ImageContainer> GiftsData { get; private set; } = new List<ImageContainer>();
        public IReadOnlyDictionary<string, ImageContainer> GiftsContainerStorage { get; private set; } = new Dictionary<string, ImageContainer>();

        /// <summary>
        /// Set before the pipeline runs, so a later LoadGifts returns early; reset only in the
        /// catch block.
        /// </summary>
        private bool isGiftsInfoLoaded = false;
        /// <summary>
        /// Serializes LoadGifts with GetGiftsDataShallowCopy so a caller never copies GiftsData
        /// while the pipeline is rebuilding it.
        /// </summary>
        private readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Static, and assigned only inside InternalLoadGifts, so both placeholders stay null until
        /// the first load reaches that point.
        /// </summary>
        private static BitmapImage failedGiftPlaceholder;
        private static BitmapImage deprecatedGiftPlaceholder;

        /// <summary>
        /// ToArray copies the list under the lock, but the ImageContainer objects are shared, so
        /// later changes to an item's fields are visible through the copy.
        /// </summary>
        public async Task<ImageContainer[]> GetGiftsDataShallowCopy()
        {
            await asyncLocker.WaitAsync();
            try
            {
                return GiftsData.ToArray();
            }
            finally
            {
                asyncLocker.Release();
            }
        }
        /// <summary>
        /// A null or unknown id gets the deprecated picture straight from the image manager, not
        /// the static placeholder, so this works even before any load.
        /// </summary>
        public BitmapImage GetCachedGiftImage(string giftId)
        {
            if (giftId != null && GiftsContainerStorage.TryGetValue(giftId, out ImageContainer imageContainer))
            {
                return imageContainer.image;
            }
            else
            {
                return ServiceProvider.GetInstance().GetTikTokImageManager().GetImage("gift_deprecated");
            }
        }
        /// <summary>
        /// Returns 0 for a null or unknown id and for a container whose gift is null.
        /// </summary>
        public int GetCachedGiftCost(string giftId)
        {
            if (giftId != null && GiftsContainerStorage.TryGetValue(giftId, out ImageContainer imageContainer))
            {
                return imageContainer.gift?.cost ?? 0;
            }
            else
            {
                return 0;
            }
        }
        public async Task LoadGifts()
        {
            await asyncLocker.WaitAsync();
            try
            {
                await InternalLoadGifts();
                // ToDictionary throws on a repeated id; the merged list has unique ids because
                // both source lists are de-duplicated and new gifts are only those whose id is
                // absent from the last-used list.
                GiftsNames = GiftsData.ToDictionary(item => item.gift.id, item => item.gift.name);
                GiftsContainerStorage = GiftsData.ToDictionary(item => item.gift.id, item => item);
                HelperLog.LogWithConsole($"TikTokGiftsService->LoadGifts got data {GiftsData.Count} and names {GiftsNames.Count}");
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Does all the work without touching the lock; LoadGifts must hold the semaphore before
        /// calling it.
        /// </summary>
        private async Task InternalLoadGifts()
        {
            if (isGiftsInfoLoaded)
            {
                return;
            }
            isGiftsInfoLoaded = true;
            try
            {
                TikTokImageManager imageManager = ServiceProvider.GetInstance().GetTikTokImageManager();
                failedGiftPlaceholder = imageManager.GetImage("gift_fail");
                deprecatedGiftPlaceholder = imageManager.GetImage("gift_deprecated");
                // The country code picks which gift list is downloaded, while the language code
                // names the cached info file below.
                HerokuHelper.CountryData countryInfo = await HerokuHelper.GetClientCountry("US", "en");
                // ========= Actual gifts =========
                List<Gift> actualGiftsInfo = await DownloadActualGiftsInfo(countryInfo.countryCode.ToLowerInvariant());
                // Fallback chain when a download fails or is empty: the country list, then the
                // "us" list, then the built-in default list, so the pipeline always continues with
                // some gifts.
                if (actualGiftsInfo.Count == 0)
                {
                    HelperLog.LogWithConsole("TikTokGiftsService->LoadGifts warn: found 0 gifts, try to load us");
                    actualGiftsInfo = await DownloadActualGiftsInfo("us"); // again
                    if (actualGiftsInfo.Count == 0)
                    {
                        HelperLog.LogWithConsole("TikTokGiftsService->LoadGifts warn: found 0 us gifts, try to load hardcoded us");
                        actualGiftsInfo = DefaultGiftList.GetDefaultList();
                    }
                }
                // De-duplication must come before the diff and the merge, which key dictionaries
                // by id and assume every id is non-empty.
                ValidateAndRemoveGiftDuplicates(actualGiftsInfo, "(actual gifts block)");
                // ========= Cached gifts =========
                string giftsInfoFileId = $"gifts_info_{countryInfo.langCode}.json";
                // A missing or unreadable cache file gives an empty list, so on a first run every
                // downloaded gift counts as new.
                List<Gift> lastUsedGiftsInfo = await LoadLastUsedGiftsInfo(giftsInfoFileId);
                ValidateAndRemoveGiftDuplicates(lastUsedGiftsInfo, "(last used gifts block)");
                // ========= Compare and Merge =========
                GetGiftsDiff(lastUsedGiftsInfo, actualGiftsInfo, out List<Gift> newGifts, out List<Gift> updatedGifts, out HashSet<string> deprecatedGifts);
                // The merge edits the cached Gift objects of updated gifts in place, so
                // lastUsedGiftsInfo already holds the new url, name and cost when the loops below
                // read it.
                List<Gift> mergedGifts = MergeGiftsInfo(lastUsedGiftsInfo, newGifts, updatedGifts);
                // ========= Cache =========
                await CacheGiftsInfo(mergedGifts, giftsInfoFileId);
                // ========= Images =========
                Dictionary<string, BitmapImage> cachedImages = await LoadGiftImagesFromCache();
                // One url per gift id; later assignments overwrite earlier ones, so a gift listed
                // twice is downloaded once.
                Dictionary<string, string> giftIdWithUrl = [];
                // ========= Download missing images =========
                // from last used
                foreach (Gift oldGift in lastUsedGiftsInfo)
                {
                    // A cached gift whose picture is missing from the image batch is fetched
                    // again, including deprecated gifts.
                    if (!cachedImages.ContainsKey(oldGift.id))
                    {
                        giftIdWithUrl[oldGift.id] = oldGift.url;
                    }
                }
                // updated and new gifts
                foreach (Gift updatedGift in updatedGifts)
                {
                    // Updated gifts are always fetched again, even when only the name or cost
                    // changed.
                    giftIdWithUrl[updatedGift.id] = updatedGift.url;
                }
                foreach (Gift newGift in newGifts)
                {
                    giftIdWithUrl[newGift.id] = newGift.url;
                }
                // download
                Dictionary<string, BitmapImage> downloadedImages = await DownloadGiftImages(giftIdWithUrl);
                // ========= Final images assignment =========
                GiftsData = new List<ImageContainer>(mergedGifts.Count);
                foreach (Gift gift in mergedGifts)
                {
                    // A downloaded picture wins over a cached one, so an updated gift whose url
                    // changed shows its fresh picture; the cached one is used when no download
                    // succeeded.
                    if (!downloadedImages.TryGetValue(gift.id, out BitmapImage image) || image == null)
                    {
                        cachedImages.TryGetValue(gift.id, out image);
                    }
                    // A gift with neither a downloaded nor a cached picture shows the fail
                    // placeholder and is left out of the image cache below.
                    image ??= failedGiftPlaceholder;
                    GiftsData.Add(new ImageContainer
                    {
                        gift = gift,
                        image = image,
                    });
                }

                // ========= Caching additional images =========
                Dictionary<string, BitmapImage> cacheStorage = GiftsData
                    .Where(item => item.image != failedGiftPlaceholder && item.image != deprecatedGiftPlaceholder)
                    .ToDictionary(item => item.gift.id, item => item.image);
                // Saves the batch only when something changed; for example, a cache of 100 images
                // with two newly failed downloads gives 98 cacheable entries, and the count
                // mismatch forces a save.
                if (updatedGifts.Count > 0 || newGifts.Count > 0 || cachedImages.Count != cacheStorage.Count)
                {
                    await CacheGiftImages(cacheStorage);
                }

                // ========= Last preparations =========
                GiftsData.Sort(SortImageContainer);
                // This runs after the image batch is saved, so deprecated gifts keep their real
                // pictures in the cache while the app shows the deprecated placeholder for them.
                foreach (var item in GiftsData)
                {
                    if (deprecatedGifts.Contains(item.gift.id))
                    {
                        item.isDeprecated = true;
                        item.image = deprecatedGiftPlaceholder;
                    }
                }
                // ====================================
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->LoadGiftsWithTikTok error: {ex}");
                // Errors are logged and swallowed; GiftsData keeps whatever it held when the
                // exception hit, and LoadGifts still rebuilds the lookups from it.
                isGiftsInfoLoaded = false;
            }
        }
        /// <summary>
        /// Expects a JSON object with a "gifts" array; any download state other than finished, or a
        /// body without that array, gives an empty list.
        /// </summary>
        private async Task<List<Gift>> DownloadActualGiftsInfo(string langKey)
        {
            List<Gift>? giftsResult = null;
            var state = await HelperUpdater.DownloadFile(
                $"https://storage.example/releases/download/tt_cache/gifts_data_{langKey}.json",
                async (stream) =>
                {
                    using var streamReader = new StreamReader(stream);
                    var container = new { gifts = new List<Gift>() };
                    // The anonymous container only shapes the JSON; the result comes from the
                    // deserialized copy, and a null result leaves giftsResult null.
                    var data = JsonConvert.DeserializeAnonymousType(await streamReader.ReadToEndAsync(), container);
                    giftsResult = data?.gifts;
                },
                HelperLog.LogWithConsole,
                null,
                true,
                30);
            if (state != HelperUpdater.DownloadState.finished)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->DownloadActualGiftsInfo error: status {state}");
                return [];
            }
            return giftsResult ?? [];
        }
        /// <summary>
        /// Changes the list in place: null gifts and gifts with empty or repeated ids are removed,
        /// and empty names become "name_error".
        /// </summary>
        private void ValidateAndRemoveGiftDuplicates(List<Gift> source, string prefix)
        {
            if (source == null || source.Count == 0)
            {
                return;
            }
            HashSet<string> uniqueItems = [];
            int removedItemsCount = 0;
            // Walking backwards keeps RemoveAt from shifting the unvisited items, and the last
            // occurrence of an id wins; for example, ids [a, b, a] become [b, a] with one removal
            // logged.
            for (int i = source.Count - 1; i >= 0; i--)
            {
                Gift gift = source[i];
                if (gift == null)
                {
                    HelperLog.LogWithConsole($"TikTokGiftsService->ValidateAndRemoveGiftDuplicates {prefix} unexpected null gift");
                    source.RemoveAt(i);
                }
                else if (string.IsNullOrEmpty(gift.id) || uniqueItems.Contains(gift.id))
                {
                    // Only empty-id and duplicate removals are counted; null gifts are logged on
                    // their own line instead.
                    removedItemsCount++;
                    source.RemoveAt(i);
                }
                else
                {
                    uniqueItems.Add(gift.id);
                    if (string.IsNullOrEmpty(gift.name))
                    {
                        gift.name = "name_error";
                    }
                }
            }
            if (removedItemsCount > 0)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->ValidateAndRemoveGiftDuplicates {prefix} removed: {removedItemsCount} gifts");
            }
        }
        /// <summary>
        /// Any failure to read or parse the cached text is logged and treated as an empty list.
        /// </summary>
        private async Task<List<Gift>> LoadLastUsedGiftsInfo(string fileId)
        {
            var webCacheService = ServiceProvider.GetInstance().GetWebCacheService();
            try
            {
                return JsonConvert.DeserializeObject<List<Gift>>(
                    await webCacheService.LoadText(TIKTOK_CACHE_GIFTS_INFO_GROUP, fileId))
                    ?? [];
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->LoadLastUsedGiftsInfo error: {ex}");
                return [];
            }
        }
        // returns new OR updated gifts
        private void GetGiftsDiff(List<Gift> lastUsedGiftsInfo, List<Gift> actualGiftsInfo, out List<Gift> newGifts, out List<Gift> updateGifts, out HashSet<string> deprecatedGifts)
        {
            newGifts = [];
            updateGifts = [];
            deprecatedGifts = [];
            // O(n) s:O(n)
            Dictionary<string, Gift> lastUsedGiftsStorage = [];
            // If ids repeat, the later gift wins; the callers de-duplicate first, so each id
            // appears once.
            foreach (Gift gift in lastUsedGiftsInfo)
            {
                lastUsedGiftsStorage[gift.id] = gift;
            }
            foreach (Gift gift in actualGiftsInfo)
            {
                if (lastUsedGiftsStorage.TryGetValue(gift.id, out Gift lastUsedGift))
                {
                    // Checks run in the order url, name, cost, so a gift enters updateGifts at
                    // most once, logged under the first difference found.
                    if (lastUsedGift.url != gift.url)
                    {
                        HelperLog.LogWithConsole($"TikTokGiftsService->GetGiftsDiff: gift with id {gift.id} and name {gift.name} changed url");
                        updateGifts.Add(gift);
                    }
                    else if (lastUsedGift.name != gift.name)
                    {
                        HelperLog.LogWithConsole($"TikTokGiftsService->GetGiftsDiff: gift with id {gift.id} and name {lastUsedGift.name} changed name to {gift.name}");
                        updateGifts.Add(gift);
                    }
                    else if (lastUsedGift.cost != gift.cost)
                    {
                        HelperLog.LogWithConsole($"TikTokGiftsService->GetGiftsDiff: gift with id {gift.id} and name {lastUsedGift.name} changed cost from {lastUsedGift.cost} to {gift.cost}");
                        updateGifts.Add(gift);
                    }
                }
                else
                {
                    HelperLog.LogWithConsole($"TikTokGiftsService->GetGiftsDiff: new gift found with id {gift.id} and name {gift.name}");
                    newGifts.Add(gift);
                }
            }
            // deprecated
            Dictionary<string, Gift> actualGiftsStorage = [];
            // A second lookup over the fresh list finds cached gifts that the server no longer
            // lists.
            foreach (Gift gift in actualGiftsInfo)
            {
                actualGiftsStorage[gift.id] = gift;
            }
            foreach (Gift gift in lastUsedGiftsInfo)
            {
                if (!actualGiftsStorage.ContainsKey(gift.id))
                {
                    deprecatedGifts.Add(gift.id);
                }
            }
        }
        /// <summary>
        /// The result keeps the cached order, appends new gifts, and keeps deprecated gifts, so the
        /// saved info file still lists them.
        /// </summary>
        private List<Gift> MergeGiftsInfo(List<Gift> oldGifts, List<Gift> newGifts, List<Gift> updatedGifts)
        {
            List<Gift> merged = new List<Gift>(oldGifts.Count + newGifts.Count);
            Dictionary<string, Gift> map = new Dictionary<string, Gift>(oldGifts.Count);
            // The id map is built only when there are updates to apply, which saves work on the
            // usual no-change load.
            bool hasUpdatedGifts = updatedGifts.Count > 0;
            foreach (var item in oldGifts)
            {
                merged.Add(item);
                if (hasUpdatedGifts)
                {
                    map[item.id] = item;
                }
            }
            foreach (var item in newGifts)
            {
                merged.Add(item);
            }
            foreach (var item in updatedGifts)
            {
                if (map.TryGetValue(item.id, out var g))
                {
                    // The cached Gift object is overwritten in place rather than replaced, so
                    // every reference to it sees the new values.
                    g.url = item.url;
                    g.name = item.name;
                    g.cost = item.cost;
                }
            }
            return merged;
        }
        /// <summary>
        /// A failed save is logged and ignored; the next load then compares against the older
        /// cached list.
        /// </summary>
        private async Task CacheGiftsInfo(List<Gift> gifts, string fileId)
        {
            var webCacheService = ServiceProvider.GetInstance().GetWebCacheService();
            try
            {
                string content = JsonConvert.SerializeObject(gifts);
                await webCacheService.SaveText(TIKTOK_CACHE_GIFTS_INFO_GROUP, fileId, content);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->CacheGiftsInfo error: {ex}");
            }
        }
        /// <summary>
        /// Any cache error is logged and treated as an empty cache, which sends every gift's
        /// picture to be downloaded.
        /// </summary>
        private async Task<Dictionary<string, BitmapImage>> LoadGiftImagesFromCache()
        {
            try
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->LoadGiftImagesFromCache");
                var webCacheService = ServiceProvider.GetInstance().GetWebCacheService();
                return await webCacheService.LoadImageBatch(TIKTOK_CACHE_GIFT_IMAGES_GROUP, TIKTOK_CACHE_GIFTS_FILE_ID);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->LoadGiftImagesFromCache error: {ex}");
                return [];
            }
        }
        /// <summary>
        /// An empty or null batch is not written, so a load with no usable pictures leaves the
        /// earlier cache in place.
        /// </summary>
        private async Task CacheGiftImages(Dictionary<string, BitmapImage> images)
        {
            HelperLog.LogWithConsole($"TikTokGiftsService->CacheGiftImages");
            if (images == null || images.Count == 0)
            {
                return;
            }
            try
            {
                var webCacheService = ServiceProvider.GetInstance().GetWebCacheService();
                HelperLog.LogWithConsole($"TikTokGiftsService->CacheGiftImages start caching");
                await webCacheService.SaveImageBatch(TIKTOK_CACHE_GIFT_IMAGES_GROUP, TIKTOK_CACHE_GIFTS_FILE_ID, images);
                HelperLog.LogWithConsole($"TikTokGiftsService->CacheGiftImages is finished");
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->CacheGiftImages error: {ex}");
            }
        }
        /// <summary>
        /// Sorts by cost ascending and then by name; names are non-empty here because validation
        /// filled any blank ones.
        /// </summary>
        private int SortImageContainer(ImageContainer item1, ImageContainer item2)
        {
            int item1Cost = item1.gift.cost;
            int item2Cost = item2.gift.cost;
            if (item1Cost != item2Cost)
            {
                return item1Cost.CompareTo(item2Cost);
            }
            // The string CompareTo call uses culture-sensitive ordering, so gifts of equal cost
            // are ordered by the current culture.
            return item1.gift.name.CompareTo(item2.gift.name);
        }
        /// <summary>
        /// Downloads in blocks of up to 10 parallel requests; the result also holds null entries
        /// for failed downloads, which the caller replaces with cached pictures or a placeholder.
        /// </summary>
        private async Task<Dictionary<string, BitmapImage>> DownloadGiftImages(Dictionary<string, string> giftIdWithUrl)
        {
            int total = giftIdWithUrl.Count;
            HelperLog.LogWithConsole($"TikTokGiftsService->DownloadGiftImages count {total}");
            int successed = 0;
            Dictionary<string, BitmapImage> result = [];
            // Each download runs on a pool thread via Task.Run, so the success counter is raised
            // with Interlocked to avoid lost increments.
            async Task<(string id, BitmapImage image)> TTT(string id, string url)
            {
                return await Task.Run(async () =>
                {
                    BitmapImage result = await NetworkUtility.DownloadImageWithWebpEncoder(url, 10);
                    if (result != null)
                    {
                        Interlocked.Increment(ref successed);
                    }
                    return (id, result);
                });
            }
            List<KeyValuePair<string, string>> targetList = giftIdWithUrl.ToList();
            int processed = 0;
            // The index moves forward by 10 only at the end of a block; for example, 25 urls give
            // blocks of 10, 10 and 5.
            for (int i = 0; i < total;)
            {
                List<Task<(string id, BitmapImage image)>> tasks = [];
                for (int j = 0; j < 10; j++)
                {
                    if (i + j >= total)
                    {
                        break;
                    }
                    var item = targetList[i + j];
                    tasks.Add(TTT(item.Key, item.Value));
                    processed++;
                }
                await Task.WhenAll(tasks);
                HelperLog.LogWithConsole($"TikTokGiftsService->DownloadGiftImages block is finished (successed {successed}, total processed {processed})");
                // results
                foreach (var task in tasks)
                {
                    // Keys come from the input dictionary, so Add never meets a repeated id.
                    result.Add(task.Result.id, task.Result.image);
                }
                // errors check
                if (successed == 0)
                {
                    // A block with no successful download stops the loop; with 25 urls and a
                    // second block that fails entirely, processed ends at 20 and the warning below
                    // is logged.
                    HelperLog.LogWithConsole($"TikTokGiftsService->DownloadGiftImages warning: found 0 valid images for this block. Skip downloading other images.");
                    break;
                }
                // The counter is reset per block, so the stop check looks only at the block just
                // finished.
                successed = 0;
                i += 10;
                
            }
            // processed falls short of total only when the loop stopped early after a block with
            // no successes.
            if (processed < total)
            {
                HelperLog.LogWithConsole($"TikTokGiftsService->DownloadGiftImages warning: invalid processed gifts count. Should be {total} but got {processed}");
            }
            HelperLog.LogWithConsole($"TikTokGiftsService->DownloadGiftImages is finished");
            return result;
        }
        /// <summary>
        /// Builds a new container for an id that has no catalog entry, with cost 1 and the static
        /// deprecated placeholder, which is null until the first load sets it.
        /// </summary>
        public ImageContainer GetDeprecatedGiftContainer(string giftId)
        {
            return new ImageContainer()
            {
                gift = new Gift()
                {
                    id = giftId,
                    cost = 1,
                    name = "Deprecated",
                },
                image = deprecatedGiftPlaceholder,
                isDeprecated = true,
            };
        }
    }
}
