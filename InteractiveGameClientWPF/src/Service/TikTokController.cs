/*
 * Connects to a live stream chat by username through TikTokLiveClient on a dedicated background
 * thread. It turns incoming gifts, likes, follows, shares, joins and subscriptions into queued
 * TikTokMessage entries, which the game collects by polling GetEvents. GetEvents drains that queue
 * under asyncLocker and matches each message against the game's configured custom triggers, and
 * against random triggers for subscribers, producing one EventNetData per matched event ID.
 * StartListenChat must run first: it resets the counters and creates the cancellation sources that
 * StopListenChat and the socket-thread error path later cancel. Connection failures and
 * disconnects go through a bounded reconnect path. Counts are buffered into stats, which are sent
 * after five minutes or when listening stops.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using TikTokLive;
using TikTokLive.Errors;
using TikTokLive.Events;
using TikTokLive.Proto;
using WebcastGiftMessage = TikTokLive.Proto.WebcastGiftMessage;

namespace InteractiveGameClientWPF.Service
{
    public class TikTokController
    {
        /// <summary>
        /// Stamped as PlatformEmitter on every event that GetEvents builds.
        /// </summary>
        public const string PLATFORM_ID = "tt";

        protected Thread serverThread;

        /// <summary>
        /// Its token is passed to RunAsync on the socket thread. StartListenChat cancels and
        /// replaces it, and StopListenChat cancels it and sets it to null.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Counts GetEvents calls that get past the session check, and decides when the
        /// subscription state is re-queried instead of read from cache.
        /// </summary>
        private int checkActualSubCount = 0;
        /// <summary>
        /// Client from the most recent InitSocketThreadTask. StopListenChat stops it and sets this
        /// to null, so later stop calls return early.
        /// </summary>
        private TikTokLiveClient lastUsedClient;

        /// <summary>
        /// Single-slot semaphore that serializes start, stop, swaps of messages and updates of
        /// fetchedMessageCount. Async methods take it with WaitAsync, while AddTikTokMessage blocks
        /// on it with Wait because it runs inside synchronous client callbacks.
        /// </summary>
        private readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);
        private List<TikTokMessage> messages = new List<TikTokMessage>();
        /// <summary>
        /// Running total per message key (see GetKey). StartListenChat does not clear it, so totals
        /// carry across reconnects.
        /// </summary>
        private readonly Dictionary<string, int> fetchedMessageCount = new Dictionary<string, int>();

        private readonly Action<string> errUI;
        /// <summary>
        /// Set by WS_OnConnected and cleared on disconnect, live end or a socket error;
        /// WaitConnection polls it.
        /// </summary>
        private bool isConnected = false;
        
        /// <summary>
        /// Set on failure paths so that WaitConnection returns false instead of waiting for a
        /// connection that will not come.
        /// </summary>
        private bool cancelWaitingConnection = false;

        /// <summary>
        /// Likes gathered since the last flush into stats; WS_OnLike flushes them once 50 or more
        /// have accumulated.
        /// </summary>
        private int likeCount = 0;
        /// <summary>
        /// True after StartListenChat and false after StopListenChat or a live end.
        /// WS_OnDisconnected reconnects only while it is true.
        /// </summary>
        private bool reconnetOnDisconnect = false;
        /// <summary>
        /// Reconnects allowed for WebSocket or device-blocked errors in InitSocketThreadTask.
        /// generalReconnectLimit below is the separate budget for WS_OnDisconnected. Both are reset
        /// only by a fresh, non-reconnect StartListenChat.
        /// </summary>
        private int reconnectLimit = 0;
        private int generalReconnectLimit = 0;
        private string lastUsedUsername;

        /// <summary>
        /// Time the viewer count was last forwarded, used by WS_OnRoomUpdate to throttle updates.
        /// </summary>
        private DateTime lastViewersUpdateTime = DateTime.Now;

        public TikTokController(Action<string> errUI)
        {
            this.errUI = errUI;
        }

        /// <summary>
        /// Returns null without draining the queue while no session is started, so messages keep
        /// accumulating until a session begins.
        /// </summary>
        public async Task<GetEventsAnswer> GetEvents(string guid)
        {
            IGameSession session = ServiceProvider.GetInstance().GetGameSessionService();

            if (!session.IsSessionStarted)
            {
                return null;
            }

            // Swaps in a fresh list, so socket callbacks keep appending to it while this batch is
            // matched outside the lock.
            await asyncLocker.WaitAsync();
            List<TikTokMessage> readMessages;
            try
            {
                readMessages = messages;
                messages = new List<TikTokMessage>();
            }
            finally
            {
                asyncLocker.Release();
            }

            if (readMessages == null)
            {
                return null;
            }

            bool isSub = ServiceProvider.GetInstance().GetSubscriptionService().IsSubCachedValue;
            // The cached subscription flag is used except when the counter is a multiple of 100,
            // that is on the 1st, 101st, 201st call and so on. Because StartListenChat resets the
            // counter to 0, the first poll after each start re-queries subscription.
            if (checkActualSubCount % 100 == 0)
            {
                isSub = await ServiceProvider.GetInstance().GetSubscriptionService().IsSubscribed(guid, false, true);
            }

            checkActualSubCount++;

            List<EventNetData> res = new List<EventNetData>();
            string gameID = session.CurrentSessionGame.ToString();

            TikTokConfigModel config = GameInfoProvider.GetInstance().GetTikTokConfigModel(session.CurrentSessionGame, false);
            IGameInfo gameInfo = GameInfoProvider.GetInstance().GetGameInfo(session.CurrentSessionGame);

            // A message with no matched IDs is skipped. One message can yield several events, from
            // custom and random triggers together.
            foreach (var msg in readMessages)
            {
                HelperLog.LogDebugWithConsole("TikTokController debug msg: " + msg.GetKey() + " from " + msg.username);
                var eventIDs = await GetEventIDs(msg, config, gameInfo, isSub);

                if (eventIDs == null)
                {
                    HelperLog.LogDebugWithConsole("TikTokController not found an event, skip");
                    continue;
                }

                var name = msg.username;
                var cost = msg.cost;

                foreach (string eventID in eventIDs)
                {
                    HelperLog.LogDebugWithConsole("TikTokController add event: " + eventID);

                    // Username goes through UTF-8 conversion and UsernameNotFiltered keeps the raw
                    // name. For all_likes both become "Viewers", because those messages carry an
                    // empty username.
                    res.Add(new EventNetData
                    {
                        EventID = eventID,
                        GameName = gameID,
                        Username = ValidateUsernameByTriggerType(msg.triggerType, Tools.ConvertToValidUTF8(name)),
                        UsernameNotFiltered = ValidateUsernameByTriggerType(msg.triggerType, name),
                        EventCurrency = TriggerTypeToHistoryCurrency(msg.triggerType),
                        PlatformEmitter = PLATFORM_ID,
                        Cost = cost,
                        IsTikTokEvent = true
                    });
                }
            }

            return new GetEventsAnswer() { Events = res.ToArray() };
        }

        /// <summary>
        /// Maps a trigger type to the currency label used for history. Only all_likes is renamed;
        /// every other type passes through unchanged.
        /// </summary>
        public static string TriggerTypeToHistoryCurrency(string type)
        {
            if (type == "all_likes")
            {
                return "global likes";
            }

            return type;
        }

        public static string ValidateUsernameByTriggerType(string type, string username)
        {
            if (type == "all_likes")
            {
                return "Viewers";
            }

            return username;
        }

        /// <summary>
        /// Falls back to a limit of 5 when the game has no TikTok config model.
        /// </summary>
        private int GetCustomEventsLimit(GameNames name, bool isSub)
        {
            var model = GameInfoProvider.GetInstance().GetTikTokConfigModel(name, true);

            if (model == null)
            {
                return 5;
            }

            return model.GetCustomEventsLimit(isSub);
        }

        /// <summary>
        /// Loads a copy of the custom triggers, capped at the tier's limit and filtered to those
        /// that CanBeTriggered for this game, then checks each one against the message.
        /// </summary>
        private async Task<IEnumerable<string>> GetEventIDs(TikTokMessage msg, TikTokConfigModel config, IGameInfo gameInfo, bool isSub)
        {
            List<string> targetEvents = new List<string>();
            int limit = GetCustomEventsLimit(gameInfo.NameEnum, isSub);
            var triggers = await config.GetCustomEventsTriggersCopyAsync(
                    itemsLimit: limit, 
                    filter: s => s.CanBeTriggered(gameInfo));

            List<TikTokTriggerSource> finalTriggersToCallEvent = new List<TikTokTriggerSource>();

            foreach (var trigger in triggers)
            {
                // Each trigger has its own try block, so a trigger that throws is logged and the
                // remaining triggers are still checked.
                try
                {
                    if (!trigger.NeedTrigger(msg, gameInfo))
                    {
                        continue;
                    }

                    finalTriggersToCallEvent.Add(trigger);
                    // The cooldown is updated only for triggers that matched, keyed by the
                    // sender's username.
                    trigger.UpdateCooldown(msg.username);

                    if (DebugSettingsFactory.IsDebug && msg.triggerType == "like")
                    {
                        HelperLog.LogDebug($"GetEventIDs like event created for key {msg.GetKey()}, count {msg.triggerCountAtCreation}");
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokController->GetEventIDs check triggers error: {ex}");
                }
            }

            if (finalTriggersToCallEvent.Count == 0)
            {
                // Goes through EventsLimitedLogInfo, so only the first few of these warnings per
                // start are logged.
                EventsLimitedLogInfo($"TikTokController->GetEventIDs warning: found 0 events for custom triggers count {triggers.Count}");
            }

            var customEventIds = finalTriggersToCallEvent.Select(trigger => trigger.GetTriggeredEventId(gameInfo));
            targetEvents.AddRange(customEventIds);

            // Random triggers are considered only for subscribers. If they fail, the failure is
            // logged and the custom IDs found so far are still returned.
            if (!isSub)
            {
                return targetEvents;
            }

            try
            {
                var randomEventIds = await GetRandomEventIDs(msg, config, gameInfo);
                targetEvents.AddRange(randomEventIds);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokController->GetEventIDs check random triggers error: {ex}");
            }

            return targetEvents;
        }

        /// <summary>
        /// Runs every random trigger against the message, updates the cooldown of those that match,
        /// and drops matched triggers whose event ID is null.
        /// </summary>
        private async Task<IEnumerable<string>> GetRandomEventIDs(TikTokMessage msg, TikTokConfigModel config, IGameInfo gameInfo)
        {
            var triggers = await config.GetRandomEventsTriggersCopyAsync(null);

            // This query is materialized once, so the trigger checks and cooldown updates run a
            // single time for both Any() and the caller's AddRange.
            var result = triggers.Where(currentMsg =>
            {
                try
                {
                    var needToTrigger = currentMsg.NeedTrigger(msg, gameInfo);

                    if (needToTrigger)
                    {
                        currentMsg.UpdateCooldown(msg.username);
                    }

                    return needToTrigger;
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokController->GetEventIDs check random triggers error: {ex}");
                    return false;
                }
            })
                .Select(trigger => trigger.GetTriggeredEventId(gameInfo))
                .Where(id => id != null)
                .ToList();

            if (!result.Any())
            {
                EventsLimitedLogInfo($"TikTokController->GetRandomEventIDs warning: found 0 events for random triggers count {triggers.Count}");
            }

            return result;
        }

        /// <summary>
        /// A fresh start (isReconnecting false) grants one error reconnect and three disconnect
        /// reconnects. ReconnectWebsocket passes true, so the budgets carry over and a chain of
        /// reconnects stays bounded.
        /// </summary>
        public async Task StartListenChat(string username, bool isReconnecting = false)
        {
            if (!isReconnecting)
            {
                reconnectLimit = 1;
                generalReconnectLimit = 3;
                cancelWaitingConnection = false;
            }

            // The lowercased name is kept in lastUsedUsername so that ReconnectWebsocket can
            // connect to the same stream again.
            string validatedUsername = username.ToLowerInvariant();

            lastUsedUsername = validatedUsername;

            HelperLog.LogWithConsole($"TikTokController->StartListenChat connecting to {username}, validated: {validatedUsername}");

            // Counters reset and tokens swap under the lock, so this cannot interleave with
            // StopListenChat.
            await asyncLocker.WaitAsync();
            eventsLimitedLogCount = 5;
            likeCount = 0;
            checkActualSubCount = 0;
            lastViewersUpdateTime = DateTime.Now;
            reconnetOnDisconnect = true;

            try
            {
                // The previous connection's token is cancelled first. The new token is captured in
                // a local, so replacing tokenSource later does not change what this thread
                // observes.
                Tools.SafeCancelToken(tokenSource);
                tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;

                // A dedicated thread is used because InitSocketThreadTask blocks until RunAsync
                // ends. As a background thread it does not keep the process alive.
                serverThread = new Thread(() => InitSocketThreadTask(validatedUsername, token))
                {
                    IsBackground = true
                };
                serverThread.Start();

                // StartSendStatsTask reads statsTokenSource, so a live source is created here
                // before any event can call AddStats.
                Tools.SafeCancelToken(statsTokenSource);
                statsTokenSource = new CancellationTokenSource();
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Polls every 200 ms until connected or until a failure path sets cancelWaitingConnection,
        /// then returns whether a connection was made. Only those two flags end the loop.
        /// </summary>
        public async Task<bool> WaitConnection()
        {
            int i = 12 * 5000;

            while (!isConnected && !cancelWaitingConnection)
            {
                await Task.Delay(200);
                i -= 200;
            }

            return isConnected;
        }

        /// <summary>
        /// Builds the client with a 15 s timeout, 5 retries and a 60 s stale timeout, wires all
        /// event handlers, then blocks this thread until the run ends or fails.
        /// </summary>
        private void InitSocketThreadTask(string username, CancellationToken token)
        {
            try
            {
                var client = new TikTokLiveClient(username)
                    .Timeout(TimeSpan.FromSeconds(15))
                    .MaxRetries(5)
                    .StaleTimeout(TimeSpan.FromSeconds(60));
                lastUsedClient = client;

                client.OnConnected += WS_OnConnected;
                client.OnDisconnected += WS_OnDisconnected;
                client.OnReconnecting += WS_OnReconnecting;
                client.OnLiveEnded += WS_OnLiveEnded;
                client.OnRoomUserSeq += WS_OnRoomUpdate;
                client.OnGift += WS_OnGiftMessage;
                client.OnLike += WS_OnLike;
                client.OnFollow += WS_OnFollow;
                client.OnShare += WS_OnShare;
                client.OnJoin += WS_OnJoin;
                client.OnEvent += WS_OnAnyEvent;

                // Chat messages are only forwarded to the external API when debug settings are on.
                if (DebugSettingsFactory.IsDebug)
                {
                    client.OnChat += WS_OnChatMessage;
                }

                // Wait() wraps failures in AggregateException, which is why the catch below relies
                // on IsExceptionTypeOf looking into inner exceptions.
                client.RunAsync(token).Wait();                
            }
            catch (OperationCanceledException)
            {
                HelperLog.LogWithConsole("TikTokController->InitSocketThreadTask socket is canceled");
                errUI?.Invoke(Lang.Instance.TikTokSession_IntegrationStopped.Trans);
            }
            catch (Exception ex)
            {
                // When this run's own token was cancelled, the exception is a requested stop: the
                // stopped message is shown and no second teardown runs.
                if (token.IsCancellationRequested
                    && (IsExceptionTypeOf(ex, typeof(OperationCanceledException))
                        || IsExceptionTypeOf(ex, typeof(TaskCanceledException))))
                {
                    HelperLog.LogWithConsole("TikTokController->InitSocketThreadTask socket is canceled");
                    errUI?.Invoke(Lang.Instance.TikTokSession_IntegrationStopped.Trans);
                    return;
                }

                bool forceStop = false;

                // WebSocket and device-blocked errors get a single reconnect per fresh start. Once
                // that is spent, forceStop makes an unmatched error show the stopped message
                // rather than the unexpected-error message.
                if (IsExceptionTypeOf(ex, typeof(WebSocketException))
                    || IsExceptionTypeOf(ex, typeof(DeviceBlockedException)))
                {
                    HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask exception", ex);

                    if (reconnectLimit > 0)
                    {
                        reconnectLimit--;
                        HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask force reconnect");
                        ReconnectWebsocket("InitSocketThreadTask->WebSocketException");
                        return;
                    }
                    else
                    {
                        forceStop = true;
                    }
                }

                // The first matching branch picks the message, so order matters. For example, an
                // AggregateException holding an HttpRequestException whose message contains
                // "[429]" gets the limit-reached text.
                string showMsg;

                if (IsExceptionTypeOf(ex, typeof(UserNotFoundException))
                    || IsExceptionTypeOf(ex, typeof(HostNotOnlineException)))
                {
                    HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask exception stream is not live");
                    showMsg = Lang.Instance.TikTokSession_StreamNotFoundError.Trans;
                }
                else if (IsExceptionTypeOf(ex, typeof(TikTokBlockedException)) 
                    || IsExceptionTypeOf(ex, typeof(HttpRequestException), substringMsg: "[429]"))
                {
                    HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask exception", ex);
                    showMsg = Lang.Instance.TikTokSession_API_LimitReached.TransWithDiscordURL();
                }
                else if (IsExceptionTypeOf(ex, typeof(OperationCanceledException)))
                {
                    HelperLog.LogWithConsole("TikTokController->InitSocketThreadTask socket is canceled, inner OperationCanceledException error");
                    showMsg = Lang.Instance.TikTokSession_IntegrationStopped.Trans;
                }
                else if (IsExceptionTypeOf(ex, typeof(ProtocolException))
                        || IsExceptionTypeOf(ex, typeof(AgeRestrictedException)))
                {
                    HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask exception room data is not available", ex);
                    showMsg = Lang.Instance.TikTokSession_IntegrationStopped.Trans;
                }
                else if (IsExceptionTypeOf(ex, typeof(TaskCanceledException)))
                {
                    HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask socket is canceled, inner TaskCanceledException error");
                    showMsg = Lang.Instance.TikTokSession_IntegrationStopped.Trans;
                }
                else
                {
                    HelperLog.LogWithConsole($"TikTokController->InitSocketThreadTask exception", ex);
                    showMsg = forceStop ? Lang.Instance.TikTokSession_IntegrationStopped.Trans : Lang.Instance.TikTokSession_UnexpectedStartingError.TransWithDiscordURL();
                }

                // Clearing these lets WaitConnection return false.
                isConnected = false;
                cancelWaitingConnection = true;

                // Teardown runs on the thread pool so this thread can finish. StopListenChat runs
                // first, then StopCurrentIntegration sends the stop command to the game.
                Task.Run(async () =>
                {
                    await TaskExtension.FireAndForgetSafeAsync(
                        StopListenChat("TikTokController exception happened"),
                        HelperLog.LogWithConsole, "InitSocketThreadTask");
                    StopCurrentIntegration(true, "InitSocketThreadTask");
                });

                if (showMsg != null)
                {
                    errUI?.Invoke(showMsg);
                }
            }
        }

        /// <summary>
        /// Forwards the viewer count at most once every 10 seconds and ignores negative values.
        /// SetStats overwrites rather than adds, so the latest count wins, and it does not start
        /// the send timer.
        /// </summary>
        private void WS_OnRoomUpdate(WebcastRoomUserSeqMessage e)
        {
            HelperLog.LogConsole($"WS_OnRoomUpdate {e.ViewerCount}");
            DateTime now = DateTime.Now;
            if ((now - lastViewersUpdateTime).TotalSeconds > 10
                && e.ViewerCount >= 0)
            {
                lastViewersUpdateTime = now;
                int viewers = e.ViewerCount;
                AppSettingsProvider.GetInstance().ComplexVM.DashboardVM.Model
                    .UpdateTikTokViewers(viewers);
                SetStats(StatsType.viewers_count, viewers);
            }
        }

        /// <summary>
        /// Compares exact types, so subclasses do not match. It checks the exception itself, then
        /// its direct inner exception, then each inner exception of an AggregateException.
        /// substringMsg applies only in the aggregate loop; a direct match returns true whatever
        /// the message says.
        /// </summary>
        private bool IsExceptionTypeOf(Exception ex, Type exceptionTypeToFind, 
            string substringMsg = null)
        {
            if (ex.GetType() == exceptionTypeToFind 
                || ex.InnerException?.GetType() == exceptionTypeToFind)
            {
                return true;
            }

            if (ex is AggregateException aggExc)
            {
                if (aggExc.InnerExceptions == null)
                {
                    return false;
                }

                foreach (var aggInnerExc in aggExc.InnerExceptions)
                {
                    if (aggInnerExc?.GetType() == exceptionTypeToFind)
                    {
                        if (substringMsg == null || aggInnerExc.Message.Contains(substringMsg))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns early when there is no client, then checks again inside the lock because another
        /// caller may have stopped and cleared it while this one waited.
        /// </summary>
        public async Task StopListenChat(string reasonDesc)
        {
            HelperLog.LogWithConsole("TikTokController->StopListenChat is triggered reason: " + reasonDesc);

            if (lastUsedClient == null)
            {
                return;
            }
            await asyncLocker.WaitAsync();

            // Cleared before stopping, so any disconnect handled after this point stops the
            // integration instead of reconnecting.
            reconnetOnDisconnect = false;

            try
            {
                if (lastUsedClient == null)
                {
                    return;
                }

                Tools.SafeCancelToken(tokenSource);
                tokenSource = null;

                // Cancels the pending stats timer, resets its flag and sends whatever stats are
                // buffered right away.
                Tools.SafeCancelToken(statsTokenSource);
                isSendTaskStarted = false;
                TaskExtension.FireAndForgetSafeAsync(Task.Run(SendStats), HelperLog.LogWithConsole, "");

                // StopAsync failures are only logged, and the client reference is cleared either
                // way.
                try
                {
                    await lastUsedClient.StopAsync();
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokLive StopAsync error: {ex}");
                }
                lastUsedClient = null;
                
            }
            catch (OperationCanceledException) { }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Limits "found 0 events" warnings to 5 per StartListenChat.
        /// </summary>
        private int eventsLimitedLogCount = 5;

        /// <summary>
        /// Enqueues count entries. With updateCounter, each entry is a separate copy stamped with
        /// the next running count for its key. Without it, the same instance is added count times
        /// and the counter is left untouched.
        /// </summary>
        private void AddTikTokMessage(TikTokMessage msg, int count, bool updateCounter = false)
        {
            asyncLocker.Wait();

            try
            {
                for (int i = 0; i < count; i++)
                {
                    if (updateCounter)
                    {
                        var msgCopy = msg.Copy();
                        messages.Add(msgCopy);

                        UpdateTriggerCount(msgCopy, 1);
                    }
                    else
                    {
                        messages.Add(msg);
                    }
                }
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        /// <summary>
        /// Must run under asyncLocker, as AddTikTokMessage does. Example: if key "like_" + username
        /// stands at 7, three calls stamp the copies 8, 9 and 10 and store 10.
        /// </summary>
        private void UpdateTriggerCount(TikTokMessage msg, int countToAdd)
        {
            string cacheKey = msg.GetKey();

            int count = fetchedMessageCount.ContainsKey(cacheKey)
                ? fetchedMessageCount[cacheKey] + countToAdd : countToAdd;
            fetchedMessageCount[cacheKey] = count;
            msg.triggerCountAtCreation = count;
        }

        private int logMsgCount = 0;
        private int logMsgCountV2 = 0;

        /// <summary>
        /// Logs the first 100 calls, then every tenth call from 100 to 499 (100, 110, …), then
        /// every hundredth from 500 on.
        /// </summary>
        private void LimitedLog(string msg)
        {
            int step = logMsgCount < 500 ? 10 : 100;

            if (logMsgCount < 100 || logMsgCount % step == 0)
            {
                HelperLog.LogWithConsole(msg);
            }

            logMsgCount++;
        }

        /// <summary>
        /// Same throttle as LimitedLog, but with its own counter, used for gift messages.
        /// </summary>
        private void LimitedLogV2(string msg)
        {
            int step = logMsgCountV2 < 500 ? 10 : 100;

            if (logMsgCountV2 < 100 || logMsgCountV2 % step == 0)
            {
                HelperLog.LogWithConsole(msg);
            }

            logMsgCountV2++;
        }

        private void EventsLimitedLogInfo(string s)
        {
            if (eventsLimitedLogCount > 0)
            {
                eventsLimitedLogCount--;
                HelperLog.LogWithConsole(s);
            }
        }

        private void WS_OnConnected(string roomId)
        {
            isConnected = true;
            HelperLog.LogWithConsole("TikTokController: connected to chat (room " + roomId + ")");
        }

        private void WS_OnReconnecting(ReconnectInfo info)
        {
            HelperLog.LogWithConsole($"TikTokController: reconnecting attempt {info.Attempt}/{info.MaxRetries} in {info.DelaySecs}s");
        }

        /// <summary>
        /// While reconnecting is allowed and the budget of 3 remains, each disconnect triggers a
        /// reconnect. Otherwise WaitConnection is released and the game is told to stop.
        /// </summary>
        private void WS_OnDisconnected()
        {
            isConnected = false;
            HelperLog.LogWithConsole("TikTokController: disconnected from chat");

            if (reconnetOnDisconnect && generalReconnectLimit > 0)
            {
                HelperLog.LogWithConsole("TikTokController->WS_OnDisconnected force reconnect");
                generalReconnectLimit--;
                ReconnectWebsocket("WS_OnDisconnected");
                return;
            }

            cancelWaitingConnection = true;

            StopCurrentIntegration(true, "WS_OnDisconnected");
        }

        /// <summary>
        /// Turns off reconnecting before stopping, so a disconnect that follows does not start a
        /// reconnect.
        /// </summary>
        private void WS_OnLiveEnded(WebcastControlMessage e)
        {
            HelperLog.LogWithConsole($"TikTokController: stream is ended");
            isConnected = false;
            cancelWaitingConnection = true;
            reconnetOnDisconnect = false;
            errUI?.Invoke(Lang.Instance.TikTokSession_StreamEnded.Trans);

            StopCurrentIntegration(true, "WS_OnLiveEnded");
        }

        /// <summary>
        /// Cancels the stats timer first. For the game "necromancer" it returns before the stop
        /// command and the stats flush. fireStopCmd makes the game's VM stop its TikTok session;
        /// the flush then runs fire-and-forget.
        /// </summary>
        private void StopCurrentIntegration(bool fireStopCmd, string logPrefix)
        {
            Tools.SafeCancelToken(statsTokenSource);
            isSendTaskStarted = false;
            var currentGame = ServiceProvider.GetInstance().GetGameSessionService().CurrentSessionGame;
            HelperLog.LogWithConsole($"TikTokController->StopCurrentIntegration {currentGame} from {logPrefix}");

            if (currentGame.ToString() == "necromancer")
            {
                return;
            }

            if (fireStopCmd)
            {
                HelperLog.LogWithConsole($"TikTokController->StopCurrentIntegration only TikTok case");
                GameInfoProvider.GetInstance().GetGameVM(currentGame)
                    .ExternalCmd_MenuStopTikTokSession(logPrefix);
            }

            Task.Run(SendStats).RunTaskFireAndForgetSafe(HelperLog.LogWithConsole, "");
        }

        /// <summary>
        /// On the thread pool: stops the client, waits 1 s, then starts again with lastUsedUsername
        /// and isReconnecting true. Each call is wrapped by FireAndForgetSafeAsync with its own log
        /// prefix.
        /// </summary>
        private void ReconnectWebsocket(string prefix)
        {
            HelperLog.LogWithConsole($"{prefix}->TikTokController->ReconnectWebsocket");

            Task.Run(async () =>
            {
                await TaskExtension.FireAndForgetSafeAsync(StopListenChat("TikTokController->ReconnectWebsocket task"), 
                    HelperLog.LogWithConsole, prefix + "->TTC->RecWeb->StopListenChat");
                await Task.Delay(1000);
                await TaskExtension.FireAndForgetSafeAsync(StartListenChat(lastUsedUsername, true), 
                    HelperLog.LogWithConsole, prefix + "->TTC->RecWeb->StartListenChat");
            });
        }
        private void WS_OnFollow(WebcastSocialMessage e)
        {
            if (e == null)
            {
                HelperLog.LogWithConsole($"TikTokController follow, warning: null data");
                return;
            }

            LimitedLog($"TikTokController follow happened, user " + e.User?.UniqueId);

            try
            {
                // The name prefers Nickname, then UniqueId, then Tools.Error. The follow is queued
                // once, without a counter update.
                string key = e.User?.Nickname ?? e.User?.UniqueId ?? Tools.Error;
                AddTikTokMessage(new TikTokMessage
                {
                    triggerType = "follow",
                    username = key
                }, 1);
                AddStats(StatsType.followers_count, 1);
                SendMessageToExternalAPI(new TikTokMessageReceived("follow", 0, 1, key));
            }
            catch (Exception ex) 
            {
                HelperLog.LogWithConsole($"TikTokController WS_OnFollow error: {ex}");
            }
        }

        private void WS_OnShare(WebcastSocialMessage e)
        {
            if (e == null)
            {
                HelperLog.LogWithConsole($"TikTokController share happened, warning: null data");
                return;
            }

            LimitedLog($"TikTokController share happened, user " + e.User?.UniqueId);

            // A share counts at least once, even when ShareCount is 0.
            int count = Math.Max(e.ShareCount, 1);
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "share",
                username = e.User?.Nickname ?? Tools.Error
            }, count, true);
            AddStats(StatsType.sharing_count, count);
            SendMessageToExternalAPI(new TikTokMessageReceived("share", 0, count, e.User?.Nickname));
        }

        private void WS_OnJoin(WebcastMemberMessage e)
        {
            if (e == null)
            {
                HelperLog.LogWithConsole($"TikTokController join happened, warning: null data");
                return;
            }

            LimitedLog($"TikTokController join happened, user " + e.User?.UniqueId);

            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "join",
                username = e.User?.Nickname ?? Tools.Error
            }, 1, true);
            AddStats(StatsType.join_count, 1);
            SendMessageToExternalAPI(new TikTokMessageReceived("join", 0, 1, e.User?.Nickname));
        }

        /// <summary>
        /// Subscription notices come only through the generic event stream, filtered to SubNotify.
        /// </summary>
        private void WS_OnAnyEvent(TikTokLiveEvent evt)
        {
            if (evt.Type == TikTokLiveEventType.SubNotify)
            {
                WS_OnSubscribe(evt.As<WebcastSubNotifyMessage>());
            }
        }

        private void WS_OnSubscribe(WebcastSubNotifyMessage e)
        {
            if (e == null)
            {
                HelperLog.LogWithConsole($"TikTokController subscribe happened, warning: null data");
                return;
            }

            LimitedLog($"TikTokController sub happened, user " + e.Sender?.UniqueId);

            // Queued without updateCounter, so sub messages carry no running count.
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "sub",
                username = e.Sender?.Nickname ?? Tools.Error
            }, 1);
            AddStats(StatsType.subs_count, 1);
            SendMessageToExternalAPI(new TikTokMessageReceived("sub", 0, 1, e.Sender?.Nickname));
        }

        private void WS_OnLike(WebcastLikeMessage e)
        {
            if (e == null)
            {
                HelperLog.LogWithConsole($"TikTokController like happened, warning: null data");
                return;
            }

            // One like message queues count per-user "like" entries and count "all_likes" entries.
            // For example, a LikeCount of 15 adds 30 entries.
            int count = Math.Max(e.LikeCount, 1);
            string username = e.User?.Nickname ?? Tools.Error;

            LimitedLog($"TikTokController like happened, user {e.User?.UniqueId}, amount {count}, total {e.TotalLikeCount}");

            likeCount += count;
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "like",
                username = username
            }, count, true);

            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "all_likes",
                username = ""
            }, count, true);

            // Likes reach stats in chunks: for example, batches of 30 and then 25 bring the total
            // to 55, which is added and the counter reset.
            if (likeCount >= 50)
            {
                AddStats(StatsType.likes_count, likeCount);
                likeCount = 0;
            }

            SendMessageToExternalAPI(new TikTokMessageReceived("like", 0, count, username));
            SendMessageToExternalAPI(new TikTokMessageReceived("all_likes", 0, count, ""));
        }

        /// <summary>
        /// GiftType 1 with RepeatEnd 0 marks a streak still in progress. Such gifts are skipped, so
        /// the gift is counted once when the streak ends, with RepeatCount as the total.
        /// </summary>
        private bool IsStreakGift(WebcastGiftMessage e)
        {
            return e.GiftDetails.GiftType == 1 && e.RepeatEnd == 0;
        }

        private void WS_OnGiftMessage(WebcastGiftMessage e)
        {
            if (e == null)
            {
                HelperLog.LogWithConsole($"TikTokController gift happened, warning: null data");
                return;
            }

            if (e.GiftDetails == null)
            {
                HelperLog.LogWithConsole($"TikTokController gift happened, warning: null gift data");
                return;
            }

            int combo = e.ComboCount;
            // The count is at least 1, and cost is the DiamondCount of a single gift.
            int count = Math.Max(e.RepeatCount, 1);
            int cost = e.GiftDetails.DiamondCount;

            string info = string.Join("", new string[] {
                $"info: user {e.User?.UniqueId} {e.User?.Nickname}, streak end {e.RepeatEnd != 0}, amount {combo}, ",
                $"gift {e.GiftDetails.GiftName} {e.GiftDetails.Id} cost {cost}, type {e.GiftDetails.GiftType}, repeat {count}"
            });
            string giftDebugLogMsg = "TikTokController gift happened, " + info;

            if (IsStreakGift(e))
            {
                if (DebugSettingsFactory.IsDebug)
                {
                    HelperLog.LogDebug(giftDebugLogMsg);
                }
                else
                {
                    LimitedLogV2(giftDebugLogMsg);
                }

                return;
            }


            if (DebugSettingsFactory.IsDebug)
            {
                HelperLog.LogDebug(giftDebugLogMsg);
            }
            else
            {
                LimitedLogV2(giftDebugLogMsg);
            }

            // Each gift queues two parallel sets of count entries: "gift", keyed by gift ID, and
            // "coins", keyed by type alone.
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "gift",
                triggerGiftID = e.GiftDetails.Id.ToString(),
                giftName = e.GiftDetails.GiftName,
                username = e.User?.Nickname ?? Tools.Error,
                cost = cost
            }, count, true);

            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "coins",
                triggerGiftID = e.GiftDetails.Id.ToString(),
                giftName = e.GiftDetails.GiftName,
                username = e.User?.Nickname ?? Tools.Error,
                cost = cost
            }, count, true);
            AddStats(StatsType.gifts_count, count);
            // gifts_cost receives the per-gift DiamondCount once per message.
            AddStats(StatsType.gifts_cost, cost);
            SendMessageToExternalAPI(new TikTokMessageReceived("gift", cost, count, e.User?.Nickname));
            SendMessageToExternalAPI(new TikTokMessageReceived("coins", cost, count, e.User?.Nickname));
        }

        private void WS_OnChatMessage(WebcastChatMessage chat)
        {
            SendMessageToExternalAPI(new TikTokMessageReceived(
                "chat_msg", 0, 1, chat.User?.Nickname, chat.Comment));
        }

        private void SendMessageToExternalAPI(TikTokMessageReceived data)
        {
            ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent("tiktok_message_received", data);
        }

        /// <summary>
        /// Queued chat event. triggerCountAtCreation is stamped by UpdateTriggerCount when the
        /// entry is enqueued with a counter update.
        /// </summary>
        public class TikTokMessage
        {
            public string username;
            public string triggerType;
            public string triggerGiftID;
            public string giftName;
            public int cost;
            public int triggerCountAtCreation = 0;

            /// <summary>
            /// Likes are counted per user, gifts per gift ID, and every other type under the type
            /// name alone.
            /// </summary>
            public string GetKey()
            {
                switch (triggerType)
                {
                    case "like":
                        return triggerType + "_" + username;
                    case "gift":
                        return triggerType + "_" + triggerGiftID;
                    default:
                        return triggerType;
                }
            }

            /// <summary>
            /// A field-by-field copy, so each queued entry owns its own stamped count.
            /// </summary>
            public TikTokMessage Copy()
            {
                return new TikTokMessage
                {
                    username = this.username,
                    triggerType = this.triggerType,
                    triggerGiftID = this.triggerGiftID,
                    giftName = this.giftName,
                    cost = this.cost,
                    triggerCountAtCreation = this.triggerCountAtCreation
                };
            }

            public override string ToString()
            {
                return $"type:{triggerType},name:{username},id:{triggerGiftID},cost:{cost},count:{triggerCountAtCreation}";
            }
        }

        #region stats
        private bool isSendTaskStarted = false;
        private CancellationTokenSource statsTokenSource;
        private readonly object statsLocker = new object();
        private Dictionary<StatsType, int> statsBuffer = new Dictionary<StatsType, int>();

        /// <summary>
        /// Member names are sent as messageType through ToString, so renaming a member changes the
        /// string that is sent.
        /// </summary>
        private enum StatsType
        {
            followers_count,
            likes_count,
            sharing_count,
            join_count,
            subs_count,
            gifts_cost,
            gifts_count,
            viewers_count
        }

        /// <summary>
        /// Adds to the buffer under statsLocker and starts the five-minute send timer when none is
        /// pending.
        /// </summary>
        private void AddStats(StatsType type, int count)
        {
            lock (statsLocker)
            {
                if (statsBuffer.ContainsKey(type))
                {
                    statsBuffer[type] += count;
                }
                else
                {
                    statsBuffer[type] = count;
                }

                if (!isSendTaskStarted)
                {
                    StartSendStatsTask();
                }
            }
        }

        private void SetStats(StatsType type, int count)
        {
            lock (statsLocker)
            {
                statsBuffer[type] = count;
            }
        }

        /// <summary>
        /// Reads statsTokenSource, so StartListenChat must have created it. Cancelling the token
        /// makes Delay throw, which skips the send, and finally clears the flag either way.
        /// </summary>
        private void StartSendStatsTask()
        {
            const int FIVE_MIN_IN_MS = 5 * 60 * 1000;

            var token = statsTokenSource.Token;
            isSendTaskStarted = true;
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(FIVE_MIN_IN_MS, token);
                    await SendStats();
                }
                finally
                {
                    isSendTaskStarted = false;
                }
            }, token).RunTaskFireAndForgetSafe(HelperLog.LogWithConsole, "");
        }

        /// <summary>
        /// Swaps the buffer under statsLocker so new counts go to a fresh dictionary, then sends
        /// each entry in turn with the app GUID and the configured username.
        /// </summary>
        private async Task SendStats()
        {
            Dictionary<StatsType, int> local;
            lock (statsLocker)
            {
                local = statsBuffer;
                statsBuffer = new Dictionary<StatsType, int>();
            }

            if (local.Count == 0)
            {
                return;
            }

            CommonAppSettings settings = AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData;
            string guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            string name = settings.TikTokUsername;

            foreach (var pair in local)
            {
                await HerokuHelper.SendAppStatistics(guid, new HerokuHelper.AppStatistics
                {
                    count = pair.Value,
                    message = name,
                    messageType = pair.Key.ToString()
                });
            }
        }

        #endregion
    }
}
