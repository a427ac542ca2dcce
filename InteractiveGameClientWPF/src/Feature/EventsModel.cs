/*
 * Receives game events, maps channel-points rewards to concrete event ids, and forwards each event
 * to the game's event sender. TriggerEvent is the main path: it resolves the game, optionally maps
 * a points reward through InitPointEvent and GetRandomEvent, sets the display name, truncates the
 * user name, queues the event for GetNextEventsBlock, notifies external listeners and stats,
 * queues an alert, then calls ActivateEvent and finally onEventTriggered. The buffer and its index
 * counter are shared with GetNextEventsBlock and guarded by one semaphore. RepeatEvent and
 * RepeatLastEvent go straight to ActivateEvent and skip the buffer, stats and alerts.
 */
using System;
using HelperIO;
using System.Collections.Generic;
using InteractiveGameClientWPF.Service;
using System.Diagnostics;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.HelperUI;
using System.Linq;
using System.Threading.Tasks;
using InteractiveGameClientWPF.Utility;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using InteractiveGameClientWPF.Service.ChannelPoints;
using InteractiveGameClientWPF.Service.SMM;
using System.Threading;
using static InteractiveGameClientWPF.Service.GameInfoProvider;
using InteractiveGameClientWPF.Feature.EventSender.Data;
using EventsIO.Interfaces;

namespace InteractiveGameClientWPF.Feature
{
    public class EventsModel : ITriggerEvent
    {
        public EventData LatestEventData { get; protected set; }

        /// <summary>
        /// FIFO of events waiting for GetNextEventsBlock; Queue is not thread-safe, so every access
        /// goes through bufferAsyncLocker.
        /// </summary>
        private readonly Queue<IndexedEventData> eventsBuffer = new Queue<IndexedEventData>();
        /// <summary>
        /// Async lock with initial and maximum count 1, so AddEventToBuffer and GetNextEventsBlock
        /// never touch the queue at the same time and waiting does not block a thread.
        /// </summary>
        private readonly SemaphoreSlim bufferAsyncLocker = new SemaphoreSlim(1, 1);
        private readonly Action<string> errUI;
        private readonly Func<Task> onEventTriggered;
        private readonly Random random = new Random(RandomUtility.GenerateSeed());

        /// <summary>
        /// Last index handed out; it is pre-incremented in AddEventToBuffer, so the first buffered
        /// event gets index 1 and later ones follow in enqueue order.
        /// </summary>
        private int currentItemIndex = 0;
        /// <summary>
        /// Shared by every schedule_i filter that GenerateChannelPointsEventFilter builds, so the
        /// event type preset is loaded from settings only on the first filter call in this model's
        /// lifetime.
        /// </summary>
        private bool isFirstLoad = true;

        public EventsModel(Action<string> errUI, Func<Task> onEventTriggered)
        {
            HelperLog.LogConsole("EventsListModel");

            Trace.Assert(errUI != null, "Events model, wrong UI callback initialization");
            Trace.Assert(onEventTriggered != null, "Events model, wrong event callback initialization");

            this.errUI = errUI;
            this.onEventTriggered = onEventTriggered;

            // Events from the integration source come in with needInitCustom true, so their
            // channel-points events go through InitPointEvent.
            ServiceProvider.GetInstance().GetIntegrationEventSource().LateInit((data) => TriggerEvent(data, true));
        }

        /// <summary>
        /// Null data, missing game info or a dropped points event make the method return at once,
        /// and then onEventTriggered is not called. Any other exception in the main block is logged
        /// and reported through errUI, after which onEventTriggered still runs.
        /// </summary>
        public async Task TriggerEvent(EventData data, bool needInitCustom)
        {
            try
            {
                if (data == null)
                {
                    HelperLog.LogWithConsole("null data");
                    return;
                }

                HelperLog.LogWithConsole(string.Format("EventsModel->TriggerEvent {0}", data));

                if (Enum.TryParse(data.GameName, true, out GameNames gameName))
                {
                    var gameInfo = AppSettingsProvider.GetInstance().CommonInfo.GetGameInfo(gameName);
                    if (gameInfo == null)
                    {
                        HelperLog.LogWithConsole(string.Format("EventsModel->TriggerEvent can't find game {0}", gameName));
                        return;
                    }

                    if (data.EventCurrency == "channel_points")
                    {
                        // When needInitCustom is false, a channel-points event keeps its EventId
                        // and ExtraInfo as they came in.
                        if (needInitCustom)
                        {
                            data.ExtraInfo = "";
                            // A true result means no points feature accepted the reward, so the
                            // event is dropped here; on false, data.EventId may now hold a
                            // different, concrete event id.
                            if (await InitPointEvent(gameInfo, data))
                            {
                                HelperLog.LogWithConsole(data.EventId + " is disabled");
                                return;
                            }
                        }
                    }

                    // Looked up after the points mapping, so the display name matches the final
                    // EventId; the result is upper-cased.
                    data.EventName = Lang.Instance.SafeGetGameEvent(data.EventId, data.GameName, Tools.Error).ToUpper();
                    // Caps the name at 24 characters before it is buffered, sent out and alerted.
                    data.Username = StringExtension.SafeTruncate(data.Username, 24);
                    await AddEventToBuffer(data);
                    SendInfoToExternalAPI(data?.ShallowCopy());

                    // Test and repeated events are kept out of the SMM reports; free events are
                    // reported without a cost, paid ones with data.Cost.
                    if (!data.IsTestEvent && !data.IsRepeatEvent)
                    {
                        var modVersionId = gameInfo.GetCommonGameSettings().SelectedModVersion;
                        if (data.IsFreeEvent)
                            ServiceSMM.SendFirstFreeEventGot(gameName, modVersionId, data.EventId, data.EventCurrency);
                        else
                            ServiceSMM.SendFirstPaymentEventGot(gameName, modVersionId, data.EventId, data.Cost, data.EventCurrency);
                    }

                    // Alert failures are caught separately, so the event still reaches
                    // ActivateEvent.
                    try
                    {
                        AlertManager.Instance?.AddAlertToQueue(data, gameInfo);
                    }
                    catch (Exception exc)
                    {
                        HelperLog.LogWithConsole(string.Format("EventsModel->TriggerEvent alert error: {0}", exc));
                        errUI?.Invoke(Lang.Instance.TriggerAlertError.Trans);
                    }
                }
                else
                {
                    // An unparsed game name does not return here: ValidateUsername gets the enum's
                    // default value, and ActivateEvent parses the name again and logs its own
                    // failure.
                    HelperLog.LogWithConsole("EventsModel->TriggerEvent error: can't find game " + data.GameName);
                }

                // Validation happens only now, after buffering, reporting and alerting, right
                // before the data goes to the game sender.
                data.Username = ValidateUsername(gameName, data.Username);
                await ActivateEvent(data);
            }
            catch (Exception exc)
            {
                HelperLog.LogWithConsole(string.Format("EventsModel->TriggerEvent error: {0}", exc));
                errUI?.Invoke(Lang.Instance.RunEventError.Trans);
            }

            try
            {
                await onEventTriggered();
            }
            catch (Exception exc)
            {
                HelperLog.LogWithConsole(string.Format("EventsModel->TriggerEvent onEventTriggered error: {0}", exc));
            }
        }

        /// <summary>
        /// Chooses the English-only validator by comparing the enum's name text with schedule_i and
        /// outpost_infection; every other game uses the general validator.
        /// </summary>
        private string ValidateUsername(GameNames game, string username)
        {
            if (game.ToString() == "schedule_i" || game.ToString() == "outpost_infection")
            {
                return StringValidator.ValidateUsernameOnlyEnglish(username);
            }

            return StringValidator.ValidateUsername(username);
        }

        private void SendInfoToExternalAPI(EventData eventData)
        {
            ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent("event_triggered", new EventTriggered(eventData));
        }

        /// <summary>
        /// Enqueues a ShallowCopy of data with the next index while holding the lock; null data is
        /// ignored, and the lock is released in finally even on error, so GetNextEventsBlock cannot
        /// stall.
        /// </summary>
        private async Task AddEventToBuffer(EventData data)
        {
            await bufferAsyncLocker.WaitAsync();

            try
            {
                if (data == null)
                {
                    return;
                }

                var cData = data.ShallowCopy();
                eventsBuffer.Enqueue(new IndexedEventData() { EventData = cData, Index = ++currentItemIndex });
            }
            catch (Exception exc)
            {
                HelperLog.LogWithConsole(string.Format("EventsModel->AddEventToBuffer error: {0}", exc));
            }
            finally
            {
                bufferAsyncLocker.Release();
            }
        }

        /// <summary>
        /// Removes up to blockSize events in arrival order. It returns null, not an empty list,
        /// when the buffer is empty or blockSize is zero or negative. Example: with 5 queued and
        /// blockSize 3, it returns the three oldest and leaves 2 in the queue.
        /// </summary>
        public async Task<List<IndexedEventData>> GetNextEventsBlock(int blockSize)
        {
            await bufferAsyncLocker.WaitAsync();

            try
            {
                if (eventsBuffer.Count == 0 || blockSize <= 0)
                {
                    return null;
                }

                var res = new List<IndexedEventData>(blockSize);
                for (int i = 0; i < blockSize && eventsBuffer.Count > 0; i++)
                {
                    res.Add(eventsBuffer.Dequeue());
                }

                return res;
            }
            finally
            {
                bufferAsyncLocker.Release();
            }
        }

        /// <summary>
        /// Asks the event version service whether eventID is enabled for the game's current version
        /// id.
        /// </summary>
        private bool IsEventVersionEnabled(IGameInfo gameInfo, string eventID)
        {
            var versionID = GameInfoProvider.GetInstance().GetCurrentGameVersionId(gameInfo.NameEnum);
            return ServiceProvider.GetInstance().GetEventVersionService().IsEnabledEvent(gameInfo.GameID, versionID, eventID);
        }

        /// <summary>
        /// Builds a predicate over (event id, bits cost) pairs that returns true for an event that
        /// is switched off or costs more than upperThreshold; an upperThreshold of zero or less
        /// skips the cost test. For schedule_i it also checks the event type model's setting for
        /// each event.
        /// </summary>
        private Func<KeyValuePair<string, int>, bool> GenerateChannelPointsEventFilter(IGameInfo gameInfo, int upperThreshold)
        {
            if (gameInfo.GameID == "schedule_i")
            {
                return item =>
                {
                    var isEnabled = true;
                    var eventTypeModel = GetInstance().GetEventTypeModel(gameInfo.NameEnum);
                    if (eventTypeModel != null)
                    {
                        // Loads the saved preset once, on the first call of any schedule_i filter,
                        // before the model is asked about events.
                        if (isFirstLoad)
                        {
                            isFirstLoad = false;
                            eventTypeModel.LoadPresetFromSettings();
                        }
                        isEnabled = eventTypeModel.IsEventEnabled(item.Key);
                    }
                    isEnabled &= IsEventVersionEnabled(gameInfo, item.Key);

                    if (upperThreshold > 0)
                    {
                        return !isEnabled || item.Value > upperThreshold;
                    }
                    else
                    {
                        return !isEnabled;
                    }
                };
            }
            else
            {
                if (upperThreshold > 0)
                {
                    return item => (item.Value > upperThreshold) || !IsEventVersionEnabled(gameInfo, item.Key);
                }
                else
                {
                    return item => !IsEventVersionEnabled(gameInfo, item.Key);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for an empty category or when no category events remain after
        /// filtering; InitPointEvent treats that as an error.
        /// </summary>
        private string GetRandomEvent(IGameInfo gameInfo, string category, int upperThreshold, bool isRandomByBitsCost)
        {
            if (string.IsNullOrEmpty(category))
            {
                return "";
            }

            var filter = GenerateChannelPointsEventFilter(gameInfo, upperThreshold);

            var events = gameInfo.GetBitsEventItems(category, false, filter);
            if (events.Length == 0)
            {
                return "";
            }

            if (events.Length == 1)
            {
                return events[0].Key;
            }

            // Weighted pick that favours cheaper events. Each weight is maxCost minus the event's
            // cost, and maxCost is one above the highest cost, so every weight is at least 1.
            // Example: costs 100 and 300 give maxCost 301, weights 201 and 1, sum 202; random
            // values 0 to 200 pick the first event and 201 picks the second.
            if (isRandomByBitsCost)
            {
                var maxCost = events.Max(item => item.Value) + 1;
                var sumCost = events.Select(item => maxCost - item.Value).Sum();
                var randValue = random.Next(sumCost);

                int curValue = 0;
                for (int i = 0; i < events.Length; i++)
                {
                    curValue += maxCost - events[i].Value;
                    if (randValue < curValue)
                    {
                        return events[i].Key;
                    }
                }
            }

            // Uniform pick when cost weighting is off.
            return events[random.Next(events.Length)].Key;
        }

        /// <summary>
        /// Matches a reward entry whose EventID equals the incoming EventId and which is enabled; a
        /// null EventId or a null reward never matches.
        /// </summary>
        private Func<KeyValuePair<string, CustomReward>, bool> GenerateIsPointEventReward(EventData data)
        {
            return item => (data.EventId != null) && (item.Value != null) && (item.Value.EventID == data.EventId) && (item.Value.IsEnabled);
        }

        /// <summary>
        /// Returns true when the event should be dropped. Random rewards are checked first: a match
        /// replaces EventId, which held a category, with a random event from that category and ends
        /// the search. Custom rewards are tried only when there is no random match, and a custom
        /// match keeps its own EventID. No enabled feature, or no match at all, also returns true.
        /// </summary>
        private async Task<bool> InitPointEvent(IGameInfo gameInfo, EventData data)
        {
            var serviceProvider = ServiceProvider.GetInstance();
            var versionID = gameInfo.GetCommonGameSettings().SelectedModVersion;
            PointsGameConfig pointsConfig = await serviceProvider.GetChannelPointsService().GetOrLoadGameConfig(gameInfo.NameEnum, versionID);
            if (!pointsConfig.IsAnyPointFeatureEnabled)
            {
                return true;
            }

            var isPointEventReward = GenerateIsPointEventReward(data);

            if (pointsConfig.IsRandomPointEventsEnabled)
            {
                var eventItemReward = pointsConfig.RandomEvents.FirstOrDefault(isPointEventReward);
                // FirstOrDefault on KeyValuePair gives a pair with a null Value when nothing
                // matches, hence this check.
                if (eventItemReward.Value != null)
                {
                    var category = data.EventId;
                    data.EventId = GetRandomEvent(gameInfo, category, eventItemReward.Value.BitsUpperThreshold, eventItemReward.Value.IsEnabledRandomByBitsCost);
                    // An empty result means the category had no eligible event after filtering, so
                    // the event is dropped and an error is shown in the UI.
                    if (string.IsNullOrEmpty(data.EventId))
                    {
                        var info = $"Info: threshold {eventItemReward.Value.BitsUpperThreshold}, {eventItemReward.Value.IsEnabledRandomByBitsCost}";
                        HelperLog.LogWithConsole("InitPointEvent->GetRandomEvent: category " + category + " is empty or event is null. " + info);
                        errUI?.Invoke(Lang.Instance.RandomPointEventsEmptyCategoryError.Trans);
                        return true;
                    }

                    return false;
                }
                else
                {
                    HelperLog.LogWithConsole("GetRandomEvent: reward is null for EventId " + data.EventId);
                }
            }

            if (pointsConfig.IsCustomPointEventsEnabled)
            {
                var customReward = pointsConfig.CustomEvents.FirstOrDefault(isPointEventReward);
                if (customReward.Value != null)
                {
                    data.EventId = customReward.Value.EventID;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the thread pool and sets LatestEventData before the null check. It fills the
        /// game's events generator, calls StartSender(false) when the sender implements
        /// ISenderStarter, then sends the raw fields together with the generated payload.
        /// Exceptions are only logged, so callers never see them.
        /// </summary>
        private async Task ActivateEvent(EventData data)
        {
            await Task.Run(() =>
            {
                try
                {
                    LatestEventData = data;
                    if (data == null)
                    {
                        HelperLog.LogWithConsole("ActivateEvent data null");
                        return;
                    }

                    HelperLog.LogWithConsole(string.Format("ActivateEvent {0}", data));

                    if (Enum.TryParse(data.GameName, true, out GameNames gameName))
                    {
                        var gameInfo = AppSettingsProvider.GetInstance().CommonInfo.GetGameInfo(gameName);
                        if (gameInfo == null)
                        {
                            HelperLog.LogWithConsole(string.Format("ActivateEvent can't find game {0}", gameName));
                            return;
                        }

                        var eventGenerator = gameInfo.GetEventsGenerator();
                        eventGenerator.SetUsername(data.Username);
                        eventGenerator.SetEventID(data.EventId);
                        eventGenerator.SetCost(data.Cost.ToString());
                        eventGenerator.SetLang(Lang.Instance.CurrentLangJsonKey);
                        eventGenerator.SetExtraInfo(data.ExtraInfo);

                        var pipeSender = gameInfo.GetEventSender();
                        if (pipeSender is ISenderStarter senderStarter)
                        {
                            senderStarter.StartSender(false);
                        }

                        var sendData = new RawEventData() { eventId = data.EventId, username = data.Username, cost = data.Cost };
                        pipeSender.SendEvent(sendData, eventGenerator.Generate(), gameInfo);
                    }
                    else
                    {
                        HelperLog.LogWithConsole("ActivateEvent can't find name in enum");
                    }
                }
                catch (Exception exc)
                {
                    HelperLog.LogWithConsole(string.Format("ActivateEvent error: {0}", exc));
                }
            });
        }

        /// <summary>
        /// Passes data straight to ActivateEvent, skipping points mapping, buffering, stats, alerts
        /// and onEventTriggered.
        /// </summary>
        public async Task RepeatEvent(EventData data)
        {
            HelperLog.LogConsole(string.Format("RepeatEvent {0}", data));

            await ActivateEvent(data);
        }

        /// <summary>
        /// Marks a ShallowCopy of the latest activated event as a repeat before sending it again.
        /// </summary>
        public async Task RepeatLastEvent()
        {
            HelperLog.LogWithConsole("RepeatLastEvent");

            var data = LatestEventData.ShallowCopy();
            data.IsRepeatEvent = true;
            await RepeatEvent(data);
        }
    }
}
