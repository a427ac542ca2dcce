/*
 * Keeps the per-game event settings screen: which events are enabled and what each one costs,
 * grouped by category in EventsCategories for binding. A cost preset selector (presetVM) always
 * exists, and an event-type preset selector (eventTypePresetVM) exists only when the constructor
 * flag is set. Every edit lands in a custom preset; a built-in preset is first copied to a new
 * custom one, which is then selected. While a selector is in edit mode, edits are buffered in
 * editModeChanges and editEventTypeModeChanges until the selector reports save or create, and are
 * dropped on cancel or delete. The category list is rebuilt on the Dispatcher in small steps
 * guarded by eventsCreatingAsyncLocker, and each rebuild cancels the previous one through
 * eventsCreatingTokenSource.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using HelperIO;
using InteractiveGameClientWPF.Command;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Utility;
using StreamerConfigUtility;
using StreamerConfigUtility.Data;
using StreamerConfigUtility.Interfaces;

namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// Derives from DependencyObject so the tab, loading and settings flags can be dependency
    /// properties, and so that Dispatcher is the one of the thread that created the instance.
    /// </summary>
    public class GameEventsVM : DependencyObject
    {
        public TwitchChannelPointsVM TwitchPointsVM => twPointsVM;
        public IPresetVM PresetVM => presetVM;
        public IPresetVM EventTypePresetVM => eventTypePresetVM;
        /// <summary>
        /// Null whenever no TikTokConfigVM was passed to the constructor.
        /// </summary>
        public IPresetVM TikTokPresetVM => tiktokConfigVM?.PresetVM;
        public bool IsEventTypePresetEnabled => isEventTypePresetEnabled;

        private readonly TwitchChannelPointsVM twPointsVM;
        private readonly TikTokConfigVM tiktokConfigVM;
        private readonly PresetVM presetVM;
        private readonly EventTypePresetVM eventTypePresetVM;

        /// <summary>
        /// Replaced at the start of every SetCostsFromConfig rebuild; cancelling it stops a rebuild
        /// that is still filling categories, either because a newer rebuild started or because the
        /// Twitch bits block was left.
        /// </summary>
        private CancellationTokenSource eventsCreatingTokenSource;
        /// <summary>
        /// The first OnMenuSelected call only clears this flag; later calls also reload the events
        /// of the selected preset.
        /// </summary>
        private bool isFirstLoading = true;

        /// <summary>
        /// Set while ChangeSelectedPreset is switching the preset, so that two such external
        /// requests take turns; read and written only under changingPresetByExternalEventLocker.
        /// </summary>
        protected bool isChangingPresetByExternalEvent;
        protected readonly object changingPresetByExternalEventLocker = new();
        /// <summary>
        /// Has a single slot; it guards changes to EventsCategories and the swap of the
        /// cancellation source across the awaits of the dispatcher work, so one rebuild's steps do
        /// not interleave with another's clear or cancel.
        /// </summary>
        private readonly SemaphoreSlim eventsCreatingAsyncLocker = new(1, 1);

        /// <summary>
        /// Makes presetVM.InitPresets run only once, on the first ChangeSelectedPreset call.
        /// </summary>
        protected bool needFirstPresetEventsSetup = true;

        /// <summary>
        /// Cost and enable changes made while a selector is in edit mode; written to the preset
        /// only when the selector reports save or create.
        /// </summary>
        protected readonly System.Collections.Generic.List<EventDataContainer> editModeChanges = new();
        /// <summary>
        /// Enable toggles made in edit mode when event-type presets are on; applied to an
        /// event-type preset on save or create.
        /// </summary>
        protected readonly System.Collections.Generic.List<EventDataContainer> editEventTypeModeChanges = new();

        private readonly IGameInfo gameInfo;
        private readonly GameNames gameEnumId;
        /// <summary>
        /// Stored as an event's cost to mark it as disabled. The real cost of a disabled event is
        /// kept apart, in the disabled-cost file of the preset, so that enabling it again can
        /// restore it.
        /// </summary>
        public const int DISABLED_EVENT_COST = -1;

        public ObservableCollection<ConfigDataContainer> EventsCategories { get; } = new();
        private readonly string gameId;
        private readonly bool isEventTypePresetEnabled;

        /// <summary>
        /// The event-type selector is created, registered with GameInfoProvider and wired up only
        /// when isEventTypePresetEnabled is true; otherwise eventTypePresetVM stays null and the
        /// field flag stays false. The cost preset selector is always created and wired.
        /// </summary>
        public GameEventsVM(IGameInfo gameInfo, TikTokConfigVM tiktokConfigVM, bool isEventTypePresetEnabled)
        {
            this.gameInfo = gameInfo;
            gameEnumId = gameInfo.NameEnum;
            gameId = gameInfo.GameID;
            this.tiktokConfigVM = tiktokConfigVM;
            twPointsVM = new TwitchChannelPointsVM(gameEnumId);
            if (isEventTypePresetEnabled)
            {
                eventTypePresetVM = new EventTypePresetVM(gameEnumId);
                GameInfoProvider.GetInstance().RegisterEventTypeModel(gameEnumId, eventTypePresetVM.Model);
                SubscribeOnEventTypePresetEvents();
                this.isEventTypePresetEnabled = true;
            }

            presetVM = new PresetVM(gameEnumId);
            SubscribeOnPresetEvents();
        }

        /// <summary>
        /// Each callback is assigned with '=', so it replaces any handler presetVM held before
        /// rather than adding to it.
        /// </summary>
        private void SubscribeOnPresetEvents()
        {
            // Creating or saving a cost preset writes the buffered edits into the preset whose id
            // the callback passes.
            presetVM.OnPresetCreated = ApplyAllStoredChanges;
            presetVM.OnEditPresetSaved = ApplyAllStoredChanges;
            // Cancel and delete only discard both buffers; the string argument is ignored.
            presetVM.OnCreatePresetCanceled = ClearEditModeChanges;
            presetVM.OnEditPresetCanceled = ClearEditModeChanges;
            presetVM.OnPresetDeleted = ClearEditModeChanges;
            // A normal preset switch reloads the event list and sends both external events, with
            // the full config pushed to the server only while a game session is running.
            presetVM.OnPresetChanged = preset =>
            {
                var isStarted = ServiceProvider.GetInstance().GetGameSessionService().IsSessionStarted;
                UpdateSelectedPresetEvents(preset.ID, true, true, isStarted).RunTaskFireAndForgetSafe();
            };
            // Switching presets inside edit mode drops the buffered cost edits and shows the
            // chosen preset's costs with the event-type overlay, without any network sync or
            // external event.
            presetVM.OnPresetChangedInEditMode = preset =>
            {
                editModeChanges.Clear();
                var gameConfig = ServiceProvider.GetInstance().GetCostsPresetService().GetGameCustomOrDefaultPreset(gameId, gameInfo.GetSelectedModeId(), preset.ID);
                var gameConfigWithEventType = ApplyEventTypePreset(gameConfig, preset.ID);
                SetCostsFromConfig(gameConfigWithEventType, true);
            };
        }

        private void SubscribeOnEventTypePresetEvents()
        {
            // When an event-type preset is created or saved, cost edits go to the selected cost
            // preset and enable toggles go to the event-type preset named by the callback.
            eventTypePresetVM.OnPresetCreated = ApplyAllStoredChangesEventType;
            eventTypePresetVM.OnEditPresetSaved = ApplyAllStoredChangesEventType;
            eventTypePresetVM.OnCreatePresetCanceled = ClearEditModeChanges;
            eventTypePresetVM.OnEditPresetCanceled = ClearEditModeChanges;
            eventTypePresetVM.OnPresetDeleted = ClearEditModeChanges;

            // Both a normal switch and a switch in edit mode rebuild the event list and tell the
            // TikTok view model; a plain edit only tells the TikTok view model.
            eventTypePresetVM.OnPresetChanged = preset =>
            {
                OnEventTypePresetChanged();
                tiktokConfigVM?.NotifyEventTypePresetChanged();
            };
            eventTypePresetVM.OnPresetChangedInEditMode = preset =>
            {
                OnEventTypePresetChanged();
                tiktokConfigVM?.NotifyEventTypePresetChanged();
            };
            eventTypePresetVM.OnPresetEdited = preset =>
            {
                tiktokConfigVM?.NotifyEventTypePresetChanged();
            };
        }

        /// <summary>
        /// Clears both buffers whichever selector raised the callback.
        /// </summary>
        private void ClearEditModeChanges(string a)
        {
            editModeChanges.Clear();
            editEventTypeModeChanges.Clear();
        }

        /// <summary>
        /// Rebuilds the event list after the event-type preset changes. It returns early when no
        /// event-type preset is selected. Otherwise it queues two dispatcher actions: the first
        /// shows the loading flag and clears the categories under the semaphore, and the second
        /// filters and overlays the selected cost preset's config, pushes it to the server if a
        /// session is running, hides the loading flag and starts a rebuild. The calling thread only
        /// reads the config; the method returns before either action has run.
        /// </summary>
        private void OnEventTypePresetChanged()
        {
            // Buffered event-type toggles are dropped, because they belonged to the preset being
            // left.
            editEventTypeModeChanges.Clear();
            string eventTypePresetID = null;
            try
            {
                eventTypePresetID = eventTypePresetVM.ActualSelectedPreset?.ID;
                if (String.IsNullOrEmpty(eventTypePresetID))
                {
                    return;
                }

                // Not awaited, so exceptions thrown inside this lambda do not reach the catch
                // below.
                Dispatcher.InvokeAsync(async () =>
                {
                    ShowLoading = true;
                    await eventsCreatingAsyncLocker.WaitAsync();
                    try
                    {
                        ClearEventCategories();
                    }
                    finally
                    {
                        eventsCreatingAsyncLocker.Release();
                    }
                });

                var presetID = presetVM.ActualSelectedPreset?.ID;
                var config = GetPresetConfig(presetID);
                // A missing or empty config is only logged here; SetCostsFromConfig later does
                // nothing when given null.
                if (config == null || config.GetCategories().Length == 0)
                {
                    HelperLog.LogWithConsole($"OnEventTypePresetChanged warning: preset {presetID} + {eventTypePresetID} has zero events");
                }

                Dispatcher.InvokeAsync(async () =>
                {
                    var isStarted = ServiceProvider.GetInstance().GetGameSessionService().IsSessionStarted;
                    // Writes back to the captured config variable, so the filtered and overlaid
                    // config is the one both synced and shown.
                    config = ValidateLocalConfigs(config, presetID);
                    if (isStarted)
                    {
                        // The network push is wrapped with HelperLog.LogWithConsole as its error
                        // handler, so the rebuild below still runs after a failed push.
                        await SyncNetworkConfigs(config).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                    }

                    // The flag is turned off before the rebuild is queued; SetCostsFromConfig
                    // itself returns at once and fills the list later on the Dispatcher.
                    ShowLoading = false;

                    SetCostsFromConfig(config, true);
                });
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventTypePresetChanged {gameEnumId} mid='{gameInfo.GetSelectedModeId()}' error: {e}");
                ShowLoadingPresetError(eventTypePresetID, "OnEventTypePresetChanged");
                Dispatcher.InvokeAsync(async () =>
                {
                    await eventsCreatingAsyncLocker.WaitAsync();
                    try
                    {
                        ClearEventCategories();
                    }
                    finally
                    {
                        eventsCreatingAsyncLocker.Release();
                    }
                });
            }
        }

        /// <summary>
        /// Writes the buffered cost edits into presetID. If there is at least one edit and presetID
        /// is built-in, a custom copy is made first, the edits go into the copy, and the copy is
        /// selected at the end. Each edit stores its cost, or -1 when disabled; for a disabled
        /// event the real cost also goes to the disabled-cost file. For example, a disabled event
        /// with cost 500 is stored as -1 in the preset and as 500 in the disabled-cost file. The
        /// buffer is cleared in finally even when a write throws, and the exception still goes to
        /// the caller.
        /// </summary>
        private void ApplyStoredPresetChanges(string presetID)
        {
            try
            {
                var streamerCostPresetsService = ServiceProvider.GetInstance().GetCostsPresetService();

                // The loop runs over a copy, so the list can change during the writes without the
                // enumeration being affected.
                var changes = editModeChanges.ToArray();
                var needChangePreset = false;
                // With no edits, no custom copy is made, so saving an untouched built-in preset
                // leaves it selected.
                if (changes.Length > 0 && !GamePresetService.IsCustomPreset(presetID))
                {
                    presetID = CreateCustomPresetOnApplyChanges(presetID);
                    needChangePreset = true;
                }

                foreach (var change in changes)
                {
                    var isEnabled = change.IsEnabled;
                    var cost = isEnabled ? change.Cost : DISABLED_EVENT_COST;
                    streamerCostPresetsService.SetCustomPresetEventCost(gameId, gameInfo.GetSelectedModeId(), change.CategoryID, change.ID, cost, presetID);
                    if (!isEnabled)
                    {
                        var fileName = streamerCostPresetsService.GetDisabledCostFileName(gameEnumId, gameInfo.GetSelectedModeId(), presetID);
                        streamerCostPresetsService.SetDisabledEventCustomCost(change.CategoryID, change.ID, change.Cost, fileName);
                    }
                }

                if (needChangePreset)
                {
                    presetVM.ChangeSelectedPreset_ExternalSource(presetID, true, true);
                }
            }
            finally
            {
                editModeChanges.Clear();
            }
        }

        /// <summary>
        /// Makes a custom copy of presetID under the next free generated name and returns the id
        /// that presetVM gives it. The new preset's stored config is then read back, the event-type
        /// overlay is applied, and the result is written with InitCustomPreset.
        /// </summary>
        private string CreateCustomPresetOnApplyChanges(string presetID)
        {
            var streamerCostPresetsService = ServiceProvider.GetInstance().GetCostsPresetService();
            var newPresetNamePrefix = GamePresetService.GenerateNextNewPresetName(streamerCostPresetsService.GetCustomGamePresetList(gameId, gameInfo.GetSelectedModeId()), gameId, HelperLog.LogWithConsole);
            var actualPresetID = presetVM.CreateCustomPreset_ExternalSource(newPresetNamePrefix, presetID);
            var gameConfig = ApplyEventTypePreset(streamerCostPresetsService.GetGameCustomPreset(gameId, gameInfo.GetSelectedModeId(), actualPresetID), actualPresetID);
            streamerCostPresetsService.InitCustomPreset(actualPresetID, gameConfig);
            return actualPresetID;
        }

        /// <summary>
        /// Applies each buffered enable toggle to the currently selected event-type preset. Each
        /// toggle may itself create a custom event-type preset and select it. The buffer is cleared
        /// in finally.
        /// </summary>
        private void ApplyStoredEventTypeChanges()
        {
            try
            {
                // Works on a copy of the buffer, so the list can change during the calls without
                // the enumeration being affected.
                var changes = editEventTypeModeChanges.ToArray();
                foreach (var change in changes)
                {
                    OnEventTypeEnabledChanged(change, eventTypePresetVM.ActualSelectedPreset);
                }
            }
            finally
            {
                editEventTypeModeChanges.Clear();
            }
        }

        /// <summary>
        /// Same as the overload without arguments, but every toggle goes to the given event-type
        /// preset, and the loop runs over the live list.
        /// </summary>
        private void ApplyStoredEventTypeChanges(EventPresetDataContainer eventTypeContainer)
        {
            try
            {
                foreach (var change in editEventTypeModeChanges)
                {
                    OnEventTypeEnabledChanged(change, eventTypeContainer);
                }
            }
            finally
            {
                editEventTypeModeChanges.Clear();
            }
        }

        /// <summary>
        /// Cost edits go to the preset the callback named; toggles go to whichever event-type
        /// preset is selected at that moment.
        /// </summary>
        private void ApplyAllStoredChanges(string sendPresetID)
        {
            ApplyStoredPresetChanges(sendPresetID);
            if (isEventTypePresetEnabled)
            {
                ApplyStoredEventTypeChanges();
            }
        }

        /// <summary>
        /// Cost edits always go to the selected cost preset, whatever preset id the callback
        /// passes. If no event-type preset matches sendPresetID, the failure is logged and the
        /// toggle buffer is left as it is.
        /// </summary>
        private void ApplyAllStoredChangesEventType(string sendPresetID)
        {
            ApplyStoredPresetChanges(presetVM.ActualSelectedPreset?.ID);
            if (isEventTypePresetEnabled)
            {
                var eventTypeContainer = eventTypePresetVM.GetPresetContainerByID(sendPresetID);
                if (eventTypeContainer != null)
                {
                    ApplyStoredEventTypeChanges(eventTypeContainer);
                    return;
                }

                HelperLog.LogWithConsole($"GameEventsVM->ApplyAllStoredChangesEventType warning: missed event type preset for id {sendPresetID}");
            }
        }

        /// <summary>
        /// Creates a new RelayCommand on every read; it opens the account settings through the
        /// null-conditional ComplexVM chain, so it does nothing when either part is missing.
        /// </summary>
        public ICommand CmdAuthorize => new RelayCommand(o =>
        {
            HelperLog.LogConsole("GameEventsVM->CmdAuthorize");
            AppSettingsProvider.GetInstance()?.ComplexVM?.SelectAccountSettings();
        });

        public bool IsSettingsShown
        {
            get => (bool)GetValue(IsSettingsShownProperty);
            set => SetValue(IsSettingsShownProperty, value);
        }

        /// <summary>
        /// Shows only the bits block and then calls OnMenuSelected, which reloads the event list on
        /// every call after the first.
        /// </summary>
        public ICommand CmdSelectTwitchBitsBlock => new RelayCommand(o =>
        {
            SelectedCurrency = "bits";
            ShowTwitchBitsBlock = true;
            ShowTwitchPointsBlock = false;
            ShowTikTokConfigBlock = false;
            OnMenuSelected();
        });

        /// <summary>
        /// Leaving the bits block cancels any rebuild in progress and empties EventsCategories, so
        /// the points block never shows the event list.
        /// </summary>
        public ICommand CmdSelectTwitchPointsBlock => new RelayCommand(o =>
        {
            SelectedCurrency = "points";
            ShowTwitchBitsBlock = false;
            ShowTwitchPointsBlock = true;
            ShowTikTokConfigBlock = false;
            OnTwitchBlockUnselected();
        });

        /// <summary>
        /// Can run only when a TikTok view model exists; it also clears the event list before
        /// passing selection to that view model.
        /// </summary>
        public ICommand CmdSelectTikTokConfigBlock => new RelayCommand(o =>
        {
            SelectedCurrency = "tiktok";
            ShowTwitchBitsBlock = false;
            ShowTwitchPointsBlock = false;
            ShowTikTokConfigBlock = true;
            OnTwitchBlockUnselected();
            tiktokConfigVM.OnMenuSelected();
        }, o => IsTikTokTabEnabled);

        public static readonly DependencyProperty IsSettingsShownProperty =
            DependencyProperty.Register("IsSettingsShown", typeof(bool), typeof(GameEventsVM), new PropertyMetadata(false));

        /// <summary>
        /// Starts as "bits" with the bits block shown, matching the command that selects the bits
        /// block.
        /// </summary>
        public static readonly DependencyProperty SelectedCurrencyProperty =
            DependencyProperty.Register("SelectedCurrency", typeof(string), typeof(GameEventsVM), new PropertyMetadata("bits"));

        public static readonly DependencyProperty ShowTwitchBitsBlockProperty =
            DependencyProperty.Register("ShowTwitchBitsBlock", typeof(bool), typeof(GameEventsVM), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowTwitchPointsBlockProperty =
            DependencyProperty.Register("ShowTwitchPointsBlock", typeof(bool), typeof(GameEventsVM), new PropertyMetadata(false));

        public bool IsTikTokTabEnabled => tiktokConfigVM != null;

        public static readonly DependencyProperty ShowTikTokConfigBlockProperty =
            DependencyProperty.Register("ShowTikTokConfigBlock", typeof(bool), typeof(GameEventsVM), new PropertyMetadata(false));

        public string SelectedCurrency
        {
            get => (string)GetValue(SelectedCurrencyProperty);
            set => SetValue(SelectedCurrencyProperty, value);
        }

        public bool ShowTwitchBitsBlock
        {
            get => (bool)GetValue(ShowTwitchBitsBlockProperty);
            set => SetValue(ShowTwitchBitsBlockProperty, value);
        }

        public bool ShowTwitchPointsBlock
        {
            get => (bool)GetValue(ShowTwitchPointsBlockProperty);
            set => SetValue(ShowTwitchPointsBlockProperty, value);
        }

        public bool ShowTikTokConfigBlock
        {
            get => (bool)GetValue(ShowTikTokConfigBlockProperty);
            set => SetValue(ShowTikTokConfigBlockProperty, value);
        }

        public static readonly DependencyProperty ShowLoadingProperty =
            DependencyProperty.Register("ShowLoading", typeof(bool), typeof(GameEventsVM), new PropertyMetadata(false));

        public bool ShowLoading
        {
            get => (bool)GetValue(ShowLoadingProperty);
            set => SetValue(ShowLoadingProperty, value);
        }

        public string AuthorizeBtn => Lang.Instance.EventsSettingsAuthBtn.Trans;
        public string EventsSettingsLoading => Lang.Instance.EventsSettingsLoading.Trans;
        public string EventsSettingsNeedAuth => Lang.Instance.EventsSettingsNeedAuth.Trans;
        /// <summary>
        /// Chooses the label for the bits tab from the authorization state. With no
        /// ComplexAuthorizeVM, it uses the plain bits label. When DonationAlertsAuthorizeVM is
        /// authorized and shown in settings and Twitch is authorized too, it uses the combined bits
        /// and rubs label; when only that first condition holds, it uses the rubs label; otherwise
        /// it uses the bits label.
        /// </summary>
        public string SelectBitsBlockBtn
        {
            get
            {
                var complexVM = AppSettingsProvider.GetInstance().ComplexVM?.ComplexAuthorizeVM;
                if (complexVM == null)
                {
                    return Lang.Instance.SelectBitsBlockBtn.Trans;
                }
                
                var isDALinkInSettings = complexVM.DonationAlertsAuthorizeVM.IsAuthorized
                                         && complexVM.DonationAlertsAuthorizeVM.ShowInSettings;
                if (isDALinkInSettings && complexVM.TwitchAuthorizeVM.IsAuthorized)
                {
                    return Lang.Instance.SelectBitsRubsBlockBtn.Trans;
                }

                if (isDALinkInSettings)
                {
                    return Lang.Instance.SelectRubsBlockBtn.Trans;
                }

                return Lang.Instance.SelectBitsBlockBtn.Trans;
            }
        }
        public string SelectPointsBlockBtn => Lang.Instance.SelectPointsBlockBtn.Trans;
        public string SelectTikTokConfigBlockBtn => Lang.Instance.SelectTikTokConfigBlockBtn.Trans;
        public string SelectNATikTokConfigBlockBtn => Lang.Instance.SelectNATikTokConfigBlockBtn.Trans;

        /// <summary>
        /// Appends one separator string followed by each cost as a boxed int, giving the flat mixed
        /// list the cost picker binds to.
        /// </summary>
        private void AppendCostsItems(string sepText, System.Collections.Generic.List<object> dest, int[] source)
        {
            dest.Add(sepText);
            dest.AddRange(source.Select(e => (object)e));
        }

        /// <summary>
        /// Rebuilt on every read. It gives a flat array where each group starts with its localized
        /// separator, for example [low separator, each low cost, average separator, each average
        /// cost, ...]. A test group holding a single cost comes first only when the debug settings
        /// ask for debug costs, and that cost depends on whether the test server is in use.
        /// </summary>
        public object[] Costs
        {
            get
            {
                var lang = Lang.Instance;
                var items = new System.Collections.Generic.List<object>();

                var debugSettings = DebugSettingsFactory.GetSettings();
                if (debugSettings.ShowDebugCosts)
                {
                    var testCost = debugSettings.UseTestServer ? AvailableEventCost.TestCostForTestExtension : AvailableEventCost.TestCostForMainExtension;
                    AppendCostsItems(lang.CostSeparatorTest.Trans, items, new[] { testCost });
                }

                AppendCostsItems(lang.CostSeparatorLow.Trans, items, AvailableEventCost.LowCosts);
                AppendCostsItems(lang.CostSeparatorAverage.Trans, items, AvailableEventCost.AverageCosts);
                AppendCostsItems(lang.CostSeparatorHigh.Trans, items, AvailableEventCost.HighCosts);
                AppendCostsItems(lang.CostSeparatorUber.Trans, items, AvailableEventCost.UberCosts);

                return items.ToArray();
            }
        }

        /// <summary>
        /// Switches the cost preset at an outside request. InvokeAsync returns an operation whose
        /// result is the inner Task, so the first await yields that Task and the second waits for
        /// the switch to finish. The wait loop runs on the Dispatcher but gives way during
        /// Task.Delay, so the UI stays responsive. The first external call also initialises the
        /// preset list before switching.
        /// </summary>
        public async Task ChangeSelectedPreset(string presetID)
        {
            await await Dispatcher.InvokeAsync(async () =>
            {
                var canProcess = false;
                while (!canProcess)
                {
                    lock (changingPresetByExternalEventLocker)
                    {
                        canProcess = !isChangingPresetByExternalEvent;
                    }

                    // Every pass waits one second before it tries to claim the flag, so even an
                    // uncontested call takes at least a second.
                    await Task.Delay(1000);
                    // Checking and setting the flag in one lock means only one caller can claim
                    // it; a caller that finds it taken goes round the loop again.
                    lock (changingPresetByExternalEventLocker)
                    {
                        canProcess = false;
                        if (!isChangingPresetByExternalEvent)
                        {
                            isChangingPresetByExternalEvent = true;
                            canProcess = true;
                        }
                    }
                }

                if (needFirstPresetEventsSetup)
                {
                    needFirstPresetEventsSetup = false;
                    presetVM.InitPresets();
                }

                presetVM.ChangeSelectedPreset_ExternalSource(presetID, false, true);

                lock (changingPresetByExternalEventLocker)
                {
                    isChangingPresetByExternalEvent = false;
                }
            });
        }

        /// <summary>
        /// Re-initialises the custom preset from config, then stores the one event's cost, or -1
        /// when disabled, and for a disabled event also stores its real cost in the disabled-cost
        /// file. Errors are only logged; the log shows the real cost after 'd' and the stored one
        /// after 's'.
        /// </summary>
        protected virtual void UpdateCustomPreset(string gameName, string presetFileName, IGameConfig config, EventDataContainer data)
        {
            var cost = data.IsEnabled ? data.Cost : DISABLED_EVENT_COST;
            try
            {
                var streamerCostPresetsService = ServiceProvider.GetInstance().GetCostsPresetService();
                streamerCostPresetsService.InitCustomPreset(presetFileName, config);
                streamerCostPresetsService.SetCustomPresetEventCost(gameName, gameInfo.GetSelectedModeId(), data.CategoryID, data.ID, cost, presetFileName);
                if (!data.IsEnabled)
                {
                    var fileName = streamerCostPresetsService.GetDisabledCostFileName(gameEnumId, gameInfo.GetSelectedModeId(), presetFileName);
                    streamerCostPresetsService.SetDisabledEventCustomCost(data.CategoryID, data.ID, data.Cost, fileName);
                }
            }
            catch (Exception e)
            {
                var debugMessage = "GameEventsVM->UpdateCustomPreset";
                var debugData = $"cost for '{data.CategoryID}'->'{data.ID}' to d{data.Cost}|s{cost}";
                HelperLog.LogWithConsole($"{debugMessage} {gameName} mid='{gameInfo.GetSelectedModeId()}', event info {debugData}, error: {e}");
            }
        }

        /// <summary>
        /// Handles an event's enable toggle; every event row created in InitEventsCategory calls
        /// it. A null row or a missing cost preset is logged and ignored. In edit mode the row goes
        /// to the toggle buffer when event-type presets are on, and otherwise to the cost buffer.
        /// Outside edit mode, with event-type presets on, the toggle changes the selected
        /// event-type preset; with them off, it is saved as a cost change, which stores -1 for a
        /// disabled event.
        /// </summary>
        protected void OnEventEnabledChanged(EventDataContainer data)
        {
            if (data == null)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventEnabledChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}' warning: data is null");
                return;
            }

            var actualPresetID = presetVM.ActualSelectedPreset?.ID;
            if (actualPresetID == null)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventEnabledChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}' warning: SelectedPreset is null");
                return;
            }

            if (IsPresetInEditMode || IsEventTypeInEditMode)
            {
                if (isEventTypePresetEnabled)
                {
                    editEventTypeModeChanges.Add(data);
                }
                else
                {
                    editModeChanges.Add(data);
                }

                return;
            }

            var isEnabled = data.IsEnabled;
            var debugData = $"IsEnabled for '{data.CategoryID}'->'{data.ID}' to {isEnabled}";
            try
            {
                HelperLog.LogConsole(debugData);
                if (isEventTypePresetEnabled)
                {
                    HelperLog.LogDebug("case isEventTypePresetEnabled=true");
                    OnEventTypeEnabledChanged(data, eventTypePresetVM.ActualSelectedPreset);
                }
                else
                {
                    OnCostChanged(data);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventEnabledChanged {gameId} mid='{gameInfo.GetSelectedModeId()}', event info {debugData} for {actualPresetID}, error: {e}");
            }
        }

        private bool IsPresetInEditMode => presetVM.IsPresetInEditMode;

        private bool IsEventTypeInEditMode => eventTypePresetVM?.IsPresetInEditMode ?? false;

        /// <summary>
        /// Saves one event's enabled state into an event-type preset. A custom preset is changed in
        /// place, and the event's cost is also pushed to the server while a session runs. A
        /// built-in preset is first copied to a new custom preset labelled with its text plus " 🛠️"
        /// ("CUSTOM 🛠️" when the text is null), the state is written there, and the copy is
        /// selected. The TikTok notify has its own try block, so it runs even when saving failed.
        /// </summary>
        protected void OnEventTypeEnabledChanged(EventDataContainer data, EventPresetDataContainer eventTypeContainer)
        {
            var eventID = data.ID;
            var isEnabled = data.IsEnabled;
            var presetID = eventTypeContainer?.ID;
            if (presetID == null)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventTypeEnabledChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}' warning: SelectedPreset is null");
                return;
            }
            
            try
            {
                var streamerEventTypePresetService = ServiceProvider.GetInstance().GetEventTypePresetService();
                if (EventTypePresetService.IsCustomPreset(presetID))
                {
                    HelperLog.LogDebug("case EventTypePresetService.IsCustomPreset");
                    streamerEventTypePresetService.SetEventEnableStatus(eventID, isEnabled, presetID);

                    SyncPresetEventData(data, "GameEventsVM->OnEventTypeEnabledChanged, ");
                }
                else
                {
                    var presetLabel = $"{eventTypeContainer.Text ?? "CUSTOM"} 🛠️";
                    var actualPresetID = eventTypePresetVM.CreateCustomPreset_ExternalSource(presetLabel, presetID);
                    streamerEventTypePresetService.SetEventEnableStatus(eventID, isEnabled, actualPresetID);

                    eventTypePresetVM.ChangeSelectedPreset_ExternalSource(actualPresetID, false, true);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventTypeEnabledChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}', event info {eventID} {isEnabled} for {presetID}, error: {e}");
            }

            try
            {
                tiktokConfigVM?.NotifyEventTypePresetChanged();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnEventTypeEnabledChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}', event info {eventID} {isEnabled} for {presetID}, TikTok notify error: {e}");
            }
        }

        /// <summary>
        /// Handles a cost change from an event row. In edit mode the row always goes to the cost
        /// buffer, even when event-type presets are on. Otherwise a custom preset is updated in
        /// place and the cost is pushed to the server while a session runs. A built-in preset is
        /// copied to a new custom preset, the cost is written to the copy, and the copy is
        /// selected.
        /// </summary>
        protected void OnCostChanged(EventDataContainer data)
        {
            if (data == null)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnCostChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}' warning: data is null");
                return;
            }

            if (IsPresetInEditMode || IsEventTypeInEditMode)
            {
                HelperLog.LogDebug("case IsPresetInEditMode=true");
                editModeChanges.Add(data);
                return;
            }

            var debugData = $"cost for '{data.CategoryID}'->'{data.ID}' to {data.Cost}, {data.IsEnabled}";
            try
            {
                var actualPresetID = presetVM.ActualSelectedPreset?.ID;
                if (actualPresetID == null)
                {
                    HelperLog.LogWithConsole($"GameEventsVM->OnCostChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}' warning: SelectedPreset is null");
                    return;
                }
                var streamerCostPresetsService = ServiceProvider.GetInstance().GetCostsPresetService();
                if (GamePresetService.IsCustomPreset(actualPresetID))
                {
                    if (DebugSettingsFactory.IsDebug)
                    {
                        HelperLog.LogDebug($"Cost changed IsCustomPreset case, {debugData}");
                    }

                    // The stored custom config gets the event-type overlay before it goes to
                    // UpdateCustomPreset, which writes it back with InitCustomPreset before
                    // setting the one cost.
                    var gameConfig = streamerCostPresetsService.GetGameCustomPreset(gameId, gameInfo.GetSelectedModeId(), actualPresetID);
                    var gameConfigWithEventType = ApplyEventTypePreset(gameConfig, actualPresetID);

                    UpdateCustomPreset(gameId, actualPresetID, gameConfigWithEventType, data);
                    SyncPresetEventData(data, $"GameEventsVM->OnCostChanged {debugData}, ");
                    if (DebugSettingsFactory.IsDebug)
                    {
                        HelperLog.LogDebug($"OnCostChanged IsCustomPreset case ends for {gameId} mid='{gameInfo.GetSelectedModeId()}', {actualPresetID}, {data.Cost}, {data.IsEnabled}");
                    }
                }
                else
                {
                    var newPresetNamePrefix = GamePresetService.GenerateNextNewPresetName(streamerCostPresetsService.GetCustomGamePresetList(gameId, gameInfo.GetSelectedModeId()), gameId, HelperLog.LogWithConsole);
                    var presetID= presetVM.CreateCustomPreset_ExternalSource(newPresetNamePrefix, actualPresetID);
                    var gameConfig = ApplyEventTypePreset(streamerCostPresetsService.GetGameCustomPreset(gameId, gameInfo.GetSelectedModeId(), presetID), presetID);
                    UpdateCustomPreset(gameId, presetID, gameConfig, data);
                    presetVM.ChangeSelectedPreset_ExternalSource(presetID, false, false);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnCostChanged->{gameId} mid='{gameInfo.GetSelectedModeId()}', event info {debugData}, error: {e}");
            }
        }

        /// <summary>
        /// Pushes one event's cost to the server, or -1 when disabled, under the app's GUID, and
        /// only while a game session is running. The call is not awaited; its failures are logged
        /// with the given prefix.
        /// </summary>
        private void SyncPresetEventData(EventDataContainer data, string prefix)
        {
            var isStarted = ServiceProvider.GetInstance().GetGameSessionService().IsSessionStarted;
            if (!isStarted)
            {
                return;
            }

            var cost = data.IsEnabled ? data.Cost : DISABLED_EVENT_COST;
            var streamerConfigsService = ServiceProvider.GetInstance().GetStreamerConfigsService();
            var guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            streamerConfigsService
                .SetEventCost(guid, gameId, data.CategoryID, data.ID, cost)
                .RunTaskFireAndForgetSafe(HelperLog.LogWithConsole, $"{prefix}->SyncPresetEventData");
            if (DebugSettingsFactory.IsDebug)
            {
                HelperLog.LogDebug($"SyncPresetEventData {gameId} mid='{gameInfo.GetSelectedModeId()}', {data.CategoryID}, {data.ID}, {cost}");
            }
        }

        /// <summary>
        /// Rebuilds EventsCategories from config. Nothing happens when config is null. The
        /// categories and events shown come from the average preset, and config supplies only their
        /// costs. The dispatcher work first clears the list (if asked) and swaps in a new
        /// cancellation source under the semaphore. It then adds the categories one at a time and
        /// fills each one before moving to the next. The semaphore is released between steps, so a
        /// newer rebuild or a tab switch can cancel this run, which stops at its next check.
        /// </summary>
        protected void SetCostsFromConfig(IGameConfig config, bool isClearCategories)
        {
            if (config == null)
            {
                return;
            }
            var presetService = ServiceProvider.GetInstance().GetCostsPresetService();
            var presetAverageConfig = presetService.GetGameAveragePreset(gameId, gameInfo.GetSelectedModeId()).DeepClone();

            Dispatcher.InvokeAsync(async () =>
            {
                await eventsCreatingAsyncLocker.WaitAsync();
                CancellationToken token;
                try
                {
                    if (isClearCategories)
                    {
                        ClearEventCategories();
                    }

                    // Cancelling the previous source stops an older rebuild still filling
                    // categories before this one starts adding.
                    CancelEventsCreatingTokenSource();
                    eventsCreatingTokenSource = new CancellationTokenSource();
                    token = eventsCreatingTokenSource.Token;
                }
                finally
                {
                    eventsCreatingAsyncLocker.Release();
                }

                var categories = presetAverageConfig.GetCategories();
                foreach (var category in categories)
                {
                    var events = new ObservableCollection<EventDataContainer>();
                    await eventsCreatingAsyncLocker.WaitAsync();
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            // A cancelled run stops adding categories; the newer rebuild owns the
                            // list from here.
                            break;
                        }

                        var categoryContainer = new ConfigDataContainer
                        {
                            Events = events,
                            ID = category,
                            Text = Lang.Instance.SafeGetGameCategory(category, gameId)
                        };
                        EventsCategories.Add(categoryContainer);
                    }
                    finally
                    {
                        eventsCreatingAsyncLocker.Release();
                    }

                    // Awaited, so the categories fill one after another rather than all at once.
                    await InitEventsCategory(config, presetAverageConfig, events, category, token);
                }
            });
        }

        /// <summary>
        /// Fills one category with event rows in the order of the average preset. Each event takes
        /// its cost from config, or from the average preset when config lacks it. Only events that
        /// the event version service enables for the current game version get a row. A cost of -1
        /// makes the row disabled and shows the real cost from the disabled-cost file; for example,
        /// -1 in config and 300 in that file give IsEnabled false and Cost 300. Every event,
        /// including one left out, waits 30 ms, so 20 events take at least 600 ms.
        /// </summary>
        private async Task InitEventsCategory(IGameConfig config, IGameConfig presetAverageConfig, ObservableCollection<EventDataContainer> events, string category, CancellationToken token)
        {
            var presetService = ServiceProvider.GetInstance().GetCostsPresetService();
            var version = GameInfoProvider.GetInstance().GetCurrentGameVersionId(gameEnumId);
            var eventVersionService = ServiceProvider.GetInstance().GetEventVersionService();
            var imageManager = ServiceProvider.GetInstance().GetEventImageManager();
            var game = gameId;
            var loadedEvents = config.GetEvents(category);
            // The disabled-cost file is looked up for the cost preset selected at this moment.
            var disabledCostFileName = presetService.GetDisabledCostFileName(gameEnumId, gameInfo.GetSelectedModeId(), presetVM.ActualSelectedPreset?.ID);
            foreach (var eventData in presetAverageConfig.GetEvents(category))
            {
                var eventID = eventData.Key;
                int loadedCost;
                if (loadedEvents.ContainsKey(eventID))
                {
                    loadedCost = loadedEvents[eventID];
                }
                else
                {
                    HelperLog.Log($"GameEventsVM->SetCostsFromConfig warning: can't find event {eventData.Key} for category {category}");
                    loadedCost = eventData.Value;
                }

                if (eventVersionService.IsEnabledEvent(game, version, eventID))
                {
                    var isEnabled = loadedCost != DISABLED_EVENT_COST;
                    await eventsCreatingAsyncLocker.WaitAsync();
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            // Cancellation ends this category; the outer loop's next check then
                            // ends the whole rebuild.
                            return;
                        }

                        var eventContainer = new EventDataContainer
                        {
                            ID = eventID,
                            CategoryID = category,
                            Text = Lang.Instance.SafeGetGameEvent(eventID, game, Tools.Error).ToUpperInvariant(),
                            IsEnabled = isEnabled,
                            OnIsEnabledChanged = OnEventEnabledChanged,
                            Cost = isEnabled ? loadedCost : presetService.GetDisabledEventCustomCost(category, eventID, disabledCostFileName),
                            OnCostChanged = OnCostChanged,
                            EventTypeImage = isEventTypePresetEnabled ? imageManager.GetImage(eventID) : null
                        };
                        events.Add(eventContainer);
                    }
                    finally
                    {
                        eventsCreatingAsyncLocker.Release();
                    }
                }

                await Task.Delay(30);
            }
        }

        /// <summary>
        /// Restores the saved selection: the event-type preset is selected first so that the
        /// overlay applied during setup uses it, then the cost preset, and then the list is
        /// rebuilt. The config is pushed to the server only when forceNetworkSync is true.
        /// </summary>
        public virtual async Task LoadAndSendActualSettings(bool forceNetworkSync)
        {
            var settings = gameInfo.GetCommonGameSettings();
            if (isEventTypePresetEnabled)
            {
                var selectedEventTypePresetID = settings.SelectedEventTypePreset;
                eventTypePresetVM.ChangeSelectedPreset_ExternalSource(selectedEventTypePresetID, true, false);
            }

            presetVM.ChangeSelectedPreset_ExternalSource(settings.SelectedCostsPreset, true, false);
            await SetupEventsConfig(settings.SelectedCostsPreset, forceNetworkSync);
        }

        /// <summary>
        /// Returns config unchanged when event-type presets are off. In event-type edit mode, with
        /// an edit preset chosen, the overlay uses that edit preset's id together with
        /// selectedPresetID and false. Otherwise, including edit mode without a chosen preset
        /// (which is logged), the overlay uses selectedPresetID and true.
        /// </summary>
        protected IGameConfig ApplyEventTypePreset(IGameConfig config, string selectedPresetID)
        {
            if (!isEventTypePresetEnabled)
            {
                HelperLog.LogDebug("ApplyEventTypePreset case default type");
                return config;
            }

            if (eventTypePresetVM.IsPresetInEditMode)
            {
                var selectPresetID = eventTypePresetVM.SelectedEditPreset?.ID;
                if (selectPresetID != null)
                {
                    return eventTypePresetVM.Model.ApplyEventTypePreset(config, selectedPresetID, false, selectPresetID);
                }

                HelperLog.LogWithConsole("ApplyEventTypePreset warning, unexpected null preset id in edit mode");
            }

            return eventTypePresetVM.Model.ApplyEventTypePreset(config, selectedPresetID, true);
        }

        /// <summary>
        /// Sends the whole config for this game to the server under the app's GUID. Exceptions
        /// reach the caller: SetupEventsConfig catches them and shows a network error.
        /// </summary>
        protected async Task SyncNetworkConfigs(IGameConfig localConfig)
        {
            var guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            var configsService = ServiceProvider.GetInstance().GetStreamerConfigsService();
            HelperLog.LogDebug("start set configs");
            var config = localConfig;
            await configsService.SetGameConfig(guid, gameId, config);
            HelperLog.LogDebug("end set configs");
        }

        /// <summary>
        /// First keeps only the events that the current game version allows, then applies the
        /// event-type overlay; the same config is both synced and shown.
        /// </summary>
        protected IGameConfig ValidateLocalConfigs(IGameConfig localConfig, string presetID)
        {
            var version = GameInfoProvider.GetInstance().GetCurrentGameVersionId(gameEnumId);
            localConfig = ServiceProvider.GetInstance().GetEventVersionService().GetEnabledEvents(gameId, version, localConfig);
            localConfig = ApplyEventTypePreset(localConfig, presetID);
            return localConfig;
        }

        private void ClearEventCategories()
        {
            EventsCategories.Clear();
        }

        /// <summary>
        /// Each of these three helpers logs the problem and shows a localized error through
        /// ErrorVM; any failure while reporting is only logged, so calling one from a catch block
        /// does not throw.
        /// </summary>
        private void ShowLoadingPresetError(string presetID, string sourceFuncName)
        {
            try
            {
                HelperLog.LogWithConsole($"{sourceFuncName}->ShowLoadingPresetError warning: can't find {presetID} preset or the task canceled.");
                var errorMessage = Lang.Instance.LoadingDefaultPresetError.TransWithDiscordURL();
                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM.GenerateError(errorMessage);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{sourceFuncName}->ShowLoadingPresetError error: {e}");
            }
        }

        private void ShowNetworkPresetError(string presetID, string sourceFuncName)
        {
            try
            {
                HelperLog.LogWithConsole($"{sourceFuncName}->ShowNetworkPresetError warning: can't process {presetID} preset or the task canceled.");
                var errorMessage = Lang.Instance.PresetNetworkError.TransWithDiscordURL();
                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM.GenerateError(errorMessage);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{sourceFuncName}->ShowNetworkPresetError error: {e}");
            }
        }

        private void ShowUnexpectedPresetError(string presetID, string sourceFuncName)
        {
            try
            {
                HelperLog.LogWithConsole($"{sourceFuncName}->ShowUnexpectedPresetError warning: can't process {presetID} preset or the task canceled.");
                var errorMessage = Lang.Instance.PresetUnexpectedError.TransWithDiscordURL();
                AppSettingsProvider.GetInstance().ComplexVM.ErrorVM.GenerateError(errorMessage);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"{sourceFuncName}->ShowUnexpectedPresetError error: {e}");
            }
        }

        /// <summary>
        /// Loads and shows the given cost preset. A missing or empty config makes the selector fall
        /// back to "average" and returns without rebuilding here; if "average" itself is empty, the
        /// loading error is shown. A failed network push shows the network error, but the rebuild
        /// still goes ahead. Any other exception shows the unexpected error and clears the list
        /// under the semaphore, and that clear is awaited.
        /// </summary>
        private async Task SetupEventsConfig(string presetID, bool forceNetworkSync)
        {
            try
            {
                var config = GetPresetConfig(presetID);
                if (config == null || config.GetCategories().Length == 0)
                {
                    // For example, a custom preset whose file has no categories is swapped for
                    // "average" instead of showing an empty list.
                    if (presetID != "average")
                    {
                        HelperLog.LogWithConsole($"GameEventsVM->SetupEventsConfig->{gameId} warning: preset {presetID} is invalid, try to use 'average' one.");
                        await Dispatcher.InvokeAsync(() =>
                        {
                            presetVM.ChangeSelectedPreset_ExternalSource("average", true, true);
                        });
                        return;
                    }

                    ShowLoadingPresetError("average", "SetupEventsConfig");
                    return;
                }

                config = ValidateLocalConfigs(config, presetID);
                if (forceNetworkSync)
                {
                    try
                    {
                        await SyncNetworkConfigs(config);
                        HelperLog.LogWithConsole($"GameEventsVM->SetupEventsConfig->{gameId} mid='{gameInfo.GetSelectedModeId()}' sync config ends");
                    }
                    catch (Exception e)
                    {
                        HelperLog.LogWithConsole($"GameEventsVM->SetupEventsConfig->{gameId} mid='{gameInfo.GetSelectedModeId()}' network error: {e}");
                        ShowNetworkPresetError(presetID, "SetupEventsConfig");
                    }
                }

                SetCostsFromConfig(config, true);
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->SetupEventsConfig->{gameId} mid='{gameInfo.GetSelectedModeId()}' unexpected error: {e}");
                ShowUnexpectedPresetError(presetID, "SetupEventsConfig");
                await await Dispatcher.InvokeAsync(async () =>
                {
                    await eventsCreatingAsyncLocker.WaitAsync();
                    try
                    {
                        ClearEventCategories();
                    }
                    finally
                    {
                        eventsCreatingAsyncLocker.Release();
                    }
                });
            }
        }

        /// <summary>
        /// Maps a preset id to its config, or to null for a null or empty id. The named built-ins
        /// use their own service getters and any other id is read as a custom preset. "test" gives
        /// the test preset built from the debug test cost only when debug costs are shown;
        /// otherwise it is read as a custom preset of that name.
        /// </summary>
        private IGameConfig GetPresetConfig(string presetID)
        {
            if (string.IsNullOrEmpty(presetID))
            {
                return null;
            }

            var presetService = ServiceProvider.GetInstance().GetCostsPresetService();
            switch (presetID)
            {
                case "low":
                    return presetService.GetGameLowPreset(gameId, gameInfo.GetSelectedModeId());
                case "normal":
                    return presetService.GetGameNormalPreset(gameId, gameInfo.GetSelectedModeId());
                case "average":
                    return presetService.GetGameAveragePreset(gameId, gameInfo.GetSelectedModeId());
                case "high":
                    return presetService.GetGameHighPreset(gameId, gameInfo.GetSelectedModeId());
                case "test":
                {
                    var debugSettings = DebugSettingsFactory.GetSettings();
                    var cost = debugSettings.UseTestServer ? AvailableEventCost.TestCostForTestExtension : AvailableEventCost.TestCostForMainExtension;
                    if (!debugSettings.ShowDebugCosts)
                    {
                        return presetService.GetGameCustomPreset(gameId, gameInfo.GetSelectedModeId(), presetID);
                    }

                    return presetService.GetGameTestPreset(gameId, gameInfo.GetSelectedModeId(), cost);
                }
                default:
                    return presetService.GetGameCustomPreset(gameId, gameInfo.GetSelectedModeId(), presetID);
            }
        }

        /// <summary>
        /// Вызывается при нажатии на вкладку "Настройки событий".
        /// </summary>
        public void OnMenuSelected()
        {
            // Errors from either selector are logged so that the reload and the points view model
            // below still run.
            try
            {
                presetVM.OnMenuSelected();
                if (isEventTypePresetEnabled)
                {
                    eventTypePresetVM.OnMenuSelected();
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"GameEventsVM->OnMenuSelected->PresetVM->{gameId} mid='{gameInfo.GetSelectedModeId()}' error: {e}");
            }

            if (isFirstLoading)
            {
                isFirstLoading = false;
            }
            else
            {
                // Reloads the selected cost preset with both external events, and pushes to the
                // server only when a session is running; errors go to HelperLog.LogWithConsole.
                Dispatcher.InvokeAsync(async () =>
                {
                    var presetID = presetVM.ActualSelectedPreset?.ID;
                    var isStarted = ServiceProvider.GetInstance().GetGameSessionService().IsSessionStarted;
                    await UpdateSelectedPresetEvents(presetID, true, true, isStarted).FireAndForgetSafeAsync(HelperLog.LogWithConsole);
                });
            }
            
            // The points view model is told on every call, including the first.
            twPointsVM.OnMenuSelected();
        }

        /// <summary>
        /// Reloads the events of presetID and notifies outside listeners. When the user is not
        /// authorized, it only hides the loading and settings views. Otherwise it drops buffered
        /// cost edits, shows loading, and awaits SetupEventsConfig. Because that method only queues
        /// the rebuild, the settings view becomes visible while rows are still being added. It then
        /// sends "cost_preset_list" and, if asked, "change_cost" with the game and preset ids.
        /// </summary>
        private async Task UpdateSelectedPresetEvents(string presetID, bool firePresetListGameEvent, bool fireChangePresetEvent, bool forceNetworkSync)
        {
            if (!AppSettingsProvider.GetInstance().ComplexVM.ComplexAuthorizeVM.IsAuthorized)
            {
                ShowLoading = false;
                IsSettingsShown = false;
                return;
            }

            editModeChanges.Clear();
            ShowLoading = true;
            IsSettingsShown = false;

            try
            {
                await SetupEventsConfig(presetID, forceNetworkSync);
            }
            catch (Exception e)
            {
                var debugMessage = $"GameEventsVM->UpdateSelectedPresetEvents->{gameId} mid='{gameInfo.GetSelectedModeId()}'";
                HelperLog.LogWithConsole($"{debugMessage} error: {e}");
                ShowLoadingPresetError(presetID, debugMessage);
                return;
            }

            ShowLoading = false;
            IsSettingsShown = true;

            var external = ServiceProvider.GetInstance().GetExternalEventsService();
            if (firePresetListGameEvent)
            {
                external.SendExternalEvent("cost_preset_list", new Service.ExternalEvents.Data.CostPresetListActiveGame());
            }

            if (fireChangePresetEvent)
            {
                var selectedEventData = new Service.ExternalEvents.Data.ChangeCostPreset.CostData
                {
                    gameId = gameId,
                    presetId = presetID
                };
                external.SendExternalEvent("change_cost", new Service.ExternalEvents.Data.ChangeCostPreset(selectedEventData));
            }
        }

        /// <summary>
        /// Stops any rebuild in progress and empties the list; the points and TikTok commands and
        /// OnMenuUnselected all call it.
        /// </summary>
        private void OnTwitchBlockUnselected()
        {
            HelperLog.LogConsole($"OnTwitchBlockUnselected->{gameId} mid='{gameInfo.GetSelectedModeId()}'");
            CancelEventsCreatingTokenSource();
            ClearEventCategories();
        }

        /// <summary>
        /// Any exception thrown by Cancel is logged instead of passed on, so tab switches always
        /// carry on to clear the list.
        /// </summary>
        private void CancelEventsCreatingTokenSource() 
        {
            try
            {
                eventsCreatingTokenSource?.Cancel();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"CancelEventsCreatingTokenSource error: {e}");
            }
        }

        /// <summary>
        /// Вызывается при переключении с вкладки "Настройки событий" на другую
        /// </summary>
        public void OnMenuUnselected()
        {
            // Does the same teardown as switching to the points or TikTok block: any rebuild in
            // progress is cancelled and the list is emptied.
            OnTwitchBlockUnselected();
        }
    }
}
