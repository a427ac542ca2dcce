/*
 * Keeps a game's Twitch channel point rewards in step with a local JSON config for each game and
 * version. Configs are cached in memory per game and read from or written to the settings folder
 * under a single async lock. TwitchService creates, updates, deletes and hides the rewards. The
 * point-event subscriptions and the server-side points config are then brought up to date from the
 * rewards recorded as created. A typical enable pass first deletes the channel's existing custom
 * rewards, then creates the random and the custom rewards, saves the config, and only after that
 * subscribes and pushes the server config; DisableChannelPoints undoes this and resets the
 * recorded state.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.TwitchData;
using Newtonsoft.Json;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;
using StreamerConfigUtility.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service.ChannelPoints {
    public class ChannelPointsService : IChannelPointsService {
        /// <summary>
        /// Upper bound on Twitch calls running at once in DeleteRewardList and CreateRewards; each
        /// of those methods builds its own semaphore from this value.
        /// </summary>
        private const int TWITCH_ASYNC_REQUEST_LIMIT = 5;

        /// <summary>
        /// Static and shared by every instance; every per-version config file is read from and
        /// written to this folder.
        /// </summary>
        public static string pointsFolder = HelperUpdater.GetAppPath(new string[] {
            HelperUpdater.NameSettingsFolder,
            POINTS_CONFIG_FOLDER_NAME
        });

        /// <summary>
        /// Cap applied in EnableChannelPoints: a custom events dictionary larger than this is cut
        /// down to this many entries and saved before any rewards are created.
        /// </summary>
        public static int customPointsLimit = 5;

        /// <summary>
        /// Counts 1, so only one SaveGameConfig or LoadGameConfigTask touches the config files and
        /// the cache at a time.
        /// </summary>
        private readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);

        private const string POINTS_CONFIG_FOLDER_NAME = "points_config";

        /// <summary>
        /// Cache of configs keyed by GameNames.ToString(); each entry holds the configs of several
        /// versions of that game.
        /// </summary>
        private readonly Dictionary<string, PointsVersionGameConfig> config = new Dictionary<string, PointsVersionGameConfig>();

        /// <summary>
        /// Rewards that were created or updated as enabled on Twitch. The server config and the
        /// subscription list are built from it, and DisableChannelPoints replaces it with an empty
        /// bag.
        /// </summary>
        private ConcurrentBag<CustomReward> lastCreatedRewards = new ConcurrentBag<CustomReward>();

        private readonly string customRewardTitlePrefix = "[CHAOS TRICK]";

        private readonly string randomRewardTitlePrefix = "[CHAOS RND]";

        /// <summary>
        /// Read from the settings on every access rather than stored, so each Twitch and server
        /// call uses whatever GUID is current at that moment.
        /// </summary>
        private string GUID => AppSettingsProvider.GetInstance().CommonSettings.GUID;

        /// <summary>
        /// Set once any reward is created, or updated while enabled; DisableChannelPoints does
        /// nothing unless it is set.
        /// </summary>
        private bool isTwitchPointsWereCreated;

        /// <summary>
        /// Release throws SemaphoreFullException when the count is already at its maximum of 1.
        /// This catches and logs any such exception so that the callers' finally blocks never
        /// throw.
        /// </summary>
        private void SafeReleaseAsyncLocker() {
            try {
                asyncLocker.Release();
            } catch(Exception ex) {
                HelperLog.LogWithConsole($"ChannelPointsService release async locker {ex}");
            }
        }

        private string GetVersionConfigFileName(GameNames gameID, string versionID) {
            // For gameID TnaOddBurial and versionID "v2" this gives "TnaOddBurial_v2.json", so
            // each game and version pair gets its own file.
            return $"{gameID}_{versionID}.json";
        }

        private string GetVersionConfigPath(GameNames gameID, string versionID) {
            return Path.Combine(pointsFolder, GetVersionConfigFileName(gameID, versionID));
        }

        /// <summary>
        /// Never returns null: on the first request for a game it stores an empty
        /// PointsVersionGameConfig and returns that, so later lookups see the same object.
        /// </summary>
        private PointsVersionGameConfig GetVersionGameConfig(GameNames gameID) {
            string id = gameID.ToString();
            if(config.ContainsKey(id)) {
                return config[id];
            } else {
                PointsVersionGameConfig newConfig = new PointsVersionGameConfig();
                config[id] = newConfig;
                return newConfig;
            }
        }

        /// <summary>
        /// Writes the version config currently held in the cache, not anything read from disk. The
        /// folder is created on first save, and errors are logged rather than thrown, so a failed
        /// save gives the caller no signal.
        /// </summary>
        public async Task SaveGameConfig(GameNames gameID, string versionID) {
            try {
                await asyncLocker.WaitAsync();
                if(!Directory.Exists(pointsFolder)) {
                    Directory.CreateDirectory(pointsFolder);
                }
                string path = GetVersionConfigPath(gameID, versionID);
                PointsVersionGameConfig verConfig = GetVersionGameConfig(gameID);
                using(StreamWriter sw = new StreamWriter(path)) {
                    PointsGameConfig gameConfig = verConfig.GetConfig(versionID);
                    await sw.WriteLineAsync(JsonConvert.SerializeObject(gameConfig, Formatting.Indented));
                }
            } catch(Exception e) {
                HelperLog.LogWithConsole($"ChannelPointsService->SaveGameConfig {gameID} {versionID} error: {e}");
            } finally {
                SafeReleaseAsyncLocker();
            }
        }

        /// <summary>
        /// A key counts as valid only if it is non-empty and differs from the Tools.Error sentinel.
        /// </summary>
        public static bool IsValidPointKey(string key) {
            return !string.IsNullOrEmpty(key) && key != Tools.Error;
        }

        public static bool IsValidReward(CustomReward reward) {
            // A null reward yields a null EventID here, so it is reported as invalid.
            return IsValidPointKey(reward?.EventID);
        }

        /// <summary>
        /// Drops every entry whose key or whose reward EventID is invalid, and a null reward value
        /// counts as invalid. Keys are gathered first and removed in a second loop, so nothing is
        /// removed while the dictionary is being enumerated.
        /// </summary>
        public void FilterInvalidRewards(ConcurrentDictionary<string, CustomReward> dict) {
            List<string> toUnsubList = new List<string>();
            foreach(var rewardPair in dict) {
                if(!IsValidPointKey(rewardPair.Key) || !IsValidPointKey(rewardPair.Value?.EventID)) {
                    toUnsubList.Add(rewardPair.Key);
                }
            }
            foreach(var key in toUnsubList) {
                CustomReward removed;
                dict.TryRemove(key, out removed);
            }
        }

        /// <summary>
        /// Unlike LoadGameConfig, this throws: FileNotFoundException when the file is missing, plus
        /// any read or JSON error. The lock is still released in finally.
        /// </summary>
        protected async Task<PointsGameConfig> LoadGameConfigTask(GameNames gameID, string versionID) {
            try {
                await asyncLocker.WaitAsync();
                PointsVersionGameConfig verConfig = GetVersionGameConfig(gameID);
                string path = GetVersionConfigPath(gameID, versionID);
                if(!File.Exists(path)) {
                    throw new FileNotFoundException($"LoadGameConfigTask type PointsGameConfig, config path {path} is not found");
                }
                PointsGameConfig gameConfig;
                using(StreamReader sr = new StreamReader(path, Encoding.UTF8)) {
                    // JSON that deserializes to null, such as the literal "null", becomes an empty
                    // config rather than a null result.
                    gameConfig = JsonConvert.DeserializeObject<PointsGameConfig>(await sr.ReadToEndAsync()) ?? new PointsGameConfig();
                    // For this one game, random point events are forced off whenever its config is
                    // loaded, whatever the file says.
                    if(gameID.ToString() == "TnaOddBurial") { // special for fail burial
                        gameConfig.IsRandomPointEventsEnabled = false;
                    }
                    // The config is stored in the cache before it is filtered and named, and the
                    // method returns this same gameConfig object once those steps are done.
                    verConfig.SetConfig(versionID, gameConfig);
                }
                FilterInvalidRewards(gameConfig.RandomEvents);
                FilterInvalidRewards(gameConfig.CustomEvents);
                FillMissedRewardNames(gameConfig.RandomEvents, gameID);
                FillMissedRewardNames(gameConfig.CustomEvents, gameID);
                return gameConfig;
            } finally {
                SafeReleaseAsyncLocker();
            }
        }

        /// <summary>
        /// Only rewards with an empty Title get one. A reward drawn at random from a category gets
        /// the "[CHAOS RND]" category title; any other reward gets the "[CHAOS TRICK]" event title.
        /// </summary>
        private void FillMissedRewardNames(ConcurrentDictionary<string, CustomReward> dict, GameNames gameEnumID) {
            foreach(var pair in dict) {
                CustomReward reward = pair.Value;
                if(reward != null && string.IsNullOrEmpty(reward.Title)) {
                    reward.Title = reward.IsRandomEventFromCategory ? GenerateCategoryRewardTitle(gameEnumID, reward.EventID) : GenerateEventRewardTitle(gameEnumID, reward.EventID);
                }
            }
        }

        /// <summary>
        /// Wraps LoadGameConfigTask so that a missing file or a bad file is only logged and never
        /// reaches the caller.
        /// </summary>
        public async Task LoadGameConfig(GameNames gameID, string versionID) {
            try {
                await LoadGameConfigTask(gameID, versionID);
            } catch(Exception e) {
                HelperLog.LogWithConsole($"ChannelPointsService->LoadGameConfig {gameID} {versionID} error: {e}");
            }
        }

        /// <summary>
        /// Gives a config for the version even when no file exists, so callers can work on without
        /// checking.
        /// </summary>
        public async Task<PointsGameConfig> GetOrLoadGameConfig(GameNames gameID, string versionID) {
            try {
                string id = gameID.ToString();
                // Falls back to the cache when the version is already cached, and also when the
                // settings folder does not exist, since then there is no file to load.
                if((config.ContainsKey(id) && config[id].IsConfigExists(versionID)) || !Directory.Exists(pointsFolder)) {
                    return GetGameConfig(gameID, versionID);
                }
                return await LoadGameConfigTask(gameID, versionID);
            } catch(Exception e) {
                // A missing file is the normal first-run case, so it gets a short message instead
                // of the full exception.
                if(e is FileNotFoundException) {
                    HelperLog.LogWithConsole("ChannelPointsService->GetOrLoadGameConfig config is not created. Try to use default.");
                }else {
                    HelperLog.LogWithConsole($"ChannelPointsService->GetOrLoadGameConfig {gameID} {versionID} error: {e}");
                }
                // Falls back to whatever the cache holds for this version, which may be a default
                // config.
                return GetVersionGameConfig(gameID).GetConfig(versionID);
            }
        }

        public PointsGameConfig GetGameConfig(GameNames gameID, string versionID) {
            try {
                return GetVersionGameConfig(gameID).GetConfig(versionID);
            } catch(Exception e) {
                HelperLog.LogWithConsole($"ChannelPointsService->GetGameConfig {gameID} {versionID} error: {e}");
                // The empty config returned on error is not stored in the cache, so later edits to
                // it are never saved.
                return new PointsGameConfig();
            }
        }

        private List<NetDataCustomRewardResponse> FilterChaosRewardList(List<NetDataCustomRewardResponse> rewardList) {
            // Returns the given list as is, so its callers act on every reward that
            // GetCustomRewardList returns.
            return rewardList;
        }

        /// <summary>
        /// Null or empty input does nothing. On an auth failure nothing is deleted or unsubscribed.
        /// </summary>
        private async Task DeleteRewardList(List<NetDataCustomRewardResponse> rewardList) {
            if(rewardList == null || rewardList.Count == 0) {
                return;
            }
            var twitch = new TwitchService(GUID);
            try {
                await twitch.UpdateToken();
            } catch(TwitchAuthException ex) {
                HelperLog.LogWithConsole($"DeleteRewardList auth error: {ex}");
                return;
            }

            SemaphoreSlim semTaskSync = new SemaphoreSlim(TWITCH_ASYNC_REQUEST_LIMIT, TWITCH_ASYNC_REQUEST_LIMIT);

            // At most TWITCH_ASYNC_REQUEST_LIMIT deletions run at once, and each holds its slot 50
            // ms past its call. A failed deletion is rethrown, so WhenAll throws and the
            // unsubscribe step below is skipped.
            await Task.WhenAll(rewardList.Select(async reward => {
                await semTaskSync.WaitAsync();
                try {
                    await twitch.DeleteCustomReward(reward.ID).ConfigureAwait(false);

                    await Task.Delay(50);
                } catch (Exception rewardEx) {
                    HelperLog.LogWithConsole($"DeleteRewardList {reward.ID} deleting error: {rewardEx}");
                    throw;
                } finally {
                    semTaskSync.Release();
                }
            }));

            // Runs only after every deletion has succeeded.
            var rewardIDList = rewardList.Select(item => item.ID).ToArray();
            await HerokuHelper.SafeUnsubFromPointEvents(GUID, rewardIDList);
        }

        public string GenerateEventRewardTitle(GameNames gameEnumID, string eventID) {
            // For example, an event whose localized name is "Foo" gets the title "[CHAOS TRICK]
            // Foo".
            return customRewardTitlePrefix + " " + Lang.Instance.SafeGetGameEvent(eventID, gameEnumID.ToString());
        }

        public string GenerateCategoryRewardTitle(GameNames gameEnumID, string categoryID) {
            return randomRewardTitlePrefix + " " + Lang.Instance.SafeGetGameCategory(categoryID, gameEnumID.ToString());
        }

        /// <summary>
        /// Reverses GenerateEventRewardTitle. For "[CHAOS TRICK] Foo" it strips the 14-character
        /// prefix including its space and looks up "Foo" as an event translation. Titles made by
        /// GenerateCategoryRewardTitle, or null titles, give null.
        /// </summary>
        public string GetCustomEventIdByTitle(GameNames gameEnumID, string title) {
            string eventPrefix = $"{customRewardTitlePrefix} ";
            if(title == null || !title.StartsWith(eventPrefix)) {
                return null;
            }
            string eventTranslation = title.SafeSubstring(eventPrefix.Length);
            return Lang.Instance.SafeGetGameEventIdByTrans(eventTranslation, gameEnumID.ToString());
        }

        /// <summary>
        /// Builds a map from Twitch reward ID to event ID and cost, using a snapshot of
        /// lastCreatedRewards. When a reward ID appears twice, the first entry is kept and the
        /// duplicate is only logged.
        /// </summary>
        private IPointsServerConfig GeneratePointsServerConfig() {
            var data = new ServerPointsData();
            var rewardsList = lastCreatedRewards.ToList();
            foreach(var item in rewardsList) {
                string rewardID = item.RewardID;
                if(data.data.ContainsKey(rewardID)) {
                    HelperLog.LogWithConsole($"GeneratePointsServerConfig warning: duplicate {rewardID} for {item.RewardID} {item.Cost}");
                } else {
                    data.data.Add(rewardID, new ServerPointsEventData() { EventID = item.EventID, Cost = item.Cost });
                }
            }
            return new PointsServerConfig(data);
        }

        private async Task UpdateServerPointsConfig() {
            IPointsServerConfig data = GeneratePointsServerConfig();
            // Sends the snapshot to the streamer points config service under the current GUID.
            await ServiceProvider.GetInstance().GetStreamerPointsConfigService().ServerSetConfig(GUID, data);
        }

        /// <summary>
        /// These errors affect only a single reward: text rejected by AutoMod, the reward limit
        /// being reached, or a duplicate reward. CreateRewards collects them and carries on instead
        /// of stopping.
        /// </summary>
        private bool IsMinorChanPointsError(Exception ex) {
            return ex is TwitchAutomodException ||
                ex is TwitchRewardsLimitException ||
                (ex is TwitchBadRequestException badRequestEx && badRequestEx.IsRewardDuplicateError()
            );
        }

        /// <summary>
        /// Returns the minor errors it collected. Any other error sets needStop and is rethrown, so
        /// it leaves this method through WhenAll. An auth failure during the token refresh returns
        /// an empty list and creates nothing.
        /// </summary>
        private async Task<List<Exception>> CreateRewards(GameNames gameEnumID, IDictionary<string, CustomReward> customRewards) {
            var twitch = new TwitchService(GUID);
            try {
                await twitch.UpdateToken();
            } catch(TwitchAuthException ex) {
                HelperLog.LogWithConsole($"DeleteRewardList auth error: {ex}");
                return new List<Exception>();
            }
            // set 1 for max and initial instead of Environment.ProcessorCount + 1 - not enough for CPU v1 Core i5 for bunch operations, cpu load is not too high
            // and on the other hand use more count for better performance without additional cpu costs
            SemaphoreSlim semDataSync = new SemaphoreSlim(1, 1);
            SemaphoreSlim semTaskSync = new SemaphoreSlim(TWITCH_ASYNC_REQUEST_LIMIT, TWITCH_ASYNC_REQUEST_LIMIT);

            bool needStop = false;
            List<Exception> errors = new List<Exception>();

            // needStop is checked both before and after waiting for a slot, so once a major error
            // occurs, tasks that have not yet started skip their Twitch call.
            await Task.WhenAll(customRewards.Select(async reward => {
                if(needStop) {
                    return;
                }
                await semTaskSync.WaitAsync();
                if(needStop) {
                    // The slot just acquired has to be returned, because the finally that would
                    // release it is never reached on this path.
                    semTaskSync.Release();
                    return;
                }
                try {
                    await ProcessCreatingRewardTask(reward.Value, twitch, semDataSync, gameEnumID).ConfigureAwait(false);
                    // api is not so quick :_) with delay it's work better
                    await Task.Delay(50);
                } catch(Exception ex) {
                    HelperLog.LogWithConsole($"CreateRewards key {reward.Key}, id {reward.Value.EventID} error: {ex}");
                    if(IsMinorChanPointsError(ex)) {
                        await semDataSync.WaitAsync();
                        try {
                            errors.Add(ex);
                        } finally {
                            semDataSync.Release();
                        }
                    } else {
                        needStop = true;
                        throw;
                    }
                } finally {
                    semTaskSync.Release();
                }
            }));
            return errors;
        }

        /// <summary>
        /// Disabled rewards get an empty RewardID and no Twitch call. That empty ID later makes
        /// FilterValidRewards skip them and makes InternalUpdateChannelPointReward take its create
        /// path.
        /// </summary>
        private async Task ProcessCreatingRewardTask(CustomReward reward, TwitchService twitch, SemaphoreSlim sem, GameNames gameEnumID) {
            if(!reward.IsEnabled) {
                reward.RewardID = "";
                return;
            }

            string rewardTitle = reward.IsRandomEventFromCategory ? GenerateCategoryRewardTitle(gameEnumID, reward.EventID) : GenerateEventRewardTitle(gameEnumID, reward.EventID);
            // The new Twitch ID is written onto the reward object itself, so it is included the
            // next time its config is saved.
            var rewardDetail = await twitch.CreateCustomReward(new NetDataCustomRewardRequest(reward, rewardTitle, "#8626FE"));
            reward.RewardID = rewardDetail.ID;
            await sem.WaitAsync();
            try {
                isTwitchPointsWereCreated = true;
                // The check stops a reward from being added to the bag twice when it is created
                // again. Creation through InternalUpdateChannelPointReward can follow an earlier
                // add in the same session.
                if(!lastCreatedRewards.Contains(reward)) {
                    lastCreatedRewards.Add(reward);
                }
            } finally {
                sem.Release();
            }
        }

        /// <summary>
        /// Updates the existing Twitch reward, or creates it when there is none to update.
        /// </summary>
        private async Task InternalUpdateChannelPointReward(GameNames gameEnumID, CustomReward reward, TwitchService twitch) {
            string rewardTitle = reward.IsRandomEventFromCategory ? GenerateCategoryRewardTitle(gameEnumID, reward.EventID) : GenerateEventRewardTitle(gameEnumID, reward.EventID);
            var netDataRequest = new NetDataUpdateCustomRewardRequest(reward, rewardTitle, "#8626FE");
            try {
                // A reward with no Twitch ID is pushed into the create branch below by throwing
                // the same exception that a bad-request update would produce.
                if(string.IsNullOrEmpty(reward.RewardID)) {
                    throw new TwitchBadRequestException("force create", reward.Title);
                }
                await twitch.UpdateCustomReward(reward.RewardID, netDataRequest);
                // Disabling a reward leaves it in lastCreatedRewards, so it stays in the server
                // config that is built from that bag.
                if(reward.IsEnabled) {
                    isTwitchPointsWereCreated = true;
                    if(!lastCreatedRewards.Contains(reward)) {
                        lastCreatedRewards.Add(reward);
                    }
                }
            } catch(TwitchException ex) {
                // When a bad request or a missing reward is answered by creating the reward, only
                // the first minor error is rethrown. Any other Twitch error propagates unchanged.
                if(ex is TwitchBadRequestException || ex is TwitchNotFoundException) {
                    var errors = await CreateRewards(gameEnumID, new Dictionary<string, CustomReward> { { reward.EventID, reward } });
                    if(errors != null && errors.Count > 0) {
                        throw errors[0];
                    }
                } else {
                    throw;
                }
            }
        }

        /// <summary>
        /// The steps run in this order: Twitch update, local save, webhook subscribe or
        /// unsubscribe, server config. An auth failure stops everything before the save, while
        /// other exceptions propagate out of the method.
        /// </summary>
        public virtual async Task UpdateChannelPointReward(GameNames gameEnumID, string versionID, CustomReward reward) {
            var twitch = new TwitchService(GUID);
            try {
                await InternalUpdateChannelPointReward(gameEnumID, reward, twitch);
            } catch(TwitchAuthException) {
                HelperLog.LogWithConsole("UpdateChannelPointReward->InternalUpdateChannelPointReward TwitchAuthException");
                return;
            }

            HelperLog.LogWithConsole("UpdateChannelPointReward: updating local points config");
            await SaveGameConfig(gameEnumID, versionID);

            // Read after the update, so a reward that was just created is subscribed under its new
            // ID.
            string[] toSubList = new string[] { reward.RewardID };

            if(reward.IsEnabled) {
                HelperLog.LogWithConsole("UpdateChannelPointReward: adding points webhook");
                await HerokuHelper.SafeSubToPointEvents(GUID, toSubList);
            } else {
                HelperLog.LogWithConsole("UpdateChannelPointReward: removing points webhook");
                await HerokuHelper.SafeUnsubFromPointEvents(GUID, toSubList);
            }

            HelperLog.LogWithConsole("UpdateChannelPointReward: updating points server config");
            await UpdateServerPointsConfig();
            HelperLog.LogWithConsole("UpdateChannelPointReward: sync finished");
        }

        /// <summary>
        /// Failures are handled per reward: an auth error skips only that reward, and any other
        /// error is logged. The save, the webhook update and the server config push still run
        /// afterwards, even if every reward failed.
        /// </summary>
        private async Task UpdateChannelPointRewardDict(GameNames gameEnumID, string versionID, IDictionary<string, CustomReward> rewards) {
            var twitch = new TwitchService(GUID);
            var toSubList = new List<string>();
            var toUnsubList = new List<string>();
            foreach(var pair in rewards) {
                CustomReward reward = pair.Value;
                try {
                    HelperLog.LogConsole("UpdateChannelPointRewardDict: try to update " + reward.EventID + " " + reward.RewardID);
                    try {
                        await InternalUpdateChannelPointReward(gameEnumID, reward, twitch);
                    } catch(TwitchAuthException) {
                        HelperLog.LogWithConsole("UpdateChannelPointRewardDict->InternalUpdateChannelPointReward TwitchAuthException");
                        continue;
                    }

                    if(reward.IsEnabled) {
                        HelperLog.LogConsole("UpdateChannelPointRewardDict: " + reward.EventID + " add to sub list");
                        toSubList.Add(reward.RewardID);
                    } else {
                        HelperLog.LogConsole("UpdateChannelPointRewardDict: " + reward.EventID + " add to unsub list");
                        toUnsubList.Add(reward.RewardID);
                    }
                } catch(Exception e) {
                    HelperLog.LogWithConsole($"UpdateChannelPointRewardDict: updating reward {reward.EventID} {reward.RewardID} error: {e}");
                }
            }
            HelperLog.LogWithConsole("UpdateChannelPointReward: updating local points config");
            await SaveGameConfig(gameEnumID, versionID);

            HelperLog.LogWithConsole("UpdateChannelPointRewardDict: updating points webhook");
            // The unsubscribe and subscribe calls are independent of each other, so they run
            // concurrently.
            await Task.WhenAll(
                HerokuHelper.SafeUnsubFromPointEvents(GUID, toUnsubList),
                HerokuHelper.SafeSubToPointEvents(GUID, toSubList)
            );

            HelperLog.LogWithConsole("UpdateChannelPointRewardDict: updating points server config");
            await UpdateServerPointsConfig();
            HelperLog.LogWithConsole("UpdateChannelPointRewardDict: sync finished");
        }

        public async Task UpdateCustomChannelPointRewards(GameNames gameEnumID, string versionID) {
            // The dictionary passed on is taken from the config returned here, so any changes made
            // while updating land in that config object.
            PointsGameConfig config = await GetOrLoadGameConfig(gameEnumID, versionID);
            var rewards = config.CustomEvents;
            await UpdateChannelPointRewardDict(gameEnumID, versionID, rewards);
        }

        public async Task UpdateRandomChannelPointRewards(GameNames gameEnumID, string versionID) {
            PointsGameConfig config = await GetOrLoadGameConfig(gameEnumID, versionID);
            var rewards = config.RandomEvents;
            await UpdateChannelPointRewardDict(gameEnumID, versionID, rewards);
        }

        public List<string> GetLastCreatedRewardsID() {
            // Rewards that were disabled later are included here too, because they are never
            // removed from the bag.
            return lastCreatedRewards.Select(item => item.RewardID).ToList();
        }

        /// <summary>
        /// Returns the minor per-reward errors. The custom rewards already on the channel are
        /// always deleted first, so if the config has every point feature off, the channel ends up
        /// with none of the custom rewards returned by GetCustomRewardList.
        /// </summary>
        public virtual async Task<List<Exception>> EnableChannelPoints(GameNames gameEnumID, string versionID) {
            var chaosRewardList = await new TwitchService(GUID).GetCustomRewardList();
            var ownRewardList = FilterChaosRewardList(chaosRewardList);

            HelperLog.LogWithConsole("EnableChannelPoints: removing old rewards");
            await DeleteRewardList(ownRewardList);
            List<Exception> minorErrors = new List<Exception>();
            PointsGameConfig config = await GetOrLoadGameConfig(gameEnumID, versionID);
            if(!config.IsAnyPointFeatureEnabled) {
                return minorErrors;
            }
            // Random rewards are created before custom ones. An auth failure in either step
            // returns at once, without saving and without updating the subscriptions or the server
            // config.
            if(config.IsRandomPointEventsEnabled) {
                try {
                    var errors = await CreateRewards(gameEnumID, config.RandomEvents);
                    minorErrors.AddRange(errors);
                } catch(TwitchAuthException) {
                    HelperLog.LogWithConsole("EnableChannelPoints->CreateRewards RandomEvents error: TwitchAuthException");
                    return minorErrors;
                }
            }
            if(config.IsCustomPointEventsEnabled) {
                if(config.CustomEvents.Count > customPointsLimit) {
                    // For example, with 7 custom events and a limit of 5, five entries are kept,
                    // in the dictionary's enumeration order, and the trimmed config is saved
                    // before any rewards are created.
                    config.CustomEvents = new ConcurrentDictionary<string, CustomReward>(config.CustomEvents.Take(customPointsLimit));
                    await SaveGameConfig(gameEnumID, versionID);
                }
                try {
                    var errors = await CreateRewards(gameEnumID, config.CustomEvents);
                    minorErrors.AddRange(errors);
                } catch(TwitchAuthException) {
                    HelperLog.LogWithConsole("EnableChannelPoints->CreateRewards CustomEvents error: TwitchAuthException");
                    return minorErrors;
                }
            }
            HelperLog.LogWithConsole("EnableChannelPoints: updating local points config");
            // Saving after creation stores the new Twitch RewardIDs written onto the rewards.
            await SaveGameConfig(gameEnumID, versionID);
            HelperLog.LogWithConsole("EnableChannelPoints tasks bunch: updating points webhook and server config");
            // The subscribe call and the server config push run together; the server config push
            // is wrapped so that its errors are logged.
            await Task.WhenAll(
                HerokuHelper.SafeSubToPointEvents(GUID, GetLastCreatedRewardsID()),
                UpdateServerPointsConfig().FireAndForgetSafeAsync(HelperLog.LogWithConsole)
            );
            HelperLog.LogWithConsole("EnableChannelPoints: sync finished");
            return minorErrors;
        }

        /// <summary>
        /// Does nothing unless this session has created or enabled a reward. The flag is cleared
        /// before any Twitch call is made.
        /// </summary>
        public virtual async Task DisableChannelPoints() {
            if(isTwitchPointsWereCreated) {
                isTwitchPointsWereCreated = false;
                var chaosRewardList = await new TwitchService(GUID).GetCustomRewardList();
                var bftRewardList = FilterChaosRewardList(chaosRewardList);

                await DeleteRewardList(bftRewardList);
                var bftRewardIDList = bftRewardList.Select(item => item.ID).ToList();
                await HerokuHelper.SafeUnsubFromPointEvents(GUID, bftRewardIDList);

                // The bag is replaced before the server config is rebuilt, so the pushed config
                // contains no rewards.
                lastCreatedRewards = new ConcurrentBag<CustomReward>();
                await UpdateServerPointsConfig();
            }
        }

        /// <summary>
        /// Sends updates one at a time, each carrying only IsEnabled = false, so the rewards are
        /// kept but hidden. An auth error stops the remaining updates, while any other error skips
        /// only that reward.
        /// </summary>
        private async Task HideChannelPoints(IEnumerable<CustomReward> rewardIdList, TwitchService twitch) {
            foreach(var reward in rewardIdList) {
                try {
                    HelperLog.LogWithConsole("HideChannelPoints: try to hide " + reward.EventID + " " + reward.RewardID);
                    await twitch.UpdateCustomReward(reward.RewardID, new NetDataUpdateCustomRewardRequest {
                        IsEnabled = false
                    });
                } catch(TwitchAuthException ex) {
                    HelperLog.LogWithConsole($"HideChannelPoints: {ex}");
                    return;
                } catch(Exception e) {
                    HelperLog.LogWithConsole($"HideChannelPoints: hiding reward {reward.EventID} {reward.RewardID} error: {e}");
                }
            }
        }

        private IEnumerable<CustomReward> FilterValidRewards(IDictionary<string, CustomReward> rewards) {
            // Keeps only non-null rewards that carry a Twitch RewardID, which are the ones with
            // something on Twitch to update.
            return rewards.Where(item => item.Value != null && !string.IsNullOrEmpty(item.Value.RewardID)).Select(item => item.Value);
        }

        private IEnumerable<CustomReward> FilterValidRewards(IEnumerable<CustomReward> rewards) {
            return rewards.Where(reward => reward != null && !string.IsNullOrEmpty(reward.RewardID));
        }

        /// <summary>
        /// No token refresh is called here. Instead the service is set to skip token validation and
        /// to use the last known streamer ID.
        /// </summary>
        private async Task HideChannelPointsDict(IDictionary<string, CustomReward>  rewards) {
            if(rewards.Count == 0) {
                return;
            }
            var twitch = new TwitchService(GUID) { NeedSkipValidateToken = true, StreamerID = TwitchService.LastStreamerID };
            await HideChannelPoints(FilterValidRewards(rewards), twitch);
        }

        public virtual async Task HideCustomChannelPointRewards(GameNames gameEnumID, string versionID) {
            PointsGameConfig config = await GetOrLoadGameConfig(gameEnumID, versionID);
            var rewards = config.CustomEvents;
            await HideChannelPointsDict(rewards);
        }

        /// <summary>
        /// Hides only the random event rewards of this version's config; the custom ones are left
        /// as they are.
        /// </summary>
        public virtual async Task HideRandomChannelPointRewards(GameNames gameEnumID, string versionID) {
            PointsGameConfig config = await GetOrLoadGameConfig(gameEnumID, versionID);
            var rewards = config.RandomEvents;
            await HideChannelPointsDict(rewards);
        }

        /// <summary>
        /// Works from lastCreatedRewards rather than from a config, so it can hide rewards across
        /// games. With nothing recorded it returns without creating a TwitchService.
        /// </summary>
        public virtual async Task HideLastEnabledChannelPointRewards() {
            var rewardList = FilterValidRewards(lastCreatedRewards);
            if(rewardList.Count() == 0) {
                return;
            }
            var twitch = new TwitchService(GUID) { NeedSkipValidateToken = true, StreamerID = TwitchService.LastStreamerID };
            await HideChannelPoints(rewardList, twitch);
        }
    }
}
