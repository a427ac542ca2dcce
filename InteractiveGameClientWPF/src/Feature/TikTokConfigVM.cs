/*
 * Runs the TikTok trigger settings page for one game. It keeps two bound lists of trigger
 * containers: custom triggers aimed at a single game event, and random triggers aimed at an event
 * category. The lists are filled from a TikTokConfigModel for the selected trigger preset, and
 * changes are written back through that model. When the menu opens or the preset changes,
 * InternalOnPresetChanged runs several steps in order on the UI dispatcher: load the preset into
 * the model, subscribe to app events once, record the mod version, then rebuild the
 * version-dependent lists. Edits go through commands and the trigger picker page and end in
 * StartSavingConfigTask, which may fork the default preset into a new custom one before the
 * model's delayed save. A single-slot SemaphoreSlim and a set of flags keep these async steps from
 * overlapping.
 */
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Feature.Pages.Settings;
using InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker;
using InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker.Data;
using InteractiveGameClientWPF.Feature.Popup.GetSubscription;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.EventEmitter;
using InteractiveGameClientWPF.Service.EventEmitter.EventData;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using InteractiveGameClientWPF.Service.TikTokData;
using InteractiveGameClientWPF.Service.TikTokGifts;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using InteractiveGameClientWPF.Utility;
using StreamerConfigUtility;
using StreamerConfigUtility.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Derives from DependencyObject so it can expose dependency properties to the view and use its
    /// Dispatcher to move work onto the UI thread.
    /// </summary>
    public class TikTokConfigVM : DependencyObject
    {
        /// <summary>
        /// One-slot async lock shared by LoadConfig, UpdateModVersionChangedStatus,
        /// InitVersionDependedParts, InternalOnMenuLoading and the preset swap in
        /// StartSavingConfigTask. SemaphoreSlim is not reentrant, so none of these may call another
        /// of them while holding it.
        /// </summary>
        private readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);
        private readonly GameNames gameEnumId;
        /// <summary>
        /// String form of the enum, used as the game key for preset services, Lang lookups and
        /// every container built here.
        /// </summary>
        private readonly string gameId;

        /// <summary>
        /// Random-category triggers shown on the page; filled by InitRandomEventsCategoryList and
        /// the add command.
        /// </summary>
        public ObservableCollection<TikTokEventContainer> CreatedRandomEvents { get; } = new ObservableCollection<TikTokEventContainer>();
        /// <summary>
        /// Custom-event triggers shown on the page; kept at or below the subscription-dependent
        /// limit by InitCustomEventList and AddMissedTriggers.
        /// </summary>
        public ObservableCollection<TikTokEventContainer> CreatedCustomEvents { get; } = new ObservableCollection<TikTokEventContainer>();
        /// <summary>
        /// Picker choices for custom triggers: each category that still has enabled events appears
        /// as a separator followed by its events. Callers clear it before InitAvailableEventList
        /// appends to it again.
        /// </summary>
        private readonly List<IComboBoxItem> availableEventList = new List<IComboBoxItem>();
        /// <summary>
        /// Picker choices for random triggers: one item per category in the average preset, whether
        /// or not any of its events are enabled.
        /// </summary>
        private readonly List<IComboBoxItem> availableCategoryList = new List<IComboBoxItem>();

        /// <summary>
        /// Preset whose triggers the model currently holds; LoadConfig skips reloading for the same
        /// ID, and StartSavingConfigTask saves under it.
        /// </summary>
        private string lastLoadedPresetId;
        /// <summary>
        /// Set once InternalOnMenuLoading has subscribed its emitter handlers, so they are added
        /// only once.
        /// </summary>
        private bool isMenuLoaded;
        /// <summary>
        /// Raised by UpdateModVersionChangedStatus when the version differs from the last one seen;
        /// InitVersionDependedParts consumes and clears it.
        /// </summary>
        private bool isModVersionChanged;
        /// <summary>
        /// Cached subscription flag; it decides the custom trigger limit through
        /// model.GetCustomEventsLimit.
        /// </summary>
        private bool isSub;
        /// <summary>
        /// Mod version passed to the event version service by IsEventVersionEnabled; it stays null
        /// until the first UpdateModVersionChangedStatus call.
        /// </summary>
        private string lastSelectedModVersion;

        private readonly TikTokConfigModel model;
        /// <summary>
        /// True while StartSavingConfigTask replaces the default preset with a new custom one;
        /// InternalOnPresetChanged ignores every preset-change notification in that window.
        /// </summary>
        private bool isHotReloading;

        private readonly PresetVM presetVM;
        public IPresetVM PresetVM => presetVM;

        /// <summary>
        /// Only registers the model and this VM with GameInfoProvider and wires up the preset VM;
        /// the lists stay empty until OnMenuSelected or a preset notification loads them.
        /// </summary>
        public TikTokConfigVM(GameNames gameEnumId)
        {
            this.gameEnumId = gameEnumId;
            gameId = gameEnumId.ToString();
            model = new TikTokConfigModel(gameEnumId);
            GameInfoProvider.GetInstance().RegisterTikTokConfigModel(gameEnumId, model);
            GameInfoProvider.GetInstance().RegisterTikTokConfigVM(gameEnumId, this);
            presetVM = new TikTokTriggersPresetVM(gameEnumId);
            SubscribeOnPresetEvents();
        }

        private void SubscribeOnPresetEvents()
        {
            // A user preset switch passes ignoreVersion true, so the lists are rebuilt even when
            // the mod version has not changed.
            presetVM.OnPresetChanged = (EventPresetDataContainer preset) =>
            {
                InternalOnPresetChanged(preset.ID, true);
            };
        }

        /// <summary>
        /// Localized labels are read from Lang each time the getter runs, so they follow the
        /// current language.
        /// </summary>
        public string RandomEventsTitle => Lang.Instance.RandomEventsTitle.Trans;
        public string CustomEventsTitle => Lang.Instance.CustomEventsTitle.Trans;
        public string CmdEditCustomEventTriggerText => Lang.Instance.CmdEditCustomEventTriggerText.Trans;
        public string CmdAddCustomEventTriggerText => Lang.Instance.CmdAddCustomEventTriggerText.Trans;
        public string CustomEventsLimitIsReachedText => Lang.Instance.CustomEventsLimitIsReachedText.Trans;
        public string TikTokAuthIsRequiredText => Lang.Instance.TikTokAuthIsRequiredText.Trans;
        public string TikTokOpenSubPageBtn => Lang.Instance.GetSubButtonText.Trans;

        /// <summary>
        /// Starts false. InternalOnMenuLoading and the subscription-change handler set it from the
        /// subscription flag.
        /// </summary>
        public static readonly DependencyProperty IsRandomCategoriesAvailableProperty = DependencyProperty.Register(
            nameof(IsRandomCategoriesAvailable),
            typeof(bool),
            typeof(TikTokConfigVM),
            new PropertyMetadata(false)
        );
        public bool IsRandomCategoriesAvailable
        {
            get => (bool)GetValue(IsRandomCategoriesAvailableProperty);
            set => SetValue(IsRandomCategoriesAvailableProperty, value);
        }

        /// <summary>
        /// Starts true, so the page treats the limit as reached until
        /// UpdateIsCustomEventsLimitReached computes the real count.
        /// </summary>
        public static readonly DependencyProperty IsCustomEventsLimitReachedProperty = DependencyProperty.Register(
            nameof(IsCustomEventsLimitReached),
            typeof(bool),
            typeof(TikTokConfigVM),
            new PropertyMetadata(true)
        );
        public bool IsCustomEventsLimitReached
        {
            get => (bool)GetValue(IsCustomEventsLimitReachedProperty);
            set => SetValue(IsCustomEventsLimitReachedProperty, value);
        }

        /// <summary>
        /// Counts the model's custom triggers that pass the current version and event-type filter
        /// and compares the count with the limit. With a limit of 3, two passing triggers give
        /// false and three give true.
        /// </summary>
        private async Task UpdateIsCustomEventsLimitReached()
        {
            int currentCount = await model.GetCustomEventsTriggersCountAsync(GenerateTriggerEventVersionFilter());
            IsCustomEventsLimitReached = (currentCount >= GetCustomEventsLimit());
        }

        /// <summary>
        /// Starts true; InternalOnPresetChanged sets it true again at the start of each reload and
        /// false after the rebuild.
        /// </summary>
        public static readonly DependencyProperty ShowLoadingProperty = DependencyProperty.Register(
            nameof(ShowLoading),
            typeof(bool),
            typeof(TikTokConfigVM),
            new PropertyMetadata(true)
        );
        public bool ShowLoading
        {
            get => (bool)GetValue(ShowLoadingProperty);
            set => SetValue(ShowLoadingProperty, value);
        }

        /// <summary>
        /// Builds a new array of the eight trigger kinds on each call, each with its key, localized
        /// label and an image fetched by the same key.
        /// </summary>
        public static ITrigger[] GetTriggerItems()
        {
            var imageManager = ServiceProvider.GetInstance().GetTikTokImageManager();
            var list = new ITrigger[]
            {
                new TikTokTriggerWithImage("gift", Lang.Instance.TikTokGiftTriggerText.Trans, imageManager.GetImage("gift")),
                new TikTokTriggerWithImage("coins", Lang.Instance.TikTokCoinsTriggerText.Trans, imageManager.GetImage("coins")),
                new TikTokTriggerWithImage("like", Lang.Instance.TikTokLikeTriggerText.Trans, imageManager.GetImage("like")),
                new TikTokTriggerWithImage("all_likes", Lang.Instance.TikTokAllLikesTriggerText.Trans, imageManager.GetImage("all_likes")),
                new TikTokTriggerWithImage("follow", Lang.Instance.TikTokFollowTriggerText.Trans, imageManager.GetImage("follow")),
                new TikTokTriggerWithImage("sub", Lang.Instance.TikTokSubscribeTriggerText.Trans, imageManager.GetImage("sub")),
                new TikTokTriggerWithImage("share", Lang.Instance.TikTokShareTriggerText.Trans, imageManager.GetImage("share")),
                new TikTokTriggerWithImage("join", Lang.Instance.TikTokJoinTriggerText.Trans, imageManager.GetImage("join")),
            };
            return list;
        }

        /// <summary>
        /// Prepares a TikTokTriggerPickerVM for one container: gift list, current gift, current
        /// event or category, and save and cancel callbacks. It then switches the settings view to
        /// the picker page and returns to the previous page afterwards.
        /// </summary>
        private void ShowTriggerPickerBlock(TikTokEventContainer container)
        {
            var settings = AppSettingsProvider.GetInstance().ComplexVM.SettingsVM;
            var oldPageType = settings.SelectedPageType;
            // The page saved here is where save and cancel navigate back to, so it must not be the
            // picker page itself.
            if (oldPageType == SettingsComplexVM.PageType.tiktok_trigger_picker)
            {
                HelperLog.LogWithConsole("TikTokConfigVM error: old page should not be tiktok_trigger_picker");
                return;
            }

            var tiktokGiftsService = ServiceProvider.GetInstance().GetTikTokGiftsService();
            // FilterPopularEvents keeps every gift unless the debug setting limits the list to
            // popular gifts.
            var filteredList = tiktokGiftsService.GiftsData.Where(FilterPopularEvents).ToArray();
            var giftsWithImgList = filteredList.Select(item => new TikTokGiftWithImage(item)).ToList();

            var triggerSource = container.Trigger.GetSource();
            TikTokGiftWithImage selectedGift = null;
            // giftId is null when the trigger has no source or its source carries no gift
            // parameter.
            var giftId = triggerSource?.GiftParameter_ID;
            if (triggerSource != null && giftId != null)
            {
                if (triggerSource.type == "gift")
                {
                    // If the trigger's gift is missing from the filtered list, a container from
                    // GetDeprecatedGiftContainer is inserted at the front, so the picker can still
                    // show the current choice.
                    selectedGift = giftsWithImgList.FirstOrDefault(item => item.Id == triggerSource.GiftParameter_ID);
                    if (selectedGift == null)
                    {
                        selectedGift = new TikTokGiftWithImage(tiktokGiftsService.GetDeprecatedGiftContainer(giftId));
                        bool isContains = false;
                        foreach (var item in giftsWithImgList)
                        {
                            if (item.Id == giftId)
                            {
                                isContains = true;
                                break;
                            }
                        }
                        if (!isContains)
                        {
                            giftsWithImgList.Insert(0, selectedGift);
                        }
                    }
                }
            }

            // Collects the IDs of deprecated gifts other than the one this trigger uses. With
            // deprecated gifts A and B and a trigger on A, only B is removed from the picker list.
            var indexesToDelete = new List<string>();
            foreach (var item in filteredList)
            {
                if (item.isDeprecated && giftId != item.gift.id)
                {
                    indexesToDelete.Add(item.gift.id);
                }
            }
            if (indexesToDelete.Count > 0)
            {
                // Walks backwards so RemoveAt does not shift items that have not been checked yet.
                for (int i = giftsWithImgList.Count - 1; i >= 0; i--)
                {
                    if (indexesToDelete.Contains(giftsWithImgList[i].Id))
                    {
                        giftsWithImgList.RemoveAt(i);
                    }
                }
            }

            // A trigger without a readable source falls back to a like source built with 50, so
            // the picker always gets a source to edit.
            if (triggerSource == null)
            {
                HelperLog.LogWithConsole("TikTokConfigVM error: wrong trigger source in configs. Try to create Like template.");
                triggerSource = TikTokTriggerSource.TriggerSource.CreateLikeSource(50);
            }

            var vm = new TikTokTriggerPickerVM();
            var items = GetTriggerItems();
            var eventData = container.TargetEvent;
            var isCategoryRandomEvent = container.isCategoryRandomEvent;
            // Random-category containers pick from categories and custom containers pick from
            // events; both lists are shared across picker openings.
            var availableCategoryOrEventList = isCategoryRandomEvent ? availableCategoryList : availableEventList;
            // Selection flags persist from earlier openings. An item is selected only if it is a
            // trigger-event item whose event ID and category ID both match the container's target;
            // every other item, separators included, is cleared.
            foreach (var item in availableCategoryOrEventList)
            {
                if (item is ComboBoxItem_TriggerEventInfo cb)
                {
                    var current = cb.Value;
                    if (eventData != null)
                    {
                        item.IsSelected = eventData.EventID == current.EventID && eventData.CategoryID == current.CategoryID;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
                else
                {
                    item.IsSelected = false;
                }
            }

            // The picker gets an array copy of the choices, so later rebuilds of the list do not
            // change what it shows.
            vm.InitItems(container, items, triggerSource, selectedGift, giftsWithImgList, availableCategoryOrEventList.ToArray());

            var emitter = ServiceProvider.GetInstance().GetEventEmitterService();
            // Cancel leaves the container unchanged. The logging sits in its own try so that
            // navigating back always happens.
            vm.onCancel = () =>
            {
                try
                {
                    var targetEventID = container.Trigger.TargetEventID;
                    var targetEventsCategoryID = container.Trigger.TargetEventsCategoryID;
                    HelperLog.LogWithConsole("TikTokConfigVM picker: cancel choice or closed for eid '" + targetEventID + "', cid '" + targetEventsCategoryID + "'");
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM onCancel error: {ex}");
                }
                emitter.TriggerEvent_OnSettingsAppPageChanged(this, oldPageType);
            };
            // Only a changed result updates the container's trigger and event and starts a save.
            // Exceptions are logged, and navigation back to the old page happens either way.
            vm.onSave = (TikTokTriggerPickerVM.SelectResult result) =>
            {
                try
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM onSave info: changed {result.isChanged}, {result.newSource}");
                    if (result.isChanged)
                    {
                        container.UpdateTrigger(result.newSource);
                        container.UpdateEvent(result.eventData, result.isRandomEvent);
                        StartSavingConfigTask();
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM onSave error: {ex}");
                }
                emitter.TriggerEvent_OnSettingsAppPageChanged(this, oldPageType);
            };

            // The picker VM is set up before the page-change event fires, so the page opens on a
            // ready VM.
            settings.InitTikTokPicker(vm);
            emitter.TriggerEvent_OnSettingsAppPageChanged(this, SettingsComplexVM.PageType.tiktok_trigger_picker);
        }

        /// <summary>
        /// Used as a Where predicate. With ShowOnlyPopularGifts on, a gift passes if its name or
        /// its ID is in the popular lists; otherwise every gift passes.
        /// </summary>
        private bool FilterPopularEvents(ImageContainer items)
        {
            if (DebugSettingsFactory.GetSettings().ShowOnlyPopularGifts)
            {
                return TikTokPopularGifts.giftNames.Contains(items.gift.name) || TikTokPopularGifts.giftIds.Contains(items.gift.id);
            }
            return true;
        }

        /// <summary>
        /// Each get creates a new command, which opens the subscription window as a modal dialog.
        /// </summary>
        public ICommand CmdShowSubscriptionWindow
        {
            get => new RelayCommand((o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdShowSubscriptionWindow");
                new GetSubscriptionWindow(new GetSubscriptionVM(AppSettingsProvider.GetInstance().ComplexVM.ErrorUI), true).ShowDialog();
            });
        }

        /// <summary>
        /// The container leaves the page even if the model fails to remove it; the failure is only
        /// logged. Then the list is topped up from triggers not yet shown, the limit flag is
        /// recomputed, and a save starts.
        /// </summary>
        public ICommand CmdRemoveCustomEventTrigger
        {
            get => new AsyncRelayCommand<TikTokEventContainer>(async container =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdRemoveCustomEventTrigger");
                bool result = await model.RemoveCustomEventFromConfigAsync(container.Trigger);
                if (!result)
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM->CmdRemoveCustomEventTrigger error: failed removing trigger {container.Trigger}");
                }
                CreatedCustomEvents.Remove(container);
                await AddMissedTriggers();
                await UpdateIsCustomEventsLimitReached();
                StartSavingConfigTask();
            });
        }

        /// <summary>
        /// Unlike custom removal, nothing is refilled and the custom limit flag is left alone.
        /// </summary>
        public ICommand CmdRemoveRandomEventTrigger
        {
            get => new AsyncRelayCommand<TikTokEventContainer>(async container =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdRemoveRandomEventTrigger");
                bool result = await model.RemoveRandomEventFromConfigAsync(container.Trigger);
                if (!result)
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM->CmdRemoveRandomEventTrigger error: failed removing trigger {container.Trigger}");
                }
                CreatedRandomEvents.Remove(container);
                StartSavingConfigTask();
            });
        }

        /// <summary>
        /// Marks the container as recently changed before opening the picker; the random-category
        /// edit command does not set this flag.
        /// </summary>
        public ICommand CmdEditCustomEventTrigger
        {
            get => new RelayCommand((o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdEditCustomEventTrigger");
                if (o is TikTokEventContainer container)
                {
                    container.IsContainerRecentlyChanged = true;
                    ShowTriggerPickerBlock(container);
                }
            });
        }

        public ICommand CmdEditRandomCategoryTrigger
        {
            get => new RelayCommand((o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdEditRandomCategoryTrigger");
                if (o is TikTokEventContainer container)
                {
                    ShowTriggerPickerBlock(container);
                }
            });
        }

        /// <summary>
        /// Both test commands pass the container and the game to the test-events VM; any exception
        /// is logged and not rethrown.
        /// </summary>
        public ICommand CmdTestCustomEventTrigger
        {
            get => new RelayCommand((o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdTestCustomEventTrigger");
                if (o is TikTokEventContainer container)
                {
                    try
                    {
                        AppSettingsProvider.GetInstance().ComplexVM.TestEventsVM.CmdActivateTestEventFromTikTokPage(container, gameEnumId);
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"MenuVM->CmdTestCustomEventTrigger error: {ex}");
                    }
                }
            });
        }

        public ICommand CmdTestRandomEventTrigger
        {
            get => new RelayCommand((o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdTestRandomEventTrigger");
                if (o is TikTokEventContainer container)
                {
                    try
                    {
                        AppSettingsProvider.GetInstance().ComplexVM.TestEventsVM.CmdActivateTestEventFromTikTokPage(container, gameEnumId);
                    }
                    catch (Exception ex)
                    {
                        HelperLog.LogWithConsole($"MenuVM->CmdTestRandomEventTrigger error: {ex}");
                    }
                }
            });
        }

        /// <summary>
        /// Tops CreatedCustomEvents up to the limit from the model. At the limit it does nothing;
        /// above it, the list is cleared and rebuilt by InitCustomEventList. Below it, e.g. 3 shown
        /// with a limit of 5, it asks for up to 2 more triggers that pass the version filter and
        /// whose event is not already shown.
        /// </summary>
        private async Task AddMissedTriggers()
        {
            int maximum = GetCustomEventsLimit();
            var createdEventsCount = CreatedCustomEvents.Count;
            if (createdEventsCount == maximum)
            {
                return;
            }
            else if (createdEventsCount > maximum)
            {
                CreatedCustomEvents.Clear();
                await InitCustomEventList();
                return;
            }
            var filter = GenerateTriggerEventVersionFilter();
            var triggers = await model.GetCustomEventsTriggersCopyAsync(maximum - createdEventsCount, source => {
                // A source counts as already shown only when it is not a category event and its
                // TargetEventID matches a shown container; category sources never count as shown.
                bool isContainsInCreated = CreatedCustomEvents.Any(created => !source.IsCategoryEvent && source.TargetEventID == created.Trigger.TargetEventID);
                return !isContainsInCreated && filter(source);
            });
            var presetConfig = GetCurrentPresetConfig();
            foreach (var trigger in triggers)
            {
                var eventId = trigger.TargetEventID;
                var isCategory = trigger.IsCategoryEvent;
                // Category triggers get the fake random event ID and their own category; event
                // triggers get their event ID and the category found for it in the current preset.
                var container = new TikTokEventContainer(trigger, OnTriggerChangedByUI, isCategory, isCategory ? Lang.GetFakeRandomEventID() : eventId, isCategory ? trigger.TargetEventsCategoryID : presetConfig.FindCategoryIdByEventId(eventId), gameId);
                CreatedCustomEvents.Add(container);
            }
        }

        /// <summary>
        /// Given to every container, so any edit made inside a container row starts a save.
        /// </summary>
        private void OnTriggerChangedByUI()
        {
            StartSavingConfigTask();
        }

        /// <summary>
        /// Combobox entries show category and event names in upper case using the invariant
        /// culture.
        /// </summary>
        private string GetCategoryName_ComboBoxItem(string categoryId)
        {
            return Lang.Instance.SafeGetGameCategory(categoryId, gameId).ToUpperInvariant();
        }

        private string GetEventName_ComboBoxItem(string eventId)
        {
            return Lang.Instance.SafeGetGameEvent(eventId, gameId, "").ToUpperInvariant();
        }

        /// <summary>
        /// The limit depends on the cached isSub flag, so it changes once the subscription handler
        /// updates that flag.
        /// </summary>
        private int GetCustomEventsLimit()
        {
            return model.GetCustomEventsLimit(isSub);
        }

        /// <summary>
        /// Adds a custom trigger aimed at the first event of a deep clone of the game's average
        /// preset. Its default source is a gift source with the first popular gift ID and 1. If the
        /// model rejects the trigger, the page is left unchanged. Otherwise the container is added,
        /// the limit flag is recomputed, the main scroll view jumps to the end, and a save starts.
        /// </summary>
        public ICommand CmdAddCustomEventTrigger
        {
            get => new AsyncRelayCommand<object>(async (o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdAddCustomEventTrigger");
                var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
                var configPreset = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(gameId, gameInfo.GetSelectedModeId()).DeepClone();

                var events = configPreset.GetAllEvents();
                // An empty event list would leave no target for events[0], so the command stops
                // here.
                if (events.Count == 0)
                {
                    HelperLog.LogWithConsole("TikTokConfigVM->CmdAddCustomEventTrigger error: found 0 base events, can't create custom event");
                    return;
                }
                var trigger = new TikTokTriggerSource()
                {
                    IsEnabled = true,
                    TargetEventID = events[0],
                };
                var source = TikTokTriggerSource.TriggerSource.CreateGiftSource(TikTokPopularGifts.giftIds.FirstOrDefault(), 1);
                trigger.SetSource(source);
                
                bool result = await model.AddCustomEventToConfigAsync(trigger);
                if (!result)
                {
                    HelperLog.LogConsole($"TikTokConfigVM->CmdAddCustomEventTrigger error: failed adding trigger {trigger}");
                    return;
                }
                var presetConfig = GetCurrentPresetConfig();
                var container = new TikTokEventContainer(trigger, OnTriggerChangedByUI, false, trigger.TargetEventID, presetConfig.FindCategoryIdByEventId(trigger.TargetEventID), gameId);
                CreatedCustomEvents.Add(container);
                await UpdateIsCustomEventsLimitReached();

                HookHotReload.GetMainScroll()?.ScrollToEnd();
                StartSavingConfigTask();
            });
        }

        /// <summary>
        /// Same flow as the custom add, but aimed at the first category with the fake random event
        /// ID. It has no limit recompute and no scrolling.
        /// </summary>
        public ICommand CmdAddRandomEventTrigger
        {
            get => new AsyncRelayCommand<object>(async (o) =>
            {
                HelperLog.LogConsole("TikTokConfigVM->CmdAddRandomEventTrigger");
                var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
                var configPreset = ServiceProvider.GetInstance().GetCostsPresetService().GetGameAveragePreset(gameId, gameInfo.GetSelectedModeId()).DeepClone();

                var categories = configPreset.GetCategories();
                if (categories.Length == 0)
                {
                    HelperLog.LogWithConsole("TikTokConfigVM->CmdAddRandomEventTrigger error: found 0 base events, can't create custom event");
                    return;
                }
                var trigger = new TikTokTriggerSource()
                {
                    IsEnabled = true,
                    TargetEventsCategoryID = categories[0],
                };
                var source = TikTokTriggerSource.TriggerSource.CreateGiftSource(TikTokPopularGifts.giftIds.FirstOrDefault(), 1);
                trigger.SetSource(source);

                bool result = await model.AddRandomEventToConfigAsync(trigger);
                if (!result)
                {
                    HelperLog.LogConsole($"TikTokConfigVM->CmdAddRandomEventTrigger error: failed adding trigger {trigger}");
                    return;
                }
                
                var container = new TikTokEventContainer(trigger, OnTriggerChangedByUI, true, Lang.GetFakeRandomEventID(), trigger.TargetEventsCategoryID, gameId);
                CreatedRandomEvents.Add(container);

                StartSavingConfigTask();
            });
        }

        /// <summary>
        /// Runs on the dispatcher without callers waiting for it. It optionally sends
        /// change_integration_status, then builds tiktok_overlay_triggers from the subscription
        /// service's cached value (the local isSub, not the field) and awaits Init before sending.
        /// </summary>
        private void SendOverlayEvents(bool sendSessionStatus)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                var eventsService = ServiceProvider.GetInstance().GetOverlayEventsService();
                if (sendSessionStatus)
                {
                    var sessionStatusEvent = new ChangeIntegrationStatus();
                    eventsService.SendExternalEvent("change_integration_status", sessionStatusEvent);
                }
                bool isSub = ServiceProvider.GetInstance().GetSubscriptionService().IsSubCachedValue;
                var triggersEvent = new TikTokOverlayTriggers(isSub);
                await triggersEvent.Init();
                eventsService.SendExternalEvent("tiktok_overlay_triggers", triggersEvent);
            });
        }

        /// <summary>
        /// Checks twice: the outer check avoids the lock when the preset is already loaded, and the
        /// inner one covers a caller that loaded it while this one waited. lastLoadedPresetId is
        /// set only after InitModel succeeds, so a failed load is retried on the next call;
        /// exceptions are logged and swallowed.
        /// </summary>
        private async Task LoadConfig(string presetID)
        {
            if (lastLoadedPresetId == presetID)
            {
                return;
            }
            await asyncLocker.WaitAsync();
            try
            {
                if (lastLoadedPresetId == presetID)
                {
                    return;
                }
                await model.InitModel(presetID);
                lastLoadedPresetId = presetID;
                model.SaveIfPresetNotExists();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigVM->LoadConfig {gameEnumId} error: {ex}");
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Sets the change flag only when the version differs. The field starts null, so the first
        /// non-null version always counts as a change.
        /// </summary>
        private async Task UpdateModVersionChangedStatus(string version)
        {
            await asyncLocker.WaitAsync();
            try
            {
                if (lastSelectedModVersion != version)
                {
                    lastSelectedModVersion = version;
                    isModVersionChanged = true;
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigVM->UpdateModVersionChangedStatus {gameEnumId} error: {ex}");
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// The same two-step check on the flag; ignoreVersion forces a rebuild. The flag is cleared
        /// before rebuilding, so a failed rebuild is not retried until the next version change or
        /// forced call.
        /// </summary>
        private async Task InitVersionDependedParts(bool ignoreVersion)
        {
            if (!isModVersionChanged && !ignoreVersion)
            {
                return;
            }
            await asyncLocker.WaitAsync();
            try
            {
                if (!isModVersionChanged && !ignoreVersion)
                {
                    return;
                }
                isModVersionChanged = false;
                HelperLog.LogConsole($"TikTokConfigVM->InitVersionDependedParts->{gameEnumId}");
                // All four lists are cleared because each Init method appends. The custom list is
                // built first, then the event choices, then random triggers, and the limit is
                // computed last from the model.
                CreatedCustomEvents.Clear();
                availableEventList.Clear();
                CreatedRandomEvents.Clear();
                availableCategoryList.Clear();
                await InitCustomEventList();
                InitAvailableEventList();
                await InitRandomEventsCategoryList();
                await UpdateIsCustomEventsLimitReached();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigVM->InitVersionDependedParts {gameEnumId} error: {ex}");
            }
            finally
            {
                asyncLocker.Release();
            }
            // Runs only after a rebuild was attempted; the early returns inside the try skip it.
            SendOverlayEvents(false);
        }
        
        /// <summary>
        /// Recomputes displayed names after a language change. In the event choice list, separators
        /// are renamed as categories and other items as events, using each item's string value.
        /// Items without a string value are left unchanged and logged.
        /// </summary>
        private void OnLangChanged()
        {
            foreach (var item in CreatedRandomEvents)
            {
                item.DisplayedName = TikTokEventContainer.GetCategoryName_CreatedEventsBlock(item.Trigger.TargetEventsCategoryID, gameId);
            }
            foreach (var item in CreatedCustomEvents)
            {
                item.DisplayedName = TikTokEventContainer.GetEventName_CreatedEventsBlock(item.Trigger.TargetEventID, gameId);
            }
            foreach (var item in availableEventList)
            {
                if (item is IComboBoxItem_StringValue bItem)
                {
                    var newName = item.IsSeparator ? GetCategoryName_ComboBoxItem(bItem.StringValue) : GetEventName_ComboBoxItem(bItem.StringValue);
                    item.DisplayedName = newName;
                }
                else
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM->OnLangChanged warn: found unexpected combobox item type");
                }
            }
            foreach (var item in availableCategoryList)
            {
                if (item is IComboBoxItem_StringValue bItem)
                {
                    var newName = GetCategoryName_ComboBoxItem(bItem.StringValue);
                    item.DisplayedName = newName;
                }
                else
                {
                    HelperLog.LogWithConsole($"TikTokConfigVM->OnLangChanged warn: found unexpected combobox item type");
                }
            }
        }

        /// <summary>
        /// Passes null where the custom list passes a version filter, and adds every returned
        /// random trigger under the fake random event ID.
        /// </summary>
        private async Task InitRandomEventsCategoryList()
        {
            var sources = await model.GetRandomEventsTriggersCopyAsync(null);
            foreach (var source in sources)
            {
                var container = new TikTokEventContainer(source, OnTriggerChangedByUI, true, Lang.GetFakeRandomEventID(), source.TargetEventsCategoryID, gameId);
                CreatedRandomEvents.Add(container);
            }
        }

        /// <summary>
        /// gameInfo and the event-type model are captured when the filter is built.
        /// lastSelectedModVersion is read each time the filter runs. The event-type check is added
        /// only when the game has such a model.
        /// </summary>
        private Func<TikTokTriggerSource, bool> GenerateTriggerEventVersionFilter()
        {
            var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
            var eventTypeModel = GameInfoProvider.GetInstance().GetEventTypeModel(gameEnumId);
            if (eventTypeModel == null)
            {
                return trigger => IsEventVersionEnabled(gameInfo, trigger.TargetEventID);
            }
            else
            {
                return trigger => IsEventVersionEnabled(gameInfo, trigger.TargetEventID) && eventTypeModel.IsEventEnabled(trigger.TargetEventID);
            }
        }

        /// <summary>
        /// Takes at most the current limit of custom triggers that pass the version filter and
        /// appends them, so callers clear the list first.
        /// </summary>
        private async Task InitCustomEventList()
        {
            var sources = await model.GetCustomEventsTriggersCopyAsync(GetCustomEventsLimit(), GenerateTriggerEventVersionFilter());
            var presetConfig = GetCurrentPresetConfig();
            foreach (var source in sources)
            {
                var eventId = source.TargetEventID;
                var container = new TikTokEventContainer(source, OnTriggerChangedByUI, false, eventId, presetConfig.FindCategoryIdByEventId(eventId), gameId);
                CreatedCustomEvents.Add(container);
            }
        }

        /// <summary>
        /// Resolves the custom or default preset for the selected mode and current preset ID. It is
        /// used to find the category of a custom trigger's event.
        /// </summary>
        private IGameConfig GetCurrentPresetConfig()
        {
            IStreamerCostPresetsService presetService = ServiceProvider.GetInstance().GetCostsPresetService();
            var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
            var presetId = GetCurrentPresetID();
            return presetService.GetGameCustomOrDefaultPreset(gameId, gameInfo.GetSelectedModeId(), presetId);
        }

        /// <summary>
        /// Every category from the average preset goes into availableCategoryList. A section in
        /// availableEventList is added only when some event survives both checks. For events e1 and
        /// e2 with e2 disabled by version, the section is a separator then e1, and a category with
        /// no surviving events gets no section.
        /// </summary>
        private void InitAvailableEventList()
        {
            var presetService = ServiceProvider.GetInstance().GetCostsPresetService();
            var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
            var configPreset = presetService.GetGameAveragePreset(gameId, gameInfo.GetSelectedModeId()).DeepClone();
            var categories = configPreset.GetCategories();
            var currentGameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
            var eventTypeModel = GameInfoProvider.GetInstance().GetEventTypeModel(gameEnumId);

            foreach (var category in categories)
            {
                // Add random category
                var container = new ComboBoxItem_TriggerEventInfo(Lang.GetFakeRandomEventID(), category, GetCategoryName_ComboBoxItem(category), false);
                availableCategoryList.Add(container);

                // Check is category empty by version games
                var eventsList = new List<IComboBoxItem>();
                var events = configPreset.GetEvents(category);
                foreach (var eventId in events.Keys)
                {
                    if (!IsEventVersionEnabled(currentGameInfo, eventId))
                    {
                        HelperLog.LogDebugWithConsole("TikTokConfigVM->InitAvailableEventList skip disabled by " + gameId + " version event: " + eventId);
                        continue;
                    }
                    else if (eventTypeModel?.IsEventEnabled(eventId) == false)
                    {
                        HelperLog.LogWithConsole("TikTokConfigVM->InitAvailableEventList skip disabled by " + gameId + " events set: " + eventId);
                        continue;
                    }
                    var containerE = new ComboBoxItem_TriggerEventInfo(eventId, category, GetEventName_ComboBoxItem(eventId), false);
                    eventsList.Add(containerE);
                }
                if (eventsList.Count > 0)
                {
                    // Add category item separator
                    var displayedName = GetCategoryName_ComboBoxItem(category);
                    var separator = new CustomComboBoxItemSeparator(category, displayedName);
                    availableEventList.Add(separator);
                    foreach (var item in eventsList)
                    {
                        availableEventList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the event version service using the game's ID and the last recorded mod version.
        /// </summary>
        private bool IsEventVersionEnabled(IGameInfo gameInfo, string eventID)
        {
            return ServiceProvider.GetInstance().GetEventVersionService().IsEnabledEvent(gameInfo.GameID, lastSelectedModVersion, eventID);
        }

        /// <summary>
        /// Saving into the default preset is not allowed. Instead, a custom preset is created with
        /// a generated name, passing the default preset's ID, and made the selected preset;
        /// isHotReloading stays true until the model has been moved to it. If creation returns no
        /// ID, the flag is reset and nothing is saved.
        /// </summary>
        private void StartSavingConfigTask()
        {
            var presedIdToSave = lastLoadedPresetId;

            bool isNewCreated = false;
            // Create new preset config, if we try to save triggers in default preset
            if (model.IsDefaultPreset(presedIdToSave))
            {
                isHotReloading = true;
                // Existing presets of the game, used to generate the next free preset name.
                var firstName = ServiceProvider.GetInstance().GetTikTokPresetService().GetPresetListCopyByGame(gameId);
                var newName = GamePresetService.GenerateNextNewPresetName(firstName, gameId, HelperLog.LogWithConsole);
                presedIdToSave = presetVM.CreateCustomPreset_ExternalSource(newName, presedIdToSave);
                if (string.IsNullOrEmpty(presedIdToSave))
                {
                    HelperLog.LogWithConsole("TikTokConfigVM->StartSavingConfigTask error: new preset ID is null or empty. Can't save changes");
                    isHotReloading = false;
                    return;
                }
                presetVM.ChangeSelectedPreset_ExternalSource(presedIdToSave, false, false);
                isNewCreated = true;
            }
            // The model is switched under the lock so it cannot overlap LoadConfig or a rebuild.
            // The write itself is left to the model's delayed save task, followed by an overlay
            // update.
            Dispatcher.InvokeAsync(async () =>
            {
                if (isNewCreated)
                {
                    await asyncLocker.WaitAsync();
                    try
                    {
                        lastLoadedPresetId = presedIdToSave;
                        await model.ChangePresetHotReplacing(presedIdToSave);
                        isHotReloading = false;
                    }
                    finally
                    {
                        asyncLocker.Release();
                    }
                }
                model.StartDelayedSaveConfigTask();
                SendOverlayEvents(false);
            });
        }

        /// <summary>
        /// Treats TikTok as enabled when the settings VM's subscription block is shown.
        /// </summary>
        private bool IsTikTokEnabled()
        {
            var settings = AppSettingsProvider.GetInstance().ComplexVM.SettingsVM;
            return settings.SubVM.IsSubBlockShown;
        }

        /// <summary>
        /// Resets trigger cooldowns and makes sure the current preset is loaded (skipped if already
        /// loaded). It then sends both the status and the triggers to the overlay.
        /// </summary>
        public async Task OnSessionStarted()
        {
            if (!IsTikTokEnabled())
            {
                return;
            }
            var cooldownService = ServiceProvider.GetInstance().GetTiktokTriggerCooldownService();
            cooldownService.ResetAllCooldowns();

            await LoadConfig(GetCurrentPresetID());
            SendOverlayEvents(true);
        }

        /// <summary>
        /// Uses the game's saved trigger preset and falls back to "common" when it is null or
        /// empty.
        /// </summary>
        private string GetCurrentPresetID()
        {
            var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(gameEnumId);
            var generalSettings = gameInfo.GetCommonGameSettings();
            var presetID = generalSettings.SelectedTikTokTriggersPreset;
            if (!string.IsNullOrEmpty(presetID))
            {
                return presetID;
            }
            return "common";
        }

        /// <summary>
        /// Resets cooldowns and sends status to the overlay; unlike session start, nothing is
        /// reloaded.
        /// </summary>
        public void OnSessionStopped()
        {
            if (!IsTikTokEnabled())
            {
                return;
            }
            var cooldownService = ServiceProvider.GetInstance().GetTiktokTriggerCooldownService();
            cooldownService.ResetAllCooldowns();

            SendOverlayEvents(true);
        }
        
        /// <summary>
        /// Forces a full rebuild, since the event-type model feeds both the version filter and the
        /// event choices.
        /// </summary>
        public void NotifyEventTypePresetChanged()
        {
            InternalOnPresetChanged(GetCurrentPresetID(), true);
        }

        /// <summary>
        /// Skipped during a hot preset swap; otherwise it runs on the dispatcher without waiting.
        /// The order matters: the model is loaded before the lists read it, isSub is set before the
        /// limit is used, and the version is recorded before the rebuild filters by it. Each step
        /// takes and releases the lock on its own.
        /// </summary>
        private void InternalOnPresetChanged(string presetID, bool ignoreVersion)
        {
            if (isHotReloading)
            {
                return;
            }
            Dispatcher.InvokeAsync(async () =>
            {
                ShowLoading = true;
                await LoadConfig(presetID);
                await InternalOnMenuLoading();
                var modVersion = GameInfoProvider.GetInstance().GetCurrentGameVersionId(gameEnumId);
                await UpdateModVersionChangedStatus(modVersion);
                await InitVersionDependedParts(ignoreVersion);
                ShowLoading = false;
            });
        }

        /// <summary>
        /// Passes ignoreVersion false, so reopening the menu with the same preset and mod version
        /// reloads nothing and rebuilds nothing.
        /// </summary>
        public void OnMenuSelected()
        {
            presetVM.OnMenuSelected();
            InternalOnPresetChanged(GetCurrentPresetID(), false);
        }

        /// <summary>
        /// One-time setup that reads the subscription state and subscribes three emitter handlers.
        /// isMenuLoaded is set only after all of them are added.
        /// </summary>
        private async Task InternalOnMenuLoading()
        {
            if (isMenuLoaded)
            {
                return;
            }
            await asyncLocker.WaitAsync();
            try
            {
                if (isMenuLoaded)
                {
                    return;
                }
                HelperLog.LogConsole($"TikTokConfigVM->InternalOnMenuSelected->{gameEnumId}");
                this.isSub = ServiceProvider.GetInstance().GetSubscriptionService().IsSubCachedValue;
                IsRandomCategoriesAvailable = this.isSub;
                var emitter = ServiceProvider.GetInstance().GetEventEmitterService();
                // Language changes may arrive off the UI thread, so renaming is posted to the
                // dispatcher.
                emitter.AddHandler_OnLangChanged((s, o) => Dispatcher.InvokeAsync(OnLangChanged));
                // Reacts only to this VM's game. The lists are rebuilt only if the reported
                // version really differs from the recorded one.
                emitter.AddHandler_OnModVersionChanged((gi, version) =>
                {
                    if (gi.NameEnum != gameEnumId)
                    {
                        return;
                    }
                    Dispatcher.InvokeAsync(async () =>
                    {
                        await UpdateModVersionChangedStatus(version);
                        await InitVersionDependedParts(false);
                    });
                });
                // The field is updated at once, since GetCustomEventsLimit reads it. The bound
                // property and the custom list are rebuilt on the dispatcher; random triggers are
                // left as they are.
                emitter.AddHandler_OnSubChanged((s, isSub) =>
                {
                    this.isSub = isSub;
                    Dispatcher.InvokeAsync(async () =>
                    {
                        IsRandomCategoriesAvailable = isSub;
                        CreatedCustomEvents.Clear();
                        await InitCustomEventList();
                        await UpdateIsCustomEventsLimitReached();
                    });
                });
                isMenuLoaded = true;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokConfigVM->InternalOnMenuSelected {gameEnumId} error: {ex}");
            }
            finally
            {
                asyncLocker.Release();
            }
        }
    }
}
