/*
 * Loads a per-game event-configuration schema from JSON, turns it into category and event items
 * for a settings page, and writes duration edits back through a config manager.
 * EventsConfigVM.OnMenuSelected clears the list, then InitConfigs gets or creates an
 * EventsConfigSchemaManager, loads and registers it and loads the stored config once, then
 * InitEventCategories queries categories and events and builds EventConfigItem objects. Setting an
 * item's DurationInSec calls back into the view model, which stores the value and starts a save
 * delayed by one second; edits made during that second share the save. After the save, the running
 * game is told to reload its config. A design-time view model supplies fixed sample data for the
 * trigger picker, and the picker control forwards clicked items to its view model.
 */
using System.Linq;
using InteractiveGameClientWPF.Extension;

namespace InteractiveGameClientWPF.Feature.EventsConfig
{
    public class EventConfigSchemeContainer
    {
        /// <summary>
        /// Filled by JSON deserialization; stays null when the JSON has no categoryList, which
        /// every schema query checks for.
        /// </summary>
        public System.Collections.Generic.List<CategoryConfigSchemeItem> categoryList;
    }
    public class CategoryConfigSchemeItem
    {
        public string categoryID;
        public System.Collections.Generic.List<EventConfigSchemeItem> eventItemList;
    }
    public class EventConfigSchemeItem
    {
        /// <summary>
        /// The three value-type codes are stored in valueType; the default valueType is the seconds
        /// code.
        /// </summary>
        public const string VALUE_TYPE_SEC = "s";
        public const string VALUE_TYPE_MS = "ms";
        public const string VALUE_TYPE_TIMES = "times";
        public int GetIntValue()
        {
            // Parses defaultValue, passing 0 as the fallback argument. InitEventCategories uses
            // this result as the duration when the config holds no value for the item's varName.
            return InteractiveGameClientWPF.HelperUI.Tools.SafeConvertToInt(defaultValue, 0);
        }
        public int GetIntValueInMs()
        {
            // Multiplies by 1000 whatever valueType holds, so a defaultValue of "5" gives 5000.
            return GetIntValue() * 1000;
        }
        public float GetFloatValue()
        {
            return InteractiveGameClientWPF.HelperUI.Tools.SafeConvertToFloat(defaultValue, 0);
        }
        /// <summary>
        /// These initial values remain only when the JSON for an item omits the field;
        /// Newtonsoft.Json overwrites them when it is present.
        /// </summary>
        public string eventID = "test event id";
        public string defaultValue = "42";
        public string valueType = VALUE_TYPE_SEC;
        public string varName = "test_var_name";
    }
    public class EventConfigItem
    {
        /// <summary>
        /// Backing store for DurationInSec; the constructor writes it directly so building an item
        /// raises no change callback.
        /// </summary>
        private int duration;
        public string varName;
        public string Text { get; set; } = "test event name";
        public string ID { get; set; } = "test event id";
        public string CategoryID { get; set; } = "test category id";
        public EventConfigItem(int durationInSec) { duration = durationInSec; }
        public System.Windows.Media.Imaging.BitmapImage EventTypeImage { get; set; }
        /// <summary>
        /// Every set raises OnDurationChanged, even when the value is unchanged; the view model's
        /// handler stores the value and schedules a save.
        /// </summary>
        public int DurationInSec { get { return duration; } set { duration = value; OnDurationChanged?.Invoke(this); } }
        public System.Action<EventConfigItem> OnDurationChanged;
    }
    public class EventsConfigSchemaManager
    {
        private EventConfigSchemeContainer schema;
        private readonly object locker = new object();
        /// <summary>
        /// The game-name argument is ignored. A missing file or any read or parse error clears the
        /// schema and logs, so callers never see an exception and later queries return null.
        /// </summary>
        public void Load(HelperIO.GameNames _, string path)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    ClearSchema();
                    HelperIO.HelperLog.LogWithConsole($"EventsConfigSchema->Load warning: file not found at {path}");
                    return;
                }
                using (System.IO.StreamReader reader = new System.IO.StreamReader(path))
                {
                    string content = reader.ReadToEnd();
                    // Assignment happens under the lock so query methods never read a
                    // half-replaced schema; the file read stays outside the lock.
                    lock (locker) { schema = Newtonsoft.Json.JsonConvert.DeserializeObject<EventConfigSchemeContainer>(content); }
                }
            }
            catch (System.Exception ex)
            {
                ClearSchema();
                HelperIO.HelperLog.LogWithConsole($"EventsConfigSchema->Load error: {ex}");
                return;
            }
        }
        private void ClearSchema()
        {
            // The unlocked check skips taking the lock when there is nothing to clear; the second
            // check inside the lock repeats it safely.
            if (schema == null)
                return;
            lock (locker)
            {
                if (schema == null)
                    return;
                schema = null;
            }
        }
        /// <summary>
        /// Returns null without a schema; otherwise returns ids with null categories and null ids
        /// dropped, so [{id "a"}, null, {id null}] gives ["a"].
        /// </summary>
        public string[] GetCategoryIdList(HelperIO.GameNames _)
        {
            lock (locker)
            {
                if (schema == null || schema.categoryList == null)
                    return null;
                return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(schema.categoryList, item =>
                {
                    if (item == null)
                        return null;
                    return item.categoryID;
                }), item => item != null));
            }
        }
        /// <summary>
        /// Finds the first category whose id matches, so a duplicate id later in the list is never
        /// reached. Returns null when none match or the category has no event list.
        /// </summary>
        public System.Collections.Generic.List<EventConfigSchemeItem> GetEventItemList(HelperIO.GameNames _, string categoryID)
        {
            lock (locker)
            {
                if (schema == null || schema.categoryList == null)
                    return null;
                // ToList returns a new list, so callers can't add or remove schema entries, though
                // the items themselves are shared with the schema.
                return System.Linq.Enumerable.FirstOrDefault(schema.categoryList, item => item?.categoryID == categoryID)?.eventItemList?.ToList();
            }
        }
        /// <summary>
        /// Scans categories in list order and returns the first event with this id, so an id
        /// repeated in a later category resolves to the earlier one.
        /// </summary>
        public EventConfigSchemeItem GetEventSchemeItem(HelperIO.GameNames _, string eventID)
        {
            lock (locker)
            {
                if (schema == null || schema.categoryList == null)
                    return null;
                for (int i = 0; i < schema.categoryList.Count; i++)
                {
                    CategoryConfigSchemeItem category = schema.categoryList[i];
                    if (category.eventItemList != null)
                    {
                        int index = category.eventItemList.FindIndex(item => { return item?.eventID == eventID; });
                        if (index >= 0)
                            return category.eventItemList[index];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Yields null when the event id is not found or its varName is null.
        /// </summary>
        public string GetEventDurationVarName(HelperIO.GameNames gameName, string eventID)
        {
            return GetEventSchemeItem(gameName, eventID)?.varName;
        }
    }
    public class EventsConfigVM : System.Windows.DependencyObject
    {
        /// <summary>
        /// Bound by the page; cleared and rebuilt on every menu selection.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CategoryItem> EventCategoryList { get; } = new System.Collections.ObjectModel.ObservableCollection<CategoryItem>();
        public EventsConfigVM(HelperIO.GameNames gameEnumID) { this.gameEnumID = gameEnumID; }
        private void ClearEventCategories()
        {
            EventCategoryList.Clear();
        }
        /// <summary>
        /// Called through each item's OnDurationChanged: pushes the new seconds into the config
        /// manager under the item's varName, then schedules the file save.
        /// </summary>
        private void OnChangeEventConfigItem(EventConfigItem changedItem)
        {
            Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance.SetEventDuration(changedItem.varName, changedItem.DurationInSec);
            StartSaveConfigTask();
            return;
        }
        private void StartSaveConfigTask()
        {
            System.Threading.Tasks.Task pendingSave;
            lock (locker)
            {
                // Returns while a save is still waiting out its delay, so edits at 0s and 0.4s
                // share one save at 1s. Once saving starts, isSaveTaskRun is false again, so an
                // edit during the write starts a fresh save and is not lost.
                if (isSaveTaskRun && !isConfigSaving)
                    return;
                isSaveTaskRun = true;
                pendingSave = System.Threading.Tasks.Task.Run(async () =>
                {
                    // The one-second wait is the window in which further edits collapse into this
                    // save.
                    await System.Threading.Tasks.Task.Delay(1000);
                    lock (locker)
                    {
                        // Flags flip before the write so a concurrent edit schedules another save
                        // instead of returning early.
                        isSaveTaskRun = false;
                        isConfigSaving = true;
                    }
                    Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance.SaveConfig(Feature.Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.GetConfigPath(gameEnumID));
                    lock (locker) { isConfigSaving = false; }
                });
                // Not awaited here; errors go to the log method through the extension.
                pendingSave.FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole, "");
            }
            var globInst = Service.ServiceProvider.GetInstance();
            // The reload message is sent only when this page's game is the one in the current
            // session; edits that returned early above send none, because the pending save's own
            // call covers them.
            if (globInst.GetGameSessionService().CurrentSessionGame == gameEnumID)
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // Waits for the save task started above, so the game is told to reload only
                    // after the write has finished.
                    await pendingSave; // wait for save
                    var gameInfo = Service.GameInfoProvider.GetInstance().GetGameInfo(gameEnumID);
                    // Only a sender of type WebSocketUGC_Sender receives the reload command; other
                    // senders and missing game info do nothing.
                    if (gameInfo != null)
                        if (gameInfo.GetEventSender() is WebSocketUGC_Sender sender)
                            sender.SendUpdateCommandConfig();
                }).FireAndForgetSafeAsync(HelperIO.HelperLog.LogWithConsole, "");
        }
        /// <summary>
        /// Needs InitConfigs to have run first so the schema and stored durations are loaded.
        /// Categories that are missing or have no events are logged and skipped, but a category
        /// whose events are all null is still added with an empty list.
        /// </summary>
        private void InitEventCategories()
        {
            string[] categories = eventsConfigSchema.GetCategoryIdList(gameEnumID);
            if (categories == null)
            {
                HelperIO.HelperLog.LogWithConsole($"{nameof(EventsConfigVM)}->{nameof(InitEventCategories)} {gameEnumID} warning: categories is null");
                return;
            }
            if (categories.Length == 0)
            {
                HelperIO.HelperLog.LogWithConsole($"{nameof(EventsConfigVM)}->{nameof(InitEventCategories)} {gameEnumID} warning: zero count categories");
                return;
            }
            var gameName = gameEnumID.ToString();
            foreach (var catID in categories)
            {
                System.Collections.Generic.List<EventConfigSchemeItem> events = eventsConfigSchema.GetEventItemList(gameEnumID, catID);
                if (events == null)
                {
                    HelperIO.HelperLog.LogWithConsole($"{nameof(EventsConfigVM)}->{nameof(InitEventCategories)} {gameName} warning: events is null for {catID}");
                    continue;
                }
                if (events.Count == 0)
                {
                    HelperIO.HelperLog.LogWithConsole($"{nameof(EventsConfigVM)}->{nameof(InitEventCategories)} {gameName} warning: zero count events for {catID}");
                    continue;
                }
                var eventsConfigItemList = new System.Collections.Generic.List<EventConfigItem>();
                foreach (var evSchemeItem in events)
                {
                    if (evSchemeItem == null)
                    {
                        HelperIO.HelperLog.LogWithConsole($"{nameof(EventsConfigVM)}->{nameof(InitEventCategories)} {gameName} warning: found null event item for {catID}");
                        continue;
                    }
                    var imageManager = Service.ServiceProvider.GetInstance().GetEventImageManager();
                    var evID = evSchemeItem.eventID;
                    // Looks the event up again across the whole schema, so varName and valueType
                    // come from the first item with this id, which is evSchemeItem itself unless
                    // an earlier category repeats the id.
                    var evConfigSchItem = eventsConfigSchema.GetEventSchemeItem(gameEnumID, evID);
                    var varName = evConfigSchItem.varName;
                    var displayText = HelperUI.Lang.Instance.SafeGetGameEvent(evID, gameName, HelperUI.Tools.Error).ToUpperInvariant();
                    var valueType = HelperUI.Lang.Instance.SafeGetConfigValueTypeDescription(evConfigSchItem.valueType);
                    // Uses the stored duration when varName is set and known to the config
                    // manager, else the schema default: varName "x" absent and defaultValue "15"
                    // gives 15.
                    var dur = (string.IsNullOrEmpty(varName) || !Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance.IsEventVarExists(varName))
                        ? evSchemeItem.GetIntValue()
                        : Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance.GetEventDurationInSec(varName);
                    // The callback is set in the initializer, after the constructor, so creating
                    // the item triggers no save.
                    eventsConfigItemList.Add(new EventConfigItem(dur)
                    {
                        varName = varName,
                        CategoryID = catID,
                        ID = evID,
                        Text = $"{displayText} {valueType}",
                        EventTypeImage = imageManager.GetImage(evID),
                        OnDurationChanged = OnChangeEventConfigItem
                    });
                }
                CategoryItem catItem = new CategoryItem
                {
                    Events = eventsConfigItemList,
                    Text = HelperUI.Lang.Instance.SafeGetGameCategory(catID, gameName)
                };
                EventCategoryList.Add(catItem);
            }
        }
        /// <summary>
        /// Runs under the view model's lock. The schema manager is fetched or created only once per
        /// view model; the stored config is loaded only once per config manager via
        /// IsFirstLoadingTriggered. Errors are logged, so the category build still runs.
        /// </summary>
        private void InitConfigs()
        {
            lock (locker)
            {
                try
                {
                    if (eventsConfigSchema == null)
                    {
                        var gameInfoProvider = Service.GameInfoProvider.GetInstance();
                        // Prefers the manager the provider already holds for this game and falls
                        // back to a new one; either way it is reloaded from the scheme path and
                        // registered back.
                        eventsConfigSchema = gameInfoProvider.GetEventsConfigScheme(gameEnumID, true) ?? new EventsConfigSchemaManager();
                        eventsConfigSchema.Load(gameEnumID, Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.GetSchemePath(gameEnumID));
                        gameInfoProvider.RegisterEventsConfigScheme(gameEnumID, eventsConfigSchema);
                    }
                    if (!Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance.IsFirstLoadingTriggered)
                        Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.instance.LoadConfig(Pages.Settings.Game.UnityGameChallenger.EventsConfigManagerUGC.GetConfigPath(gameEnumID));
                }
                catch (System.Exception ex)
                {
                    HelperIO.HelperLog.LogWithConsole($"{nameof(EventsConfigVM)}->{nameof(InitConfigs)} {gameEnumID} error: {ex}");
                }
            }
        }
        /// <summary>
        /// Does nothing when the user is not authorized. The order matters: clear first so entries
        /// don't pile up, load configs, then build categories from them.
        /// </summary>
        public void OnMenuSelected()
        {
            if (!Service.AppSettingsProvider.GetInstance().ComplexVM.ComplexAuthorizeVM.IsAuthorized)
                return;
            ClearEventCategories();
            InitConfigs();
            InitEventCategories();
        }
        private readonly HelperIO.GameNames gameEnumID;
        private EventsConfigSchemaManager eventsConfigSchema;
        /// <summary>
        /// True from the moment a save is scheduled until its delay ends.
        /// </summary>
        private bool isSaveTaskRun;
        /// <summary>
        /// True while the config file is being written.
        /// </summary>
        private bool isConfigSaving;
        private readonly object locker = new object();
    }
}
namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker
{
    /// <summary>
    /// Design-time data for the picker layout: fixed counts, literal texts and three sample gifts
    /// with the second selected.
    /// </summary>
    public class DesignTikTokTriggerPickerVM
    {
        public int GiftMode_CountToActivate { get; set; } = 1;
        public int CoinsMode_MinPrice { get; set; } = 1;
        public int CoinsMode_MaxPrice { get; set; } = 10;
        public int LikeMode_CountToActivate { get; set; } = 10;
        public int AllLikesMode_CountToActivate { get; set; } = 10;
        public int FollowMode_CooldownInSec { get; set; } = 1;
        public int ShareMode_CooldownInSec { get; set; } = 1;
        public DesignTikTokTriggerPickerVM()
        {
            AvailableTriggers = TikTokConfigVM.GetTriggerItems();
            // Marks the first trigger selected, which requires GetTriggerItems to return at least
            // one item.
            AvailableTriggers[0].IsSelected = true;
            {
                var giftVMs = new Data.TikTokGiftWithImage[]
                {
                    new Data.TikTokGiftWithImage(new Service.TikTokGifts.Data.ImageContainer
                    {
                        gift = new Service.TikTokData.Gift
                        {
                            name = "longlonglonglonggift_name_0",
                            cost = 42
                        }
                    }),
                    new Data.TikTokGiftWithImage(new Service.TikTokGifts.Data.ImageContainer
                    {
                        gift = new Service.TikTokData.Gift
                        {
                            name = "gift_name_1",
                            cost = 42
                        }
                    }),
                    new Data.TikTokGiftWithImage(new Service.TikTokGifts.Data.ImageContainer
                    {
                        gift = new Service.TikTokData.Gift
                        {
                            name = "longlonglonglonggift_name_2",
                            cost = 42
                        }
                    })
                };
                giftVMs[1].IsSelected = true;
                GiftMode_GiftsToShow = new System.Collections.ObjectModel.ObservableCollection<Data.IGiftItem>(giftVMs);
            }
        }
        public Data.ITrigger[] AvailableTriggers { get; set; }
        public string SelectedTriggerPage { get { return "gift"; } }
        public string SelectEventTriggerText { get { return "Select Event Trigger:"; } }
        public string SaveBtnText { get { return "SAVE"; } }
        public string NextBtnText { get { return "NEXT"; } }
        public string CancelBtnText { get { return "CANCEL"; } }
        public string GiftMode_ShowPopularGiftsText { get { return "POPULAR GIFTS"; } }
        public string GiftMode_CountParameterText { get { return "Gift count to activate event"; } }
        public System.Collections.ObjectModel.ObservableCollection<Data.IGiftItem> GiftMode_GiftsToShow { get; set; }
        public string CoinsMode_MinPriceText { get { return "min price"; } }
        public string CoinsMode_MaxPriceText { get { return "max price"; } }
        public string LikeMode_CountToActivateText { get { return "likes from 1 viewer"; } }
        public string AllLikesMode_CountToActivateText { get { return "likes from all viewers"; } }
        public string FollowMode_CooldownText { get { return "follow trigger cooldown"; } }
        public string ShareMode_CooldownText { get { return "share trigger cooldown"; } }
        /// <summary>
        /// Builds a new collection on every read. Values are seconds: 60 is shown through
        /// GetMinutesText(1), and the first entry, -1, is labelled with the session word.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<HelperUI.ComboBoxItem_IntValue> AvailableCooldownList =>
            new System.Collections.ObjectModel.ObservableCollection<HelperUI.ComboBoxItem_IntValue>
            {
                new HelperUI.ComboBoxItem_IntValue(-1, HelperUI.Lang.Instance.SessionWord.Trans),
                new HelperUI.ComboBoxItem_IntValue(1, GetSecText(1)),
                new HelperUI.ComboBoxItem_IntValue(2, GetSecText(2)),
                new HelperUI.ComboBoxItem_IntValue(3, GetSecText(3)),
                new HelperUI.ComboBoxItem_IntValue(5, GetSecText(5)),
                new HelperUI.ComboBoxItem_IntValue(10, GetSecText(10)),
                new HelperUI.ComboBoxItem_IntValue(15, GetSecText(15)),
                new HelperUI.ComboBoxItem_IntValue(30, GetSecText(30)),
                new HelperUI.ComboBoxItem_IntValue(60, GetMinutesText(1)),
                new HelperUI.ComboBoxItem_IntValue(120, GetMinutesText(2)),
                new HelperUI.ComboBoxItem_IntValue(180, GetMinutesText(3)),
                new HelperUI.ComboBoxItem_IntValue(300, GetMinutesText(5)),
                new HelperUI.ComboBoxItem_IntValue(600, GetMinutesText(10)),
                new HelperUI.ComboBoxItem_IntValue(900, GetMinutesText(15)),
                new HelperUI.ComboBoxItem_IntValue(1800, GetMinutesText(30)),
                new HelperUI.ComboBoxItem_IntValue(3600, GetMinutesText(60)),
            };
        /// <summary>
        /// Joins the number with the localized three-letter seconds symbol.
        /// </summary>
        private string GetSecText(int sec)
        {
            return $"{sec} {HelperUI.Lang.Instance.LangSymbol_3LetterSec.Trans}";
        }
        private string GetMinutesText(int min)
        {
            return $"{min} {HelperUI.Lang.Instance.LangSymbol_3LetterMin.Trans}";
        }
        public string TikTokPicker_CustomEventsTitle { get { return HelperUI.Lang.Instance.TikTokPicker_CustomEventsTitle.Trans; } }
        public string TikTokPicker_RandomEventsTitle { get { return HelperUI.Lang.Instance.TikTokPicker_RandomEventsTitle.Trans; } }
        public string TikTokPicker_TriggersTabTitle { get { return HelperUI.Lang.Instance.TikTokPicker_TriggersTabTitle.Trans; } }
        public string TikTokPicker_EventsTabTitle { get { return HelperUI.Lang.Instance.TikTokPicker_EventsTabTitle.Trans; } }
        public string TikTokPicker_SoundsTabTitle { get { return HelperUI.Lang.Instance.TikTokPicker_SoundsTabTitle.Trans; } }
        public TikTokTriggerPickerVM.PickerTab CurrentTab { get; set; }
        /// <summary>
        /// Both flags are derived from CurrentTab, so at most one is true at a time.
        /// </summary>
        public bool TriggersBlockSelected { get { return CurrentTab == TikTokTriggerPickerVM.PickerTab.triggers; } }
        public bool EventsBlockSelected { get { return CurrentTab == TikTokTriggerPickerVM.PickerTab.events; } }
    }
}
namespace InteractiveGameClientWPF.Feature.Pages.Settings.TikTokTriggerPicker
{
    public partial class TikTokTriggerPickerControl : System.Windows.Controls.UserControl
    {
        public TikTokTriggerPickerControl()
        {
            this.InitializeComponent();
            return;
        }
        /// <summary>
        /// OriginalSource is the innermost element clicked; its DataContext is inherited from the
        /// item template, so a click anywhere inside a trigger item yields that ITrigger. Sources
        /// that are not framework elements are ignored without logging.
        /// </summary>
        private void triggersContainer_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var vm = GetVM();
            if (vm == null)
            {
                HelperIO.HelperLog.LogWithConsole($"{nameof(TikTokTriggerPickerControl)} triggers error: null vm");
                return;
            }
            if (e.OriginalSource is System.Windows.FrameworkElement frameworkElement)
            {
                if (frameworkElement.DataContext is Data.ITrigger trigger)
                {
                    vm.SelectTrigger(trigger);
                    return;
                }
                HelperIO.HelperLog.LogDebug($"{nameof(TikTokTriggerPickerControl)} triggers error: clicked not trigger element");
            }
        }
        /// <summary>
        /// Same routing as the trigger handler, but sets the clicked gift as the view model's
        /// selected gift.
        /// </summary>
        private void giftsContainer_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var vm = GetVM();
            if (vm == null)
            {
                HelperIO.HelperLog.LogWithConsole($"{nameof(TikTokTriggerPickerControl)} gifts error: null vm");
                return;
            }
            if (e.OriginalSource is System.Windows.FrameworkElement frameworkElement)
            {
                if (frameworkElement.DataContext is Data.IGiftItem gift)
                {
                    vm.SelectedGift = gift;
                    return;
                }
                HelperIO.HelperLog.LogDebug($"{nameof(TikTokTriggerPickerControl)} gifts error: clicked not trigger element");
            }
        }
        /// <summary>
        /// Reads the view model from the items container rather than from this control; returns
        /// null when that DataContext is missing or of another type.
        /// </summary>
        private TikTokTriggerPickerVM GetVM()
        {
            return itemsControlContainer.DataContext as TikTokTriggerPickerVM;
        }
    }
}
