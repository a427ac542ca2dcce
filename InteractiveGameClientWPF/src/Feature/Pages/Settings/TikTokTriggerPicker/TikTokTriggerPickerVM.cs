/*
 * Backs a WPF picker dialog where the user chooses which trigger kind (gift, coins, like,
 * all_likes, follow, share, sub, join) fires which game event, with settings for each kind.
 * InitItems must run first: it builds the shown collections, restores parameters and selections
 * from the saved trigger source and event container, and then clears the changed flag. Edits to
 * triggers, gifts, parameters and events set isParametersChanged. CmdSave reports that flag in its
 * SelectResult through onSave, and the cross button uses it to decide whether to ask before
 * calling onCancel. Gift and event lists are refilled through two matching queues of cold tasks.
 * Each queue holds one running task and one pending slot; a new push asks the running task to
 * stop, and each finish starts whatever is pending.
 */
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker.Data;
using InteractiveGameClientWPF.Feature.Popup.GetResult;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using InteractiveGameClientWPF.Utility;
using static InteractiveGameClientWPF.Utility.SearchUtility;
using HelperIO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker
{
    public class TikTokTriggerPickerVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the result built by CmdSave; nothing here closes the picker, so the owner must
        /// react to this callback.
        /// </summary>
        public Action<SelectResult> onSave;
        /// <summary>
        /// Invoked by CmdCancel, and by CmdCloseWithCross once there are no changes or the user
        /// confirms discarding them.
        /// </summary>
        public Action onCancel;

        /// <summary>
        /// Set by user edits, by SelectTrigger and by the SelectedGift setter; InitItems resets it
        /// last so that restoring the saved state does not count as a change.
        /// </summary>
        private bool isParametersChanged;
        private ITrigger selectedTrigger;
        private TikTokEventContainer currentEventContainer;
        private ComboBoxItem_TriggerEventInfo currentTriggerEventInfo;
        private IGiftItem selectedGift;
        private IEnumerable<IGiftItem> availableGifts;
        private IEnumerable<IGiftItem> availablePopularGifts;
        /// <summary>
        /// True only while GiftMode_ShowOnlyPopularGifts clears the search text, so the text setter
        /// skips its own search and just one refill is queued.
        /// </summary>
        private bool applyingPopularGiftsFilter;
        private bool giftMode_ShowOnlyPopularGifts;
        /// <summary>
        /// Gift queue state: the running flag, a stop request that the running task checks between
        /// steps, and one pending slot that a newer push overwrites.
        /// </summary>
        private bool isGiftSearchTaskRun;
        private bool requestStopGiftSearchTask;
        private Task nextGiftSearchTask;
        private IComboBoxItem targetScrollItem_EventsTab;
        /// <summary>
        /// Same queue scheme as the gift fields, applied to the events list.
        /// </summary>
        private bool isEventSearchTaskRun;
        private bool requestStopEventSearchTask;
        private Task nextEventSearchTask;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// WPF treats a null or empty name as "all properties changed", which the tab commands use
        /// to refresh every binding at once.
        /// </summary>
        protected void RaiseNotifyPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TikTokTriggerPickerVM()
        {
        }

        public ITrigger[] AvailableTriggers { get; private set; }
        public string SelectedTriggerPage { get; private set; }
        /// <summary>
        /// Events shown in the events tab when the search text is empty, and the source for event
        /// searches; InitItems replaces null with an empty array.
        /// </summary>
        public IComboBoxItem[] availableComboBoxEvents;

        /// <summary>
        /// The numeric values matter: CmdNext moves to the tab whose value is one higher and stops
        /// when that would reach COUNT.
        /// </summary>
        public enum PickerTab
        {
            triggers,
            events,
            COUNT
        }

        /// <summary>
        /// isChanged is forced to false when no trigger source could be built, so the receiver can
        /// tell that newSource is null.
        /// </summary>
        public struct SelectResult
        {
            public bool isChanged;
            public TikTokTriggerSource.TriggerSource newSource;
            public TriggerEventData eventData;
            public bool isRandomEvent;
        }

        public ObservableCollection<IComboBoxItem> EventsMode_EventsToShow { get; set; }

        public string SelectEventTriggerText => Lang.Instance.TikTokSelectTrigger.Trans;

        public string SaveBtnText => Lang.Instance.CommonSaveBtn.Trans;
        public string NextBtnText => Lang.Instance.CommonNextBtn.Trans;
        public string CancelBtnText => Lang.Instance.CommonCancelBtn.Trans;
        public string TikTokPicker_CustomEventsTitle => Lang.Instance.TikTokPicker_CustomEventsTitle.Trans;
        public string TikTokPicker_RandomEventsTitle => Lang.Instance.TikTokPicker_RandomEventsTitle.Trans;

        public string TikTokPicker_TriggersTabTitle => Lang.Instance.TikTokPicker_TriggersTabTitle.Trans;
        public string TikTokPicker_EventsTabTitle => Lang.Instance.TikTokPicker_EventsTabTitle.Trans;
        public string TikTokPicker_SoundsTabTitle => Lang.Instance.TikTokPicker_SoundsTabTitle.Trans;
        /// <summary>
        /// The setter raises no notification; the commands that change the tab raise a full refresh
        /// afterwards.
        /// </summary>
        public PickerTab CurrentTab { get; set; } = PickerTab.triggers;

        public bool TriggersBlockSelected => CurrentTab == PickerTab.triggers;
        public bool EventsBlockSelected => CurrentTab == PickerTab.events;
        public bool ShowCancelButton => EventsBlockSelected;

        /// <summary>
        /// Each read of these command properties builds a new RelayCommand; the commands keep no
        /// state of their own.
        /// </summary>
        public ICommand CmdSelect_TriggersBlock => new Command.RelayCommand(o =>
        {
            CurrentTab = PickerTab.triggers;
            RaiseNotifyPropertyChanged(null);
        });

        public ICommand CmdSelect_EventsBlock => new Command.RelayCommand(o =>
        {
            CurrentTab = PickerTab.events;
            RaiseNotifyPropertyChanged(null);

            // Clearing the text resets the search. The explicit call below refills the list even
            // when the text was already empty and the setter therefore did nothing.
            EventMode_SearchText = "";
            OnEventSearchTextChanged();
        });
        public ICommand CmdSelect_SoundsBlock => new Command.RelayCommand(o =>
        {
            // Refreshes all bindings without changing CurrentTab.
            RaiseNotifyPropertyChanged(null);
        });

        public string selectedEventName;
        public string SelectedEventName
        {
            get
            {
                return selectedEventName;
            }
            set
            {
                if (this.selectedEventName != value)
                {
                    this.selectedEventName = value;
                    RaiseNotifyPropertyChanged(nameof(SelectedEventName));
                }
            }
        }

        public void InitItems(
            TikTokEventContainer currentContainer,
            ITrigger[] availableTriggers,
            TikTokTriggerSource.TriggerSource triggerSource,
            IGiftItem selectedGift,
            IEnumerable<IGiftItem> availableGifts,
            IComboBoxItem[] availableComboBoxEvents
        )
        {

            // Created before SelectTrigger runs, since SelectTrigger reads
            // GiftMode_GiftsToShow.Count and queues fills into it.
            GiftMode_GiftsToShow = new ObservableCollection<IGiftItem>();
            EventsMode_EventsToShow = new ObservableCollection<IComboBoxItem>();

            currentEventContainer = currentContainer;
            this.availableGifts = availableGifts;
            // Where is deferred, so the popular subset is recomputed from availableGifts on every
            // enumeration rather than stored.
            availablePopularGifts = availableGifts.Where(IsPopularGift);
            this.availableComboBoxEvents = availableComboBoxEvents ?? Array.Empty<IComboBoxItem>();

            AvailableTriggers = availableTriggers;
            this.selectedGift = selectedGift;
            // Only the first trigger whose Type equals the saved source type is selected, after
            // its parameters are restored; with no match nothing is selected and every parameter
            // keeps its default.
            if (AvailableTriggers != null)
            {
                foreach (var trigger in AvailableTriggers)
                {
                    if (trigger.Type == triggerSource.type)
                    {
                        InitParametersBySource(triggerSource);
                        SelectTrigger(trigger);
                        break;
                    }
                }
            }

            // Created before the loop because every event item receives this same command.
            CmdSelectComboBoxEvent = new RelayCommand(SelectComboBoxEvent);

            var searchTargetEventData = currentContainer.TargetEvent;
            var isDefaultEventFound = false;
            ComboBoxItem_TriggerEventInfo firstItem = null;
            foreach (var result in this.availableComboBoxEvents)
            {
                // Items of other IComboBoxItem types are skipped, so their IsSelected state is
                // left as it was and they get no command.
                if (!(result is ComboBoxItem_TriggerEventInfo item))
                {
                    continue;
                }

                if (firstItem == null && !item.IsSeparator)
                {
                    firstItem = item;
                }

                var eventInfo = item.Value;
                // Only the first item matching both EventID and CategoryID of the container's
                // TargetEvent is selected and scrolled to; any later duplicate is deselected.
                // Example: target (5, 2) with items (5, 1), (5, 2), (5, 2) selects only the second
                // item.
                if (!isDefaultEventFound && searchTargetEventData != null && eventInfo != null &&
                    searchTargetEventData.EventID == eventInfo.EventID &&
                    searchTargetEventData.CategoryID == eventInfo.CategoryID)
                {
                    result.IsSelected = true;
                    isDefaultEventFound = true;
                    UpdateSelectedEvent(item, true);
                }
                else
                {
                    result.IsSelected = false;
                }

                item.CmdSelectComboBoxEventItem = CmdSelectComboBoxEvent;
            }

            // With no match or a null TargetEvent, this falls back to the first non-separator
            // item. With none at all, a placeholder built from Lang's fake ids is used, so
            // currentTriggerEventInfo is set after InitItems and CmdSave can read its Value.
            if (currentTriggerEventInfo == null)
            {
                HelperLog.LogWithConsole(
                    "TikTokTriggerPicker error: got events without 'selected', try to use first");

                if (firstItem == null)
                {
                    HelperLog.LogWithConsole(
                        "TikTokTriggerPicker error: found 0 valid events, use empty template");
                    firstItem = new ComboBoxItem_TriggerEventInfo(
                        Lang.GetFakeEventID(),
                        Lang.GetFakeCategoryID(),
                        "invalid event name", true);
                }

                UpdateSelectedEvent(firstItem, true);

                currentTriggerEventInfo = firstItem;
            }

            // SelectTrigger and the SelectedGift setter set the flag while restoring; clearing it
            // here lets an untouched picker close without the confirmation prompt.
            isParametersChanged = false;
        }

        /// <summary>
        /// Only clears IsSelected on the previous item; callers mark the new one themselves.
        /// Scrolling is requested by InitItems but not by user clicks.
        /// </summary>
        private void UpdateSelectedEvent(ComboBoxItem_TriggerEventInfo info, bool scrollToItem = false)
        {
            if (currentTriggerEventInfo != null)
            {
                currentTriggerEventInfo.IsSelected = false;
            }

            currentTriggerEventInfo = info;
            SelectedEventName = info.DisplayedName;
            if (scrollToItem)
            {
                TargetScrollItem_EventsTab = info;
            }
        }

        /// <summary>
        /// Moves the selection mark from the old trigger to the new one and publishes its Type as
        /// SelectedTriggerPage, which names the settings page to show.
        /// </summary>
        public void SelectTrigger(ITrigger trigger)
        {
            if (selectedTrigger != null)
            {
                selectedTrigger.IsSelected = false;
            }

            selectedTrigger = trigger;
            trigger.IsSelected = true;
            SelectedTriggerPage = trigger.Type;
            RaiseNotifyPropertyChanged(nameof(SelectedTriggerPage));

            // For gifts, the saved gift is kept, or the first available gift is chosen when there
            // is none; the list is then refilled with the current popular filter. Example: with
            // selectedGift null and three gifts available, the first of the three is chosen.
            if (trigger.Type == "gift")
            {
                IGiftItem target = selectedGift;
                if (selectedGift == null && availableGifts.Count() > 0)
                {
                    target = availableGifts.FirstOrDefault();
                }

                SelectedGift = target;

                PushNextGiftSearchTask(ScheduleUpdateGiftItemsToShow(GetFilteredAvailableItems()));
            }
            else
            {
                // Other kinds empty the gift list, but only when it holds items, which avoids
                // queueing a task that has nothing to clear.
                if (GiftMode_GiftsToShow.Count > 0)
                {
                    PushNextGiftSearchTask(ScheduleUpdateGiftItemsToShow(Array.Empty<IGiftItem>()));
                }
            }

            // Selecting a trigger always counts as a change, even when the current one is selected
            // again.
            isParametersChanged = true;
        }

        /// <summary>
        /// Defaults used when the saved source is of another kind; a cooldown of -1 matches the
        /// first AvailableCooldownList entry.
        /// </summary>
        int _giftMode_CountToActivate = 1;
        int _coinsMode_MinPrice = 1;
        int _coinsMode_MaxPrice = 10;
        int _likeMode_CountToActivate = 50;
        int _allLikesMode_CountToActivate = 50_000;
        int _followMode_CooldownInSec = -1;
        int _shareMode_CooldownInSec = -1;

        /// <summary>
        /// Copies only the fields of the source's own kind. Example: a "coins" source sets the min
        /// and max price, while the like count stays at 50. Unknown kinds, "sub" and "join" copy
        /// nothing.
        /// </summary>
        private void InitParametersBySource(TikTokTriggerSource.TriggerSource source)
        {
            switch (source.type)
            {
                case "gift":
                    _giftMode_CountToActivate = source.GiftParameter_CountToActivate;
                    break;

                case "coins":
                    _coinsMode_MinPrice = source.CoinsParameter_MinPriceToActivate;
                    _coinsMode_MaxPrice = source.CoinsParameter_MaxPriceToActivate;
                    break;

                case "like":
                    _likeMode_CountToActivate = source.LikeParameter_CountToActivateByViewer;
                    break;

                case "all_likes":
                    _allLikesMode_CountToActivate = source.AllLikesParameter_CountToActivateByAll;
                    break;

                case "follow":
                    _followMode_CooldownInSec = source.FollowParameter_CooldownInSec;
                    break;

                case "share":
                    _shareMode_CooldownInSec = source.ShareParameter_CooldownInSec;
                    break;
            }
        }

        public RelayCommand CmdSave
        {
            get
            {
                return new RelayCommand(o =>
                {
                    HelperLog.LogWithConsole("TikTokTriggerPickerVM->CmdSave is triggered");

                    var result = new SelectResult();
                    result.isChanged = isParametersChanged;
                    // The source is built from whichever trigger is selected at save time, so
                    // values entered for other kinds are dropped.
                    result.newSource = CreateTriggerSourceByType(selectedTrigger.Type);
                    result.eventData = currentTriggerEventInfo.Value;
                    result.isRandomEvent = currentEventContainer.isCategoryRandomEvent;

                    // A null source comes from a gift trigger without a gift or from an unlisted
                    // type, and isChanged is then false; otherwise ValidateParametersByType runs
                    // on the new source before it is handed over.
                    if (result.newSource == null)
                    {
                        result.isChanged = false;
                    }
                    else
                    {
                        result.newSource.ValidateParametersByType();
                    }

                    onSave?.Invoke(result);
                });
            }
        }

        /// <summary>
        /// Maps the type string to its factory, passing the stored parameter fields; "sub" and
        /// "join" take no parameters. Returns null for a gift trigger with no gift and for any
        /// unlisted type.
        /// </summary>
        private TikTokTriggerSource.TriggerSource CreateTriggerSourceByType(string type)
        {
            switch (type)
            {
                case "gift":
                    if (selectedGift == null)
                    {
                        HelperLog.LogWithConsole(
                            "TikTokTriggerPickerVM->CreateTriggerSourceByType error: selected gift id is invalid");
                        return null;
                    }

                    return TikTokTriggerSource.TriggerSource.CreateGiftSource(selectedGift.Id,
                        _giftMode_CountToActivate);
                case "coins":
                    return TikTokTriggerSource.TriggerSource.CreateCoinsSource(_coinsMode_MinPrice,
                        _coinsMode_MaxPrice);
                case "like":
                    return TikTokTriggerSource.TriggerSource.CreateLikeSource(_likeMode_CountToActivate);
                case "all_likes":
                    return TikTokTriggerSource.TriggerSource.CreateAllLikesSource(_allLikesMode_CountToActivate);
                case "follow":
                    return TikTokTriggerSource.TriggerSource.CreateFollowSource(_followMode_CooldownInSec);
                case "share":
                    return TikTokTriggerSource.TriggerSource.CreateShareSource(_shareMode_CooldownInSec);
                case "sub":
                    return TikTokTriggerSource.TriggerSource.CreateSubscribeSource();
                case "join":
                    return TikTokTriggerSource.TriggerSource.CreateJoinSource();
                default:
                    HelperLog.LogWithConsole("TikTokTriggerPicker->CmdSave error: unexpected type " +
                                             selectedTrigger.Type);
                    break;
            }

            return null;
        }

        public RelayCommand CmdNext => new RelayCommand(o =>
        {
            HelperLog.LogConsole("TikTokTriggerPickerVM->CmdNext is triggered");

            // Example: from triggers (0) the target is 1, events; from events the target 2 equals
            // COUNT, so the command logs and stays. Unlike CmdSelect_EventsBlock, it does not
            // reset the event search.
            var targetIndex = (int)CurrentTab + 1;
            if (targetIndex >= (int)PickerTab.COUNT)
            {
                HelperLog.LogWithConsole("TikTokTriggerPickerVM->CmdNext warning: unexpected index");
                return;
            }

            CurrentTab = (PickerTab)targetIndex;
            RaiseNotifyPropertyChanged(null);
        });

        public RelayCommand CmdCancel => new RelayCommand(o =>
        {
            HelperLog.LogWithConsole("TikTokTriggerPickerVM->CmdCancel is triggered");
            onCancel?.Invoke();
        });

        public RelayCommand CmdCloseWithCross => new RelayCommand(o =>
        {
            HelperLog.LogWithConsole("TikTokTriggerPickerVM->CmdCloseWithCross is triggered");

            // With no changes the picker closes at once; otherwise it closes only on an explicit
            // "yes".
            if (isParametersChanged == false)
            {
                onCancel?.Invoke();
                return;
            }

            if (ShowClosingConfirmation())
            {
                onCancel?.Invoke();
            }
        });

        /// <summary>
        /// ShowDialog blocks until the modal window closes. "yes" and "no" are the results given
        /// for the left and right buttons; closing without a choice yields no value and keeps the
        /// picker open.
        /// </summary>
        private bool ShowClosingConfirmation()
        {
            var resultVM = new GetResultVM(
                Lang.Instance.CommonYesBtn,
                Lang.Instance.CommonNoBtn,
                Lang.Instance.TikTokIgnoreChangesQuestion,
                Lang.Instance.TikTokIgnoreChangesTitle,
                "yes",
                "no")
            {
                UseRedLeftButton = true,
                CustomWindowWidth = 380,
            };

            var popup = new GetResultWindow(resultVM, false);
            popup.ShowDialog();

            var result = resultVM.Result;
            if (!result.HasValue)
            {
                HelperLog.LogWithConsole("TikTokTriggerPickerVM->ShowClosingConfirmation: ended without choice");
                return false;
            }

            return result.GetResult() == "yes";
        }

        public IGiftItem SelectedGift
        {
            get { return this.selectedGift; }
            set
            {
                // Setting the same gift again marks it selected again and notifies, without
                // counting as a change; this happens when SelectTrigger keeps the saved gift
                // during InitItems.
                if (value == selectedGift)
                {
                    if (selectedGift != null)
                    {
                        selectedGift.IsSelected = true;
                        RaiseNotifyPropertyChanged(nameof(SelectedGift));
                    }

                    return;
                }

                // A different value, which may be null, unmarks the old gift, marks the new one
                // and counts as a change.
                if (selectedGift != null)
                {
                    selectedGift.IsSelected = false;
                }

                if (value != null)
                {
                    value.IsSelected = true;
                }

                this.selectedGift = value;
                this.isParametersChanged = true;

                RaiseNotifyPropertyChanged(nameof(SelectedGift));
            }
        }

        #region Gifts mode

        public ObservableCollection<IGiftItem> GiftMode_GiftsToShow { get; set; }
        public string GiftMode_ShowPopularGiftsText => Lang.Instance.TikTokShowPopularGifts.Trans;

        public bool GiftMode_ShowOnlyPopularGifts
        {
            get { return giftMode_ShowOnlyPopularGifts; }
            set
            {
                if (value != giftMode_ShowOnlyPopularGifts)
                {
                    giftMode_ShowOnlyPopularGifts = value;
                    RaiseNotifyPropertyChanged(nameof(GiftMode_ShowOnlyPopularGifts));

                    // Resets the search text and queues one refill with the newly filtered list.
                    // Errors are logged, and the guard flag is always cleared in finally.
                    try
                    {
                        applyingPopularGiftsFilter = true;
                        GiftMode_SearchText = "";
                        PushNextGiftSearchTask(ScheduleUpdateGiftItemsToShow(GetFilteredAvailableItems()));
                    }
                    catch (Exception error)
                    {
                        HelperLog.LogWithConsole(
                            $"TikTokTriggerPickerVM->GiftMode_ShowOnlyPopularGifts error: {error}");
                    }
                    finally
                    {
                        applyingPopularGiftsFilter = false;
                    }
                }
            }
        }

        public string GiftMode_CountParameterText => Lang.Instance.TikTokGiftCountToActivate.Trans;

        public int GiftMode_CountToActivate
        {
            get { return _giftMode_CountToActivate; }
            set
            {
                // Like the other parameter setters, this marks a change on any write, even of the
                // same value, and raises no notification.
                _giftMode_CountToActivate = value;
                isParametersChanged = true;
            }
        }

        public string GiftMode_SearchTextPlaceholder => Lang.Instance.TikTokGiftSearchPlaceholder.Trans;

        public string GiftMode_SearchText
        {
            get { return giftMode_SearchText; }
            set
            {
                if (value != giftMode_SearchText)
                {
                    giftMode_SearchText = value;

                    // During a popular-filter toggle the search is skipped, because the toggle
                    // queues its own refill.
                    if (!applyingPopularGiftsFilter)
                    {
                        OnSearchTextChanged();
                    }

                    RaiseNotifyPropertyChanged(nameof(GiftMode_SearchText));
                }
            }
        }

        string giftMode_SearchText = "";
        /// <summary>
        /// Semaphore with one slot, so only one fill touches GiftMode_GiftsToShow at a time, even
        /// across its awaits.
        /// </summary>
        readonly SemaphoreSlim asyncGiftSearchContainerLocker = new SemaphoreSlim(1, 1);
        private void OnSearchTextChanged()
        {
            var searchText = giftMode_SearchText;
            // Empty text shows the whole filtered list.
            if (string.IsNullOrEmpty(searchText))
            {
                PushNextGiftSearchTask(ScheduleUpdateGiftItemsToShow(GetFilteredAvailableItems()));
                return;
            }

            try
            {
                // Text made only of digits is an exact coin-cost match, so "007" finds gifts
                // costing 7. Digit strings that int.TryParse rejects, such as ones above
                // int.MaxValue, only log and leave the list as it is. Any other text goes to the
                // name search.
                var isNumber = searchText.All(c => char.IsDigit(c));
                if (isNumber)
                {
                    if (int.TryParse(searchText, out var reqCost))
                    {
                        AddNumberGiftSearchTask(reqCost);
                    }
                    else
                    {
                        HelperLog.LogWithConsole(
                            "TikTokTriggerPickerVM->OnSearchTextChanged error: can't parse the number " +
                            searchText);
                    }
                }
                else
                {
                    AddStringGiftSearchTask(searchText);
                }
            }
            catch (Exception error)
            {
                HelperLog.LogWithConsole(
                    $"TikTokTriggerPickerVM->OnSearchTextChanged error: {error}");
            }
        }

        private void AddNumberGiftSearchTask(int cost)
        {
            HelperLog.LogWithConsole(
                $"TikTokTriggerPickerVM->AddNumberSearchTask metric stage: cost {cost}");

            // The filter runs at once on the calling thread; the queued task only fills the list.
            var mathResult = GetFilteredAvailableItems().Where(item => item.Cost == cost).ToImmutableArray();

            PushNextGiftSearchTask(ScheduleUpdateGiftItemsToShow(mathResult));
        }

        private void AddStringGiftSearchTask(string nameToFind)
        {
            HelperLog.LogWithConsole(
                "TikTokTriggerPickerVM->AddStringGiftSearchTask stage: prepare search items for " + nameToFind);

            // The targets are snapshotted before the task starts, using the filter in force at
            // this moment. Names are split on spaces into words, and a null name gives null words.
            var targets = GetFilteredAvailableItems()
                .Select(item => new SearchMultiWordsItem<IGiftItem>(item.DisplayedName,
                    item.DisplayedName?.Split(' '), item, customPriority: 0)).ToImmutableArray();

            // A cold task that does not run until the queue starts it. After the search it checks
            // the stop flag and, if set, finishes so the pending task starts instead of stale
            // results being shown. On an exception it finishes before rethrowing, so the queue is
            // not left marked as running.
            var asyncTask = new Task(async () =>
            {
                ReadOnlyCollection<IGiftItem> result;
                try
                {
                    HelperLog.LogWithConsole(
                        "TikTokTriggerPickerVM->AddStringGiftSearchTask metric stage: start search " +
                        nameToFind);

                    var searchResult = SearchUtility.SearchByDistance_MultiWords(nameToFind, targets, 200, true);
                    result = new ReadOnlyCollection<IGiftItem>(searchResult.ToArray());

                    if (requestStopGiftSearchTask)
                    {
                        FinishGiftSearchTask();
                        return;
                    }
                }
                catch
                {
                    FinishGiftSearchTask();
                    throw;
                }

                HelperLog.LogWithConsole(
                    "TikTokTriggerPickerVM->AddStringGiftSearchTask metric stage: update results " +
                    nameToFind);

                // If a stop was requested meanwhile, ScheduleUpdateGiftItemsToShow has already
                // finished the task and returns a completed one.
                await ScheduleUpdateGiftItemsToShow(result).StartIfCreatedWithResult();

                HelperLog.LogWithConsole(
                    $"TikTokTriggerPickerVM->AddStringGiftSearchTask metric stage: completed {nameToFind}, found " +
                    result.Count());
            });

            PushNextGiftSearchTask(asyncTask);
        }

        /// <summary>
        /// Only one pending task is kept: pushing twice while a task runs drops the first pending
        /// one. With nothing running, the task starts now; otherwise the running task is asked to
        /// stop and starts the pending one when it finishes.
        /// </summary>
        private void PushNextGiftSearchTask(Task task)
        {
            this.nextGiftSearchTask = task;
            if (isGiftSearchTaskRun == false)
            {
                RunNextGiftSearchTask();
            }
            else
            {
                this.requestStopGiftSearchTask = true;
            }
        }

        private void RunNextGiftSearchTask()
        {
            if (nextGiftSearchTask != null)
            {
                // The stop flag is cleared before starting, so the new task is not halted by the
                // request meant for its predecessor; errors from the task go to the log method.
                requestStopGiftSearchTask = false;
                isGiftSearchTaskRun = true;
                nextGiftSearchTask.RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
                nextGiftSearchTask = null;
            }
        }

        private Task ScheduleUpdateGiftItemsToShow(IEnumerable<IGiftItem> targets)
        {
            // The stop flag is checked both here and again on the dispatcher, since a newer push
            // can arrive between creating the task and running it. The returned task is cold.
            if (requestStopGiftSearchTask)
            {
                FinishGiftSearchTask();
                return System.Threading.Tasks.Task.CompletedTask;
            }

            return new Task(async () =>
            {
                await DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
                {
                    if (requestStopGiftSearchTask)
                    {
                        FinishGiftSearchTask();
                        return;
                    }

                    await asyncGiftSearchContainerLocker.WaitAsync().ConfigureAwait(true);

                    try
                    {
                        // Rechecked after the wait, because a newer push may have arrived while
                        // this fill waited for the previous one; this return still runs the
                        // finally block.
                        if (requestStopGiftSearchTask)
                        {
                            return;
                        }

                        // The list is filled from scratch, pausing 30 ms after every 15th item to
                        // give the dispatcher time between batches. Example: 100 gifts pause after
                        // items 15, 30, 45, 60, 75 and 90, six pauses in all. A stop request ends
                        // the fill with a partial list, which the next fill clears.
                        GiftMode_GiftsToShow.Clear();
                        int piece = 1;
                        foreach (var item in targets)
                        {
                            if (requestStopGiftSearchTask)
                            {
                                return;
                            }

                            GiftMode_GiftsToShow.Add(item);

                            if ((piece % 15) == 0)
                            {
                                await System.Threading.Tasks.Task.Delay(30);
                            }

                            piece++;
                        }

                        HelperLog.LogWithConsole(
                            $"picker fill table completed ({targets.Count()})");
                    }
                    finally
                    {
                        // Releasing and finishing here means a stopped or failed fill still frees
                        // the lock and starts the pending task.
                        asyncGiftSearchContainerLocker.Release();
                        FinishGiftSearchTask();
                    }
                }, System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Clears the running flag and starts the pending task, if any; every exit path of a queued
        /// gift task calls it.
        /// </summary>
        private void FinishGiftSearchTask()
        {
            isGiftSearchTaskRun = false;
            RunNextGiftSearchTask();
        }

        private bool IsPopularGift(IGiftItem item)
        {
            // Items of type TikTokTriggerWithImage always count as popular; other items must match
            // the popular list by displayed name or by Id.
            if (item is TikTokTriggerWithImage)
            {
                return true;
            }

            return TikTokPopularGifts.giftNames.Contains(item.DisplayedName) ||
                   TikTokPopularGifts.giftIds.Contains(item.Id);
        }

        private IEnumerable<IGiftItem> GetFilteredAvailableItems()
        {
            // The one place the popular filter is applied, used by every gift fill and search.
            return giftMode_ShowOnlyPopularGifts ? availablePopularGifts : availableGifts;
        }

        #endregion Gifts mode

        #region Coins mode

        public int CoinsMode_MinPrice
        {
            get { return _coinsMode_MinPrice; }
            set
            {
                _coinsMode_MinPrice = value;
                isParametersChanged = true;
            }
        }

        public int CoinsMode_MaxPrice
        {
            get { return _coinsMode_MaxPrice; }
            set
            {
                _coinsMode_MaxPrice = value;
                isParametersChanged = true;
            }
        }

        public string CoinsMode_MinPriceText => Lang.Instance.TikTokCoinsMinPrice.Trans;
        public string CoinsMode_MaxPriceText => Lang.Instance.TikTokCoinsMaxPrice.Trans;

        #endregion Coins mode

        #region Like mode

        public int LikeMode_CountToActivate
        {
            get { return _likeMode_CountToActivate; }
            set
            {
                _likeMode_CountToActivate = value;
                isParametersChanged = true;
            }
        }

        public string LikeMode_CountToActivateText => Lang.Instance.TikTokLikeCountToActivate.Trans;

        #endregion Like mode

        #region All likes mode

        public int AllLikesMode_CountToActivate
        {
            get { return _allLikesMode_CountToActivate; }
            set
            {
                _allLikesMode_CountToActivate = value;
                isParametersChanged = true;
            }
        }

        public string AllLikesMode_CountToActivateText => Lang.Instance.TikTokAllLikesCountToActivate.Trans;

        #endregion All likes mode

        #region Follow mode

        public int FollowMode_CooldownInSec
        {
            get { return _followMode_CooldownInSec; }
            set
            {
                _followMode_CooldownInSec = value;
                isParametersChanged = true;
            }
        }

        public string FollowMode_CooldownText => Lang.Instance.TikTokFollowCooldown.Trans;

        public ObservableCollection<ComboBoxItem_IntValue> AvailableCooldownList
        {
            get
            {
                // Values are in seconds, and -1 is labelled with the session word; a new
                // collection is built on every read.
                return new ObservableCollection<ComboBoxItem_IntValue>()
                {
                    new ComboBoxItem_IntValue(-1, Lang.Instance.SessionWord.Trans),
                    new ComboBoxItem_IntValue(1, GetSecText(1)),
                    new ComboBoxItem_IntValue(2, GetSecText(2)),
                    new ComboBoxItem_IntValue(3, GetSecText(3)),
                    new ComboBoxItem_IntValue(5, GetSecText(5)),
                    new ComboBoxItem_IntValue(10, GetSecText(10)),
                    new ComboBoxItem_IntValue(15, GetSecText(15)),
                    new ComboBoxItem_IntValue(30, GetSecText(30)),
                    new ComboBoxItem_IntValue(60, GetMinutesText(1)),
                    new ComboBoxItem_IntValue(120, GetMinutesText(2)),
                    new ComboBoxItem_IntValue(180, GetMinutesText(3)),
                    new ComboBoxItem_IntValue(300, GetMinutesText(5)),
                    new ComboBoxItem_IntValue(600, GetMinutesText(10)),
                    new ComboBoxItem_IntValue(900, GetMinutesText(15)),
                    new ComboBoxItem_IntValue(1800, GetMinutesText(30)),
                    new ComboBoxItem_IntValue(3600, GetMinutesText(60)),
                };
            }
        }

        private string GetSecText(int sec)
        {
            // Example: 5 gives "5 " followed by the localized short seconds symbol; GetMinutesText
            // builds the same shape with the minutes symbol.
            return $"{sec} {Lang.Instance.LangSymbol_3LetterSec.Trans}";
        }

        private string GetMinutesText(int min)
        {
            return $"{min} {Lang.Instance.LangSymbol_3LetterMin.Trans}";
        }

        #endregion Follow mode

        #region Share mode

        public int ShareMode_CooldownInSec
        {
            get { return _shareMode_CooldownInSec; }
            set
            {
                _shareMode_CooldownInSec = value;
                isParametersChanged = true;
            }
        }

        public string ShareMode_CooldownText => Lang.Instance.TikTokShareCooldown.Trans;

        #endregion Share mode

        #region Events Tab

        public IComboBoxItem TargetScrollItem_EventsTab
        {
            get { return targetScrollItem_EventsTab; }
            set
            {
                // InitItems sets this to the restored event. Setting the same item again raises no
                // second notification.
                if (value != targetScrollItem_EventsTab)
                {
                    targetScrollItem_EventsTab = value;
                    RaiseNotifyPropertyChanged(nameof(TargetScrollItem_EventsTab));
                }
            }
        }

        public string EventMode_SearchTextPlaceholder => Lang.Instance.TikTokEventSearchPlaceholder.Trans;
        
        public RelayCommand CmdSelectComboBoxEvent { get; set; }

        /// <summary>
        /// Compares the clicked item with the current selection. Clicking the currently selected
        /// event again changes nothing.
        /// </summary>
        private void SelectComboBoxEvent(object o)
        {
            HelperLog.LogConsole("TikTokTriggerPickerVM->SelectComboBoxEvent is triggered");

            if (currentEventContainer == null)
            {
                HelperLog.LogWithConsole(
                    "TikTokTriggerPickerVM->SelectComboBoxEvent unexpected error: currentEventContainer is null");
                return;
            }

            // Only ComboBoxItem_TriggerEventInfo arguments are handled; anything else is logged
            // and ignored.
            if (o is ComboBoxItem_TriggerEventInfo targetItem)
            {
                var oldId = currentTriggerEventInfo?.Value;
                var newId = targetItem.Value;
                // A missing current event always counts as a change.
                if (oldId == null || newId.EventID != oldId.EventID || newId.CategoryID != oldId.CategoryID)
                {
                    // On a change, the clicked item is marked first; UpdateSelectedEvent then
                    // unmarks the previous item and does not scroll.
                    isParametersChanged = true;
                    targetItem.IsSelected = true;
                    UpdateSelectedEvent(targetItem);
                }
            }
            else
            {
                HelperLog.LogWithConsole(
                    "TikTokTriggerPickerVM->SelectComboBoxEvent object is not ComboBoxItem_TriggerEventInfo");
                return;
            }
        }

        #region Search

        public string EventMode_SearchText
        {
            get { return eventSearchText; }
            set
            {
                // Any change of text at once queues either a search or a full refill, before the
                // notification is raised.
                if (value != eventSearchText)
                {
                    eventSearchText = value;
                    OnEventSearchTextChanged();
                    RaiseNotifyPropertyChanged(nameof(EventMode_SearchText));
                }
            }
        }

        string eventSearchText = "";
        /// <summary>
        /// One-slot semaphore that serializes fills of EventsMode_EventsToShow.
        /// </summary>
        readonly SemaphoreSlim asyncEventSearchContainerLocker = new SemaphoreSlim(1, 1);
        private void OnEventSearchTextChanged()
        {
            var searchText = eventSearchText;
            // Empty text shows every event, including separators; any other text runs the name
            // search, whose results skip separators. Unlike the gift search, there is no numeric
            // mode.
            if (string.IsNullOrEmpty(searchText))
            {
                PushNextEventSearchTask(ScheduleUpdateEventItemsToShow(availableComboBoxEvents, false));
                return;
            }

            try
            {
                AddStringEventSearchTask(searchText);
            }
            catch (Exception error)
            {
                HelperLog.LogWithConsole(
                    $"TikTokTriggerPickerVM->OnSearchTextChanged error: {error}");
            }
        }

        /// <summary>
        /// Same single-pending-slot queue as PushNextGiftSearchTask, applied to the events list.
        /// </summary>
        private void PushNextEventSearchTask(Task task)
        {
            this.nextEventSearchTask = task;
            if (isEventSearchTaskRun == false)
            {
                RunNextEventSearchTask();
            }
            else
            {
                this.requestStopEventSearchTask = true;
            }
        }

        private void RunNextEventSearchTask()
        {
            if (nextEventSearchTask != null)
            {
                requestStopEventSearchTask = false;
                isEventSearchTaskRun = true;
                nextEventSearchTask.RunTaskFireAndForgetSafe(HelperLog.LogWithConsole);
                nextEventSearchTask = null;
            }
        }

        private Task ScheduleUpdateEventItemsToShow(IEnumerable<IComboBoxItem> targets, bool skipSeparators)
        {
            // skipSeparators is false for the full list, which keeps the separators, and true for
            // search results.
            if (requestStopEventSearchTask)
            {
                FinishEventSearchTask();
                return System.Threading.Tasks.Task.CompletedTask;
            }

            return new Task(async () =>
            {
                await DispatcherUtilityUI.RunAsyncDispatchedTask(async () =>
                {
                    if (requestStopEventSearchTask)
                    {
                        FinishEventSearchTask();
                        return;
                    }

                    await asyncEventSearchContainerLocker.WaitAsync().ConfigureAwait(true);

                    try
                    {
                        if (requestStopEventSearchTask)
                        {
                            return;
                        }

                        EventsMode_EventsToShow.Clear();
                        int piece = 1;
                        foreach (var item in targets)
                        {
                            // Skipped separators do not advance piece, so the pauses every 15
                            // items count only the items actually added.
                            if (skipSeparators && item.IsSeparator)
                            {
                                continue;
                            }

                            if (requestStopEventSearchTask)
                            {
                                return;
                            }

                            EventsMode_EventsToShow.Add(item);

                            if ((piece % 15) == 0)
                            {
                                await System.Threading.Tasks.Task.Delay(30);
                            }

                            piece++;
                        }

                        HelperLog.LogWithConsole(
                            $"picker fill events table completed ({targets.Count()})");
                    }
                    finally
                    {
                        asyncEventSearchContainerLocker.Release();
                        FinishEventSearchTask();
                    }
                }, System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        private void AddStringEventSearchTask(string nameToFind)
        {
            HelperLog.LogWithConsole(
                "TikTokTriggerPickerVM->AddStringEventSearchTask stage: prepare search items for " + nameToFind);

            // A snapshot of all events, separators included; separators are dropped only when the
            // results are shown.
            var targets = availableComboBoxEvents
                .Select(item => new SearchMultiWordsItem<IComboBoxItem>(item.DisplayedName,
                    item.DisplayedName?.Split(' '), item, customPriority: 0)).ToImmutableArray();

            // Same structure as the gift search task: the stop path and the error path both finish
            // the task, so the queue moves on.
            var asyncTask = new Task(async () =>
            {
                ReadOnlyCollection<IComboBoxItem> result;
                try
                {
                    HelperLog.LogWithConsole(
                        "TikTokTriggerPickerVM->AddStringEventSearchTask metric stage: start search " +
                        nameToFind);

                    var searchResult = SearchUtility.SearchByDistance_MultiWords(nameToFind, targets, 200, true);
                    result = new ReadOnlyCollection<IComboBoxItem>(searchResult.ToArray());

                    if (requestStopEventSearchTask)
                    {
                        FinishEventSearchTask();
                        return;
                    }
                }
                catch
                {
                    FinishEventSearchTask();
                    throw;
                }

                HelperLog.LogWithConsole(
                    "TikTokTriggerPickerVM->AddStringEventSearchTask metric stage: update results " +
                    nameToFind);

                await ScheduleUpdateEventItemsToShow(result, true).StartIfCreatedWithResult();

                HelperLog.LogWithConsole(
                    $"TikTokTriggerPickerVM->AddStringEventSearchTask metric stage: completed {nameToFind}, found " +
                    result.Count());
            });

            PushNextEventSearchTask(asyncTask);
        }

        private void FinishEventSearchTask()
        {
            // The events queue's counterpart of FinishGiftSearchTask; every exit path of a queued
            // event task calls it.
            isEventSearchTaskRun = false;
            RunNextEventSearchTask();
        }

        #endregion Search

        #endregion Events Tab
    }
}
