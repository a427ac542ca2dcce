/*
 * Backs the channel-points settings screen for one game by keeping two bindable lists
 * (random-category rewards and custom per-event rewards) in step with the points config of the
 * selected mod version, and pushing edits back to the points service. OnMenuSelected loads that
 * config, copies its two enable flags into dependency properties, and then rebuilds both lists
 * through InitPointsReward, which also prunes stale entries from the config. Each list item
 * carries an action from GenerateOnRewardChangedInLookMode that moves, saves and, while this
 * game's session runs, re-sends a changed reward to Twitch. The enable flags, the edit commands
 * and the add command all take the same path: they change the shared config, save it, then call
 * Twitch in a background task that turns its exceptions into localized error messages. The
 * isCustomEventPointsLimitReached flag, kept current by UpdateIsCustomEventPointsLimitReached,
 * gates the add command.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.ChannelPoints;
using InteractiveGameClientWPF.Service.TwitchData;
using StreamerConfigUtility.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// A DependencyObject so its enable flags can be dependency properties with change callbacks.
    /// Work that must touch the UI thread, such as SetValue and RaiseCanExecuteChanged, is routed
    /// through its Dispatcher wherever the code runs on pool threads.
    /// </summary>
    public class TwitchChannelPointsVM : DependencyObject
    {
        /// <summary>
        /// Rebuilt by InitPointsRandomEvents, one container per category of the game preset, in the
        /// preset's category order.
        /// </summary>
        public ObservableCollection<RandomPointEventDataContainer> RandomPointEventsCategory { get; } = new ObservableCollection<RandomPointEventDataContainer>();
        /// <summary>
        /// Rebuilt by InitPointsCustomEvents from the config's custom events and grown one item at
        /// a time by CmdAddCustomPointEvent.
        /// </summary>
        public ObservableCollection<CustomPointEventDataContainer> CustomPointEventsCategory { get; } = new ObservableCollection<CustomPointEventDataContainer>();
        /// <summary>
        /// Filled by InitPointsCustomEvents with the localized name of each key from
        /// GetEventKeyList, in that order.
        /// </summary>
        public ObservableCollection<string> SelectPointEventList { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// The game this view model serves; gameID below is its enum name and is the string id
        /// passed to the presets service, the language lookups and the containers.
        /// </summary>
        private readonly GameNames gameEnumID;
        private readonly string gameID;
        /// <summary>
        /// Read by the add command's CanExecute; true once the config holds customPointsLimit or
        /// more custom events.
        /// </summary>
        private bool isCustomEventPointsLimitReached = false;
        /// <summary>
        /// Cache for the add command, filled on first access of CmdAddCustomPointEvent.
        /// </summary>
        private IAsyncRelayCommand cmdAddCustomPointEvent = null;

        /// <summary>
        /// Only stores the game; the lists stay empty until OnMenuSelected or InitPointsReward
        /// fills them.
        /// </summary>
        public TwitchChannelPointsVM(GameNames gameEnumID) 
        {
            this.gameEnumID = gameEnumID;
            gameID = gameEnumID.ToString();
        }

        /// <summary>
        /// Localized labels for the view; each get reads Lang.Instance again, so a binding refresh
        /// picks up the current language.
        /// </summary>
        public string CommonSaveBtn => Lang.Instance.CommonSaveBtn.Trans;
        public string CommonCancelBtn => Lang.Instance.CommonCancelBtn.Trans;
        public string IsRandomPointEventsEnabledDescription => Lang.Instance.IsRandomPointEventsEnabledDescription.Trans;
        public string IsCustomPointEventsEnabledDescription => Lang.Instance.IsCustomPointEventsEnabledDescription.Trans;
        public string RandomPointEventsCategoryName => Lang.Instance.RandomPointEventsCategoryName.Trans;
        public string CustomPointEventsCategoryName => Lang.Instance.CustomPointEventsCategoryName.Trans;
        public string PointEditText => Lang.Instance.PointEditBtn.Trans;
        public string PointEditingText => Lang.Instance.PointEditingBtn.Trans;

        public string PointEditEventTitle => Lang.Instance.PointEditEventTitle.Trans;
        public string PointEditSelectEvent => Lang.Instance.PointEditSelectEvent.Trans;
        public string PointEditEventRewardTitle => Lang.Instance.PointEditEventRewardTitle.Trans;
        public string PointEditEventCost => Lang.Instance.PointEditEventCost.Trans;
        public string PointEditEventGlobalCooldown => Lang.Instance.PointEditEventGlobalCooldown.Trans;
        public string PointEditEventLimitPerStream => Lang.Instance.PointEditEventLimitPerStream.Trans;
        public string PointEditEventLimitPerUser => Lang.Instance.PointEditEventLimitPerUser.Trans;
        public string PointEditEventIsRandomByCost => Lang.Instance.PointEditEventIsRandomByCost.Trans;
        public string PointEditEventThreshold => Lang.Instance.PointEditEventThreshold.Trans;

        public string AddCustomPointEventText => Lang.Instance.AddCustomPointEventBtn.Trans;
        public string CustomPointEventLimitIsReached => Lang.Instance.CustomPointEventLimitIsReached.Trans;

        /// <summary>
        /// A new command is built on every get of this property, unlike CmdAddCustomPointEvent. The
        /// argument must be a container, since it is dereferenced without a check.
        /// </summary>
        public IAsyncRelayCommand<BasePointEventDataContainer> CmdSavePointEdit => 
            new AsyncRelayCommand<BasePointEventDataContainer>(async (containerData) => 
            {
                HelperIO.HelperLog.LogConsole(nameof(TwitchChannelPointsVM) + "->" + nameof(CmdSavePointEdit));
                // Edit mode ends before any I/O, so the item returns to display mode even if
                // saving or the Twitch call fails later.
                containerData.IsInEditMode = false;

                var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
                // The config is saved first; the Twitch update below only runs when
                // IsRewardNeedToUpdateOnServer reports that this game's session is live and the
                // reward's kind is enabled.
                await pointsService.SaveGameConfig(gameEnumID, SelectedGameVersion).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);

                var reward = containerData.Reward;
                if (await IsRewardNeedToUpdateOnServer(reward))
                {
                    // The version is read again from the game settings, the same source
                    // SelectedGameVersion reads.
                    var versionID = GameInfoProvider.GetInstance().GetGameInfo(gameEnumID).GetCommonGameSettings().SelectedModVersion;
                    // The Twitch call runs on a pool thread and is not awaited, so the command
                    // completes once the config is saved. The three known Twitch exceptions become
                    // localized messages; anything else is left to FireAndForgetSafeAsync with the
                    // log callback.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await pointsService.UpdateChannelPointReward(gameEnumID, versionID, reward);
                        }
                        catch (TwitchBadRequestException br)
                        {
                            // A bad-request error is split into a name-duplicate message or a
                            // generic one by ProcessDuplicateError.
                            ProcessDuplicateError(br, reward, "CmdSavePointEdit creating");
                        }
                        catch (TwitchRewardsLimitException)
                        {
                            HelperIO.HelperLog.LogWithConsole("CmdSavePointEdit creating Twitch points error: rewards limit is reached");
                            AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(Lang.Instance.TwitchChannelPointsLimitError.Trans);
                        }
                        catch (TwitchAutomodException automod)
                        {
                            HelperIO.HelperLog.LogWithConsole("CmdSavePointEdit creating Twitch points error: automod issue for name " + automod.rewardTitle);
                            var msg = Lang.Instance.TwitchChannelPointsAutomodError.TransWithName(automod.rewardTitle);
                            AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(msg);
                        }
                    }).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                }
            });

        /// <summary>
        /// Turns a Twitch bad-request exception into one user-facing error. The reward may be null,
        /// as in the bulk updates from the enable flags; then the log carries no title and the
        /// duplicate message uses the variant without a name.
        /// </summary>
        private void ProcessDuplicateError(TwitchBadRequestException br, CustomReward reward, string errPrefix)
        {
            if (br.IsRewardDuplicateError())
            {
                HelperIO.HelperLog.LogWithConsole(errPrefix + " Twitch points error: rewards name duplicate (" + reward?.Title + ")");
                var msg = reward?.Title != null
                    ? Lang.Instance.TwitchChannelPointsDuplicateError.TransWithName(reward.Title)
                    : Lang.Instance.TwitchChannelPointsDuplicateErrorV2.Trans;
                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(msg);
            }
            else
            {
                HelperIO.HelperLog.LogWithConsole(errPrefix + " Twitch points error: unexpected bad request (" + reward?.Title + ")");
                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(Lang.Instance.TwitchChannelPointsUnknownBadRequest.Trans);
            }
        }

        /// <summary>
        /// Restores the snapshot that CmdPointEdit took with SaveState, then leaves edit mode; an
        /// argument that is not a container is ignored.
        /// </summary>
        public ICommand CmdCancelPointEdit =>
            new RelayCommand((o) => 
            {
                HelperIO.HelperLog.LogConsole(nameof(TwitchChannelPointsVM) + "->" + nameof(CmdCancelPointEdit));
                if (o is BasePointEventDataContainer containerData)
                {
                    HelperIO.HelperLog.LogConsole("Editing mode disabled");
                    containerData.LoadState();
                    containerData.IsInEditMode = false;
                }
            });

        /// <summary>
        /// SaveState must run before edit mode starts, so that CmdCancelPointEdit has a snapshot to
        /// roll back to.
        /// </summary>
        public ICommand CmdPointEdit => 
            new RelayCommand((o) => 
            {
                HelperIO.HelperLog.LogConsole(nameof(TwitchChannelPointsVM) + "->" + nameof(CmdPointEdit));
                if (o is BasePointEventDataContainer containerData)
                {
                    HelperIO.HelperLog.LogConsole("Editing mode enabled");
                    containerData.SaveState();
                    containerData.IsInEditMode = true;
                }
            });

        /// <summary>
        /// Adds at most one custom reward per run: the first event key, in GetEventKeyList order,
        /// that has no entry in the config. If every key already has one, nothing is added but the
        /// config is still saved. CanExecute is false while the limit flag is set.
        /// </summary>
        private IAsyncRelayCommand GenerateCmdAddCustomPointEvent()
        {
            return new AsyncRelayCommand(async () => 
                {
                    HelperIO.HelperLog.LogConsole(nameof(TwitchChannelPointsVM) + "->" + nameof(CmdAddCustomPointEvent));
                    // Captured once, so the config lookup, the container's action and the save all
                    // use the same version even if the selection changes during the awaits.
                    var versionID = SelectedGameVersion;

                    var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
                    var config = await pointsService.GetOrLoadGameConfig(gameEnumID, versionID);
                    // Event costs come from the average preset for the selected mode.
                    var gameConfig = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(gameID, GameInfoProvider.GetInstance().GetGameInfo(gameEnumID).GetSelectedModeId()).DeepClone();

                    var eventKeyList = GetEventKeyList(gameConfig);
                    foreach (var eventKey in eventKeyList)
                    {
                        if (!config.CustomEvents.ContainsKey(eventKey))
                        {
                            var preset = gameConfig.GetEventCost(eventKey);
                            // The preset cost is scaled by 100 and capped at 999999: a preset of
                            // 50 gives 5000, while 12000 would give 1200000 and is capped to
                            // 999999.
                            var priceValue = preset * 100;
                            var reward = new CustomReward
                            {
                                Title = pointsService.GenerateEventRewardTitle(gameEnumID, eventKey),
                                IsEnabled = true,
                                EventID = eventKey,
                                Cost = priceValue < 999999 ? priceValue : 999999
                            };
                            // ContainsKey passed just above, so a failure here means the key was
                            // added in between; it is only logged, and a container is still
                            // created for this reward.
                            if (!config.CustomEvents.TryAdd(eventKey, reward))
                            {
                                HelperIO.HelperLog.LogWithConsole("CmdAddCustomPointEvent dict issue for " + eventKey);
                            }

                            CustomPointEventsCategory.Add(new CustomPointEventDataContainer(reward, gameID)
                            { OnRewardChangedInLookMode = GenerateOnRewardChangedInLookMode(versionID) });
                            // Stopping after the first missing key makes each run add a single
                            // reward.
                            break;
                        }
                    }
                    // Recounted after the add so the next CanExecute check sees the new total;
                    // CanExecuteChanged is not raised from here.
                    UpdateIsCustomEventPointsLimitReached(config, false);

                    HookHotReload.GetMainScroll()?.ScrollToEnd(); // need to show new item and update UI in case of rise can execute changed

                    await pointsService.SaveGameConfig(gameEnumID, versionID); // save new config
                },
                () => !isCustomEventPointsLimitReached);
        }

        /// <summary>
        /// Built once and cached, so the instance bound in the view is the same one whose
        /// RaiseCanExecuteChanged UpdateIsCustomEventPointsLimitReached calls; a fresh instance per
        /// get would not be the bound one.
        /// </summary>
        public IAsyncRelayCommand CmdAddCustomPointEvent
        {
            get => cmdAddCustomPointEvent ?? (cmdAddCustomPointEvent = GenerateCmdAddCustomPointEvent());
        }

        /// <summary>
        /// Compares the number of custom events in the config with
        /// ChannelPointsService.customPointsLimit. The limit counts as reached at equality: were
        /// the limit 5, the fifth event would already disable adding. Callers on pool threads pass
        /// true, so the CanExecuteChanged raise is posted to the Dispatcher thread.
        /// </summary>
        void UpdateIsCustomEventPointsLimitReached(PointsGameConfig config, bool isRaiseCanExecuteChanged)
        {
            var actualCount = config.CustomEvents.Count;
            isCustomEventPointsLimitReached = actualCount >= ChannelPointsService.customPointsLimit;
            HelperIO.HelperLog.LogConsole($"UpdateIsCustomEventPointsLimitReached info: {actualCount} {isCustomEventPointsLimitReached}");
            if (isRaiseCanExecuteChanged)
            {
                Dispatcher.InvokeAsync(CmdAddCustomPointEvent.RaiseCanExecuteChanged);
            }
        }

        /// <summary>
        /// Plain flag with no change callback; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsHideTwitchRandomPointsBlockProperty = DependencyProperty.Register("IsHideTwitchRandomPointsBlock", typeof(bool), typeof(TwitchChannelPointsVM), new PropertyMetadata(false));
        public bool IsHideTwitchRandomPointsBlock
        {
            get { return (bool)GetValue(IsHideTwitchRandomPointsBlockProperty); }
            set { SetValue(IsHideTwitchRandomPointsBlockProperty, value); }
        }

        /// <summary>
        /// Read live from the game settings on each access; methods copy it into a local versionID
        /// so that one operation keeps one version.
        /// </summary>
        protected string SelectedGameVersion => GameInfoProvider.GetInstance().GetGameInfo(gameEnumID).GetCommonGameSettings().SelectedModVersion;

        /// <summary>
        /// Runs from OnPropertyChanged. The flag is written synchronously to the config that
        /// GetGameConfig returns, while saving and the Twitch work follow on a pool thread.
        /// </summary>
        private void OnRandomPointEventsEnabledChanged(bool value)
        {
            var versionID = SelectedGameVersion;
            var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
            pointsService.GetGameConfig(gameEnumID, versionID).IsRandomPointEventsEnabled = value;
            Task.Run(async () =>
            {
                await pointsService.SaveGameConfig(gameEnumID, versionID).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                await pointsService.GetOrLoadGameConfig(gameEnumID, versionID);

                // Rewards on Twitch are only touched while this game's session is running.
                if (IsCurrentGameSessionStarted())
                {
                    // Enabling creates or updates the random rewards on Twitch; disabling hides
                    // them.
                    if (value)
                    {
                        await Task.Run(async () =>
                        {
                            try
                            {
                                await pointsService.UpdateRandomChannelPointRewards(gameEnumID, versionID);
                            }
                            catch (TwitchBadRequestException br)
                            {
                                ProcessDuplicateError(br, null, "CmdMenuStartSession creating");
                            }
                            catch (TwitchRewardsLimitException)
                            {
                                HelperIO.HelperLog.LogWithConsole("OnCustomPointEventsEnabledChanged creating Twitch points error: rewards limit is reached");
                                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(Lang.Instance.TwitchChannelPointsLimitError.Trans);
                            }
                            catch (TwitchAutomodException automod)
                            {
                                HelperIO.HelperLog.LogWithConsole("OnCustomPointEventsEnabledChanged creating Twitch points error: automod issue for name " + automod.rewardTitle);
                                var msg = Lang.Instance.TwitchChannelPointsAutomodError.TransWithName(automod.rewardTitle);
                                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(msg);
                            }
                        }).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                    }
                    else
                    {
                        await pointsService.HideRandomChannelPointRewards(gameEnumID, versionID).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                    }
                }
            });
        }

        /// <summary>
        /// True only when the session service's current game is this one and its session has
        /// started.
        /// </summary>
        private bool IsCurrentGameSessionStarted()
        {
            var session = ServiceProvider.GetInstance().GetGameSessionService();
            return session.CurrentSessionGame == gameEnumID && session.IsSessionStarted;
        }

        /// <summary>
        /// Changes go through OnPropertyChanged, which saves the flag and syncs Twitch. WPF only
        /// calls the callback when the value actually changes, so setting the same value again does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty IsRandomPointEventsEnabledProperty = DependencyProperty.Register("IsRandomPointEventsEnabled", typeof(bool), typeof(TwitchChannelPointsVM), new PropertyMetadata(false, OnPropertyChanged));
        public bool IsRandomPointEventsEnabled
        {
            get { return (bool)GetValue(IsRandomPointEventsEnabledProperty); }
            set { SetValue(IsRandomPointEventsEnabledProperty, value); }
        }

        /// <summary>
        /// Same flow as the random-flag handler, applied to custom rewards, followed by a final
        /// recount of the custom-event limit.
        /// </summary>
        private void OnCustomPointEventsEnabledChanged(bool value)
        {
            var versionID = SelectedGameVersion;
            var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
            pointsService.GetGameConfig(gameEnumID, versionID).IsCustomPointEventsEnabled = value;
            Task.Run(async () =>
            {
                await pointsService.SaveGameConfig(gameEnumID, versionID).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                var config = await pointsService.GetOrLoadGameConfig(gameEnumID, versionID);

                if (IsCurrentGameSessionStarted())
                {
                    if (value)
                    {
                        await Task.Run(async () =>
                        {
                            try 
                            {
                                await pointsService.UpdateCustomChannelPointRewards(gameEnumID, versionID);
                            }
                            catch (TwitchBadRequestException br)
                            {
                                ProcessDuplicateError(br, null, "OnCustomPointEventsEnabledChanged creating");
                            }
                            catch (TwitchRewardsLimitException)
                            {
                                HelperIO.HelperLog.LogWithConsole("OnCustomPointEventsEnabledChanged creating Twitch points error: rewards limit is reached");
                                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(Lang.Instance.TwitchChannelPointsLimitError.Trans);
                            }
                            catch (TwitchAutomodException automod)
                            {
                                HelperIO.HelperLog.LogWithConsole("OnCustomPointEventsEnabledChanged creating Twitch points error: automod issue for name " + automod.rewardTitle);
                                var msg = Lang.Instance.TwitchChannelPointsAutomodError.TransWithName(automod.rewardTitle);
                                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(msg);
                            }
                        }).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                    }
                    else
                    {
                        await pointsService.HideCustomChannelPointRewards(gameEnumID, versionID).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                    }
                }

                // Passes true because this runs on a pool thread; the recount happens whether or
                // not a session is active.
                UpdateIsCustomEventPointsLimitReached(config, true);
            });
        }

        public static readonly DependencyProperty IsCustomPointEventsEnabledProperty = DependencyProperty.Register("IsCustomPointEventsEnabled", typeof(bool), typeof(TwitchChannelPointsVM), new PropertyMetadata(false, OnPropertyChanged));
        public bool IsCustomPointEventsEnabled
        {
            get { return (bool)GetValue(IsCustomPointEventsEnabledProperty); }
            set { SetValue(IsCustomPointEventsEnabledProperty, value); }
        }

        /// <summary>
        /// Shared change callback for both enable flags; it dispatches on e.Property to the
        /// matching instance handler.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TwitchChannelPointsVM vm)
            {
                return;
            }

            if (e.Property == IsRandomPointEventsEnabledProperty && e.NewValue is bool isLockedRandomPointEvents)
            {
                vm.OnRandomPointEventsEnabledChanged(isLockedRandomPointEvents);
                return;
            }

            if (e.Property == IsCustomPointEventsEnabledProperty && e.NewValue is bool isCustomPointEvents)
            {
                vm.OnCustomPointEventsEnabledChanged(isCustomPointEvents);
                return;
            }
        }

        /// <summary>
        /// Rejects null, empty and the HelperUI.Tools.Error value; the Init methods drop keys that
        /// fail this check.
        /// </summary>
        private bool IsValidPointEventKey(string key)
        {
            return !String.IsNullOrEmpty(key) && key != HelperUI.Tools.Error;
        }

        /// <summary>
        /// Syncs the random-reward dictionary with the preset's categories and rebuilds the list
        /// from it. Entries for categories no longer in the preset, or with invalid keys, are
        /// removed first; each missing category then gets a default enabled reward at cost 10000.
        /// This method does not save these changes.
        /// </summary>
        protected void InitPointsRandomEvents(PointsGameConfig pointsConfig, IGameConfig gameConfig, string versionID)
        {
            RandomPointEventsCategory.Clear();

            var categories = gameConfig.GetCategories();
            // Materialized with ToArray so the removals below run over a fixed snapshot rather
            // than a query still reading the dictionary.
            var invalidOrOldCategories = pointsConfig.RandomEvents.Keys.Where(key => !categories.Contains(key) || !IsValidPointEventKey(key)).ToArray();
            foreach (var invalidOrOldCategory in invalidOrOldCategories)
            {
                if (!pointsConfig.RandomEvents.TryRemove(invalidOrOldCategory, out CustomReward deletedReward))
                {
                    HelperIO.HelperLog.LogWithConsole("InitPointsRandomEvents dict remove issue for " + invalidOrOldCategory);
                }
            }

            var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
            foreach (var category in categories)
            {
                if (!pointsConfig.RandomEvents.ContainsKey(category))
                {
                    var reward = new CustomReward {
                        Title = pointsService.GenerateCategoryRewardTitle(gameEnumID, category),
                        IsEnabled = true,
                        EventID = category,
                        Cost = 10000,
                        IsRandomEventFromCategory = true // flag to define reward category
                    };
                    if (!pointsConfig.RandomEvents.TryAdd(category, reward))
                    {
                        HelperIO.HelperLog.LogWithConsole("InitPointsRandomEvents dict add issue for " + category);
                        // After a failed add, the indexer below could miss the key, so that
                        // category gets no container.
                        continue;
                    }
                }

                // The container wraps the reward stored in the dictionary, so an existing saved
                // reward is kept rather than replaced by the default.
                RandomPointEventsCategory.Add(
                    new RandomPointEventDataContainer(pointsConfig.RandomEvents[category], gameID)
                    { OnRewardChangedInLookMode = GenerateOnRewardChangedInLookMode(versionID) });
            }
        }

        /// <summary>
        /// Only while this game's session runs: a random-category reward needs the random flag on
        /// in the config, and any other reward needs the custom flag on.
        /// </summary>
        protected async Task<bool> IsRewardNeedToUpdateOnServer(CustomReward reward)
        {
            if (IsCurrentGameSessionStarted())
            {
                var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
                var config = await pointsService.GetOrLoadGameConfig(gameEnumID, SelectedGameVersion);
                return (reward.IsRandomEventFromCategory && config.IsRandomPointEventsEnabled)
                    || (!reward.IsRandomEventFromCategory && config.IsCustomPointEventsEnabled);
            }
            return false;
        }

        /// <summary>
        /// Builds the callback each container gets, bound to the given version. Its work runs on a
        /// pool thread, and every exception inside is caught and reported or logged, so nothing
        /// escapes to the caller.
        /// </summary>
        public Action<BasePointEventDataContainer> GenerateOnRewardChangedInLookMode(string versionID)
        {
            return (container) =>
            {
                Task.Run(async () =>
                {
                    // Declared outside the try so the bad-request handler can name the reward's
                    // title; it stays null if the failure happens before the lookup.
                    CustomReward reward = null;
                    try
                    {
                        var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
                        var config = await pointsService.GetOrLoadGameConfig(gameEnumID, versionID);

                        var changedReward = container.Reward;
                        // The key under which the container's reward is stored; it can differ from
                        // the reward's EventID after another event was chosen.
                        var key = container.GetEventStorageKey();
                        if (String.IsNullOrEmpty(key))
                        {
                            HelperIO.HelperLog.LogWithConsole("GenerateOnRewardChangedInLookMode error: got null or empty key");
                            return;
                        }

                        var isRandomEvent = changedReward.IsRandomEventFromCategory;
                        // Random and custom rewards live in separate dictionaries of the same
                        // config.
                        var storage = isRandomEvent ? config.RandomEvents : config.CustomEvents;

                        // The stored instance is preferred; the changed reward is used directly
                        // only when its key is not stored.
                        var realReward = storage.ContainsKey(key) ? storage[key] : changedReward;
                        var eventId = changedReward.EventID;
                        reward = realReward;
                        container.GetEventStorageKey();
                        // The event was switched. Example: key A, new EventID B. If B already has
                        // a stored reward, the container's EventID is put back to A and the change
                        // is dropped without saving. Otherwise the stored reward takes B's default
                        // title, the container's key becomes B, and the entry is moved from A to
                        // B.
                        if (key != eventId)
                        {
                            if (storage.ContainsKey(eventId)) 
                            {
                                container.RestorePreviousEventID();
                                container.RaiseNotifyPropertyChanged(null);
                                return; // selected event already exists, disallow swap
                            }

                            var title = changedReward.IsRandomEventFromCategory 
                                ? pointsService.GenerateCategoryRewardTitle(gameEnumID, eventId)
                                : pointsService.GenerateEventRewardTitle(gameEnumID, eventId);

                            // Copies the edited fields onto the stored reward, using the generated
                            // title of the newly chosen event.
                            realReward.UpdateReward(changedReward, title, true);
                            container.SetEventStorageKey(eventId);
                            // Removing B as well, before TryAdd, keeps the add from failing on an
                            // entry already under B; only a failed add or a failed removal of A is
                            // logged.
                            var removed = storage.TryRemove(key, out CustomReward removedOld);
                            var removedNew = storage.TryRemove(eventId, out CustomReward removedOld2);
                            var added = storage.TryAdd(eventId, realReward);
                            if (!added || !removed)
                            {
                                var msg = $"add {added}, remove {removed}, remove new {removedNew} for {key}->{eventId}";
                                HelperIO.HelperLog.LogWithConsole("GenerateOnRewardChangedLookMode dict warning: " + msg);
                            }
                            // The container is pointed at the stored instance, so later edits
                            // change the object kept in the config.
                            container.Reward = realReward;
                            
                            container.RaiseNotifyPropertyChanged(null);
                        }

                        // Saved after every change, whether or not the event was switched.
                        await pointsService.SaveGameConfig(gameEnumID, versionID).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole);
                        // Only custom rewards count toward the limit, so only they trigger a
                        // recount.
                        if (!isRandomEvent)
                        {
                            UpdateIsCustomEventPointsLimitReached(config, true);
                        }
                        if (await IsRewardNeedToUpdateOnServer(realReward))
                        {
                            await pointsService.UpdateChannelPointReward(gameEnumID, versionID, realReward);
                        }
                    }
                    catch (TwitchBadRequestException br)
                    {
                        ProcessDuplicateError(br, reward, "GenerateOnRewardChangedInLookMode creating");
                    }
                    catch (TwitchRewardsLimitException)
                    {
                        HelperIO.HelperLog.LogWithConsole("GenerateOnRewardChangedInLookMode creating Twitch points error: rewards limit is reached");
                        AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(Lang.Instance.TwitchChannelPointsLimitError.Trans);
                    }
                    catch (TwitchAutomodException automod)
                    {
                        HelperIO.HelperLog.LogWithConsole("GenerateOnRewardChangedInLookMode creating Twitch points error: automod issue for name " + automod.rewardTitle);
                        var msg = Lang.Instance.TwitchChannelPointsAutomodError.TransWithName(automod.rewardTitle);
                        AppSettingsProvider.GetInstance().ComplexVM.ErrorVM?.GenerateError(msg);
                    }
                    catch (Exception ex) { HelperIO.HelperLog.LogWithConsole($"GenerateOnRewardChangedLookMode error: {ex}"); }
                });
            };
        }

        /// <summary>
        /// Syncs the custom-event dictionary with the preset's events and rebuilds both the custom
        /// list and SelectPointEventList. Entries are dropped when their key is gone from the
        /// preset, invalid, or not equal to the reward's own EventID. Titles are then corrected,
        /// and the config is saved only if something was removed or retitled.
        /// </summary>
        public void InitPointsCustomEvents(PointsGameConfig pointsConfig, IGameConfig gameConfig, string versionID)
        {
            CustomPointEventsCategory.Clear();
            SelectPointEventList.Clear();

            var events = GetEventKeyList(gameConfig);

            var invalidOrOldEvents = pointsConfig.CustomEvents
                .Where(item => !events.Contains(item.Key) || !IsValidPointEventKey(item.Key) || item.Key != item.Value.EventID).Select(item => item.Key).ToArray();
            var isStorageContaminated = false;
            foreach (var invalidOrOldEvent in invalidOrOldEvents)
            {
                if (!pointsConfig.CustomEvents.TryRemove(invalidOrOldEvent, out CustomReward deletedReward))
                {
                    HelperIO.HelperLog.LogWithConsole("InitPointsCustomEvents dict remove issue for " + invalidOrOldEvent);
                }
                else
                {
                    HelperIO.HelperLog.LogWithConsole($"InitPointsCustomEvents {gameEnumID} dict remove invalid event record for {invalidOrOldEvent} (actual id {deletedReward.EventID})");
                    isStorageContaminated = true;
                }
            }

            foreach (var point in events)
            {
                SelectPointEventList.Add(Lang.Instance.SafeGetGameEvent(point, gameID));
            }

            var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
            // Containers follow the dictionary's enumeration order, not the preset order.
            foreach (var pointPair in pointsConfig.CustomEvents)
            {
                // The |= keeps the flag set once any earlier removal or title fix changed the
                // storage.
                isStorageContaminated |= FixCustomRewardWrongDefaultTitle(pointPair.Value, pointsService);

                CustomPointEventsCategory.Add(new CustomPointEventDataContainer(pointPair.Value, gameID)
                    { OnRewardChangedInLookMode = GenerateOnRewardChangedInLookMode(versionID) });
            }

            if (isStorageContaminated)
            {
                // Started without awaiting, so this method stays synchronous.
                pointsService.SaveGameConfig(gameEnumID, versionID).RunTaskFireAndForgetSafe(HelperIO.HelperLog.LogWithConsole);
            }
        }

        /// <summary>
        /// Detects a reward whose title is the generated default of a different event and resets it
        /// to its own event's default, returning true so the caller saves. Example: a reward for
        /// event X titled as event Y's default gets X's default title. When the title is empty or
        /// the lookup returns null or empty, nothing changes.
        /// </summary>
        private bool FixCustomRewardWrongDefaultTitle(CustomReward customReward, IChannelPointsService pointsService)
        {
            var realTitle = customReward.Title;
            var realEventId = pointsService.GetCustomEventIdByTitle(gameEnumID, realTitle);
            if (String.IsNullOrEmpty(realTitle) || String.IsNullOrEmpty(realEventId))
            {
                return false;
            }
            if (customReward.EventID != realEventId)
            {
                customReward.Title = pointsService.GenerateEventRewardTitle(gameEnumID, customReward.EventID);
                HelperIO.HelperLog.LogWithConsole($"Found wrong default point name for {gameEnumID} event {customReward.EventID}");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flattens the event keys of every preset category, in category order and then in each
        /// category's key order; keys are not deduplicated.
        /// </summary>
        public List<string> GetEventKeyList(IGameConfig gameConfig)
        {
            var events = new List<string>();
            var categories = gameConfig.GetCategories();
            foreach (var category in categories)
            {
                var currentPointEvents = gameConfig.GetEvents(category);
                events.AddRange(currentPointEvents.Keys);
            }
            return events;
        }

        /// <summary>
        /// Loads this version's points config and the selected mode's average preset, rebuilds the
        /// random list and then the custom list, and finally recounts the custom limit with a
        /// CanExecute refresh.
        /// </summary>
        public virtual async Task InitPointsReward()
        {
            var versionID = SelectedGameVersion;

            var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
            var config = await pointsService.GetOrLoadGameConfig(gameEnumID, versionID);
            var gameConfig = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(gameID, GameInfoProvider.GetInstance().GetGameInfo(gameEnumID).GetSelectedModeId()).DeepClone();

            InitPointsRandomEvents(config, gameConfig, versionID);
            InitPointsCustomEvents(config, gameConfig, versionID);
            UpdateIsCustomEventPointsLimitReached(config, true);
        }

        /// <summary>
        /// Runs on the Dispatcher because SetValue on a DependencyObject must happen on its owning
        /// thread. The two SetValue calls fire OnPropertyChanged only when the stored flags differ
        /// from the current ones; in that case the config is saved and Twitch is synced as for a
        /// user toggle. Exceptions are logged and not rethrown.
        /// </summary>
        public void OnMenuSelected()
        {
            Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var versionID = SelectedGameVersion;
                    var pointsService = ServiceProvider.GetInstance().GetChannelPointsService();
                    var config = await pointsService.GetOrLoadGameConfig(gameEnumID, versionID);
                    SetValue(IsRandomPointEventsEnabledProperty, config.IsRandomPointEventsEnabled);
                    SetValue(IsCustomPointEventsEnabledProperty, config.IsCustomPointEventsEnabled);
                    await InitPointsReward();
                }
                catch (Exception ex)
                {
                    HelperIO.HelperLog.LogWithConsole($"GameEventsVM->OnMenuSelected Dispatcher.InvokeAsync->{gameID} error: {ex}");
                }
            });
        }
    }
}
