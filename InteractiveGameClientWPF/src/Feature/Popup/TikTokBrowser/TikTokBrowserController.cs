/*
 * Connects a TikTok live chat, read through a TikTokBrowser window, to game events, external event
 * messages and usage statistics. Browser callbacks reach the On* handlers through MessageHandler.
 * Those handlers queue TikTokMessage items under asyncLocker, send each event to the external
 * events service and add counts to statsBuffer. GetEvents is polled: it takes all queued messages,
 * matches each one against the game's custom triggers (and random triggers for subscribers), and
 * returns one EventNetData for every matched event ID. StartListenChat resets counters, replaces
 * the stats token source and creates the browser; StopListenChat, a browser disconnect or a
 * stream-end action shuts the integration down and flushes stats.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.TikTokBrowser.TikTokDecoder;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using InteractiveGameClientWPF.Service.ExternalEvents.Data;
using static InteractiveGameClientWPF.Service.TikTokController;
using InteractiveGameClientWPF.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Feature.Popup.TikTokBrowser
{
    /// <summary>
    /// target class (controller) for TikTok integration by offline browser
    /// </summary>
    public class TikTokBrowserController
    {
        /// <summary>
        /// Receives translated text to show the user when the browser stops the integration or the
        /// stream ends.
        /// </summary>
        private readonly Action<string> errUI;

        /// <summary>
        /// Current browser window; created in StartListenChat under asyncLocker and set to null by
        /// StopListenChat only when closeBrowser is true.
        /// </summary>
        private TikTokBrowser browser;

        // handles incoming update messages
        private readonly MessageHandler handler;

        // handlers of TikTok events
        private Func<Task> onChatConnectedEvent;
        /// <summary>
        /// Both callbacks are stored by StartListenChat and invoked fire-and-forget from
        /// OnConnected and OnDisconnected.
        /// </summary>
        private Func<Task> onChatDisconnectedEvent;

        //events variables
        private List<TikTokMessage> messages = new List<TikTokMessage>();
        /// <summary>
        /// Counts GetEvents calls since the last StartListenChat; subscription status is queried
        /// again on calls 0, 100, 200 and so on.
        /// </summary>
        private int checkActualSubCount;
        /// <summary>
        /// Running total per message key, changed only in UpdateTriggerCount and never cleared
        /// here, so totals carry over from one StartListenChat to the next.
        /// </summary>
        private readonly Dictionary<string, int> fetchedMessageCount = new Dictionary<string, int>();

        // service variables
        private readonly SemaphoreSlim asyncLocker = new SemaphoreSlim(1, 1);
        // used for access to browser and messages
        private int logMsgCount;
        /// <summary>
        /// Separate counter for gift logs, so frequent gifts do not thin out the logs of other
        /// event types.
        /// </summary>
        private int logMsgCountV2;
        /// <summary>
        /// Remaining budget of "found 0 events" warnings; StartListenChat resets it to 5.
        /// </summary>
        private int eventsLimitedLogCount = 5;

        /// <summary>
        /// isConnecting is true from StartListenChat until OnConnected or a stop path; isConnected
        /// is true only between OnConnected and a stop.
        /// </summary>
        public bool isConnecting;
        public bool isConnected;

        /// <summary>
        /// Maps each MessageHandler callback to its On* method; the same handler instance is passed
        /// to every browser that StartListenChat creates.
        /// </summary>
        public TikTokBrowserController(Action<string> errUI)
        {
            this.errUI = errUI;

            handler = new MessageHandler
            {
                onGiftMessage = OnGift,
                onSubMessage = OnSubscribe,
                onFollowMessage = OnFollow,
                onLikeMessage = OnLike,
                onShareMessage = OnShare,
                onJoinMessage = OnJoin,
                onRoomUpdateMessage = OnRoomUpdate,
                onStreamControlMessage = OnStreamControlMessage,
            };
        }

        /// <summary>
        /// Register TikTok events
        /// Note: Process events, that was stored before
        /// </summary>
        public async Task<GetEventsAnswer> GetEvents(string guid)
        {
            // With no started game session nothing is taken, so queued messages stay in the list
            // and are returned by a later call once a session starts.
            var session = ServiceProvider.GetInstance().GetGameSessionService();
            if (!session.IsSessionStarted)
                return null;

            // The list is swapped under the lock so handlers adding messages from other threads
            // never touch the list being iterated; later messages go to the fresh list.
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
            
            if (readMessages == null) return null;
            
            // Most calls use the cached subscription flag; every 100th call asks the subscription
            // service again with guid. For example, the first call after StartListenChat has count
            // 0 and queries.
            var isSub = ServiceProvider.GetInstance().GetSubscriptionService().IsSubCachedValue;
            if (checkActualSubCount % 100 == 0)
                isSub = await ServiceProvider.GetInstance().GetSubscriptionService().IsSubscribed(guid, false, true);
            checkActualSubCount++;

            var res = new List<EventNetData>();
            string gameID = session.CurrentSessionGame.ToString();
            
            // Config and game info are fetched once per batch and shared by all messages in it.
            var config = GameInfoProvider.GetInstance().GetTikTokConfigModel(session.CurrentSessionGame, false);
            var gameInfo = GameInfoProvider.GetInstance().GetGameInfo(session.CurrentSessionGame);
            foreach (var msg in readMessages)
            {
                HelperLog.LogDebugWithConsole("TikTokController debug msg: " + msg.GetKey() + " from " + msg.username);
                // One message can match several triggers; each resulting ID becomes its own
                // EventNetData with the same username and cost.
                var eventIds = await GetEventIDs(msg, config, gameInfo, isSub);
                if (eventIds == null)
                {
                    HelperLog.LogDebugWithConsole("TikTokController not found an event, skip");
                    continue;
                }
                
                string username = msg.username;
                int cost = msg.cost;
                foreach (var t in eventIds)
                {
                    HelperLog.LogDebugWithConsole("TikTokController add event: " + t);
                    // Username is first converted with ConvertToValidUTF8 and then passed through
                    // the trigger-type rule; UsernameNotFiltered applies only that rule to the raw
                    // name. "tt" marks TikTok as the emitting platform.
                    res.Add(new EventNetData()
                    {
                        EventID = t,
                        GameName = gameID,
                        Username = ValidateUsernameByTriggerType(msg.triggerType, username.ConvertToValidUTF8()),
                        UsernameNotFiltered = ValidateUsernameByTriggerType(msg.triggerType, username),
                        EventCurrency = TriggerTypeToHistoryCurrency(msg.triggerType),
                        PlatformEmitter = "tt",
                        Cost = cost,
                        IsTikTokEvent = true,
                    });
                }
            }

            // If a session is started but nothing matched, the result is an empty array, not null.
            return new GetEventsAnswer() { Events = res.ToArray() };
        }

        /// <summary>
        /// Uses a limit of 5 when the game has no config; otherwise the config picks the limit from
        /// the subscription flag.
        /// </summary>
        private int GetCustomEventsLimit(GameNames name, bool isSub)
        {
            var config = GameInfoProvider.GetInstance().GetTikTokConfigModel(name, true);
            if (config == null) return 5;
            return config.GetCustomEventsLimit(isSub);
        }

        /// <remarks>
        /// dont rename without updating documentation
        /// </remarks>>
        private async Task<IEnumerable<string>> GetEventIDs
        (TikTokMessage msg, TikTokConfigModel config, IGameInfo gameInfo, bool isSub) {
            // Custom and random IDs are collected into one list, custom first.
            var targetEvents = new List<string>();

            // Process custom events
            int customEventsLimit = GetCustomEventsLimit(gameInfo.NameEnum, isSub);
            // The config is asked for a copy of its custom triggers, given the limit and the
            // CanBeTriggered filter for this game.
            var customTriggers = await config.GetCustomEventsTriggersCopyAsync(
                customEventsLimit, s => s.CanBeTriggered(gameInfo));
            var foundCustomTriggers = new List<TikTokTriggerSource>();
            foreach (var trigger in customTriggers)
            {
                try
                {
                    // Every trigger is checked, so one message can fire several custom events. On
                    // a match the trigger's cooldown is updated for the message's username. An
                    // exception from one trigger is logged, and only that trigger is skipped.
                    var isFind = trigger.NeedTrigger(msg, gameInfo);
                    if (isFind) {
                        foundCustomTriggers.Add(trigger);
                        trigger.UpdateCooldown(msg.username);
                        if (DebugSettingsFactory.IsDebug && msg.triggerType == "like")
                            HelperLog.LogDebug(
                                $"GetEventIDs like event created for key {msg.GetKey()}, count {msg.triggerCountAtCreation}");
                    }
                }
                catch (Exception ex)
                {
                    HelperLog.LogWithConsole($"TikTokBrowserController->GetEventIDs check triggers error: {ex}");
                }
            }
            // The warning goes through EventsLimitedLogInfo, so only a few are written per
            // StartListenChat.
            if (foundCustomTriggers.Count == 0) EventsLimitedLogInfo(
                $"TikTokBrowserController->GetEventIDs warning: found 0 events for custom triggers count {customTriggers.Count}");

            var customTriggerIds = foundCustomTriggers.Select(trigger => trigger.GetTriggeredEventId(gameInfo));
            targetEvents.AddRange(customTriggerIds);

            // Process random events
            if (!isSub) return targetEvents;
            try
            {
                var randomEventIDs = await GetRandomEventIDs(msg, config, gameInfo);
                targetEvents.AddRange(randomEventIDs);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokBrowserController->GetEventIDs check random triggers error: {ex}");
            }

            return targetEvents;
        }

        /// <returns>may return empty collection but not null</returns>>
        private async Task<IEnumerable<string>> GetRandomEventIDs
        (TikTokMessage msg, TikTokConfigModel config, IGameInfo gameInfo)
        {
            // A copy of the random triggers is requested, so the loop below does not iterate the
            // config's own collection.
            var randomTriggers = await config.GetRandomEventsTriggersCopyAsync();
            // This query is materialized once, so NeedTrigger and UpdateCooldown run a single
            // time for both Any() below and the caller's AddRange.
            var randomEventIDs = randomTriggers
                .Where(
                    trigger =>
                    {
                        try
                        {
                            // A trigger that throws is logged and counts as no match, so the other
                            // random triggers are still evaluated.
                            var isFind = trigger.NeedTrigger(msg, gameInfo);
                            if (isFind)
                                trigger.UpdateCooldown(msg.username);
                            return isFind;
                        }
                        catch (Exception ex)
                        {
                            HelperLog.LogWithConsole($"TikTokBrowserController->GetEventIDs check random triggers error: {ex}");
                            return false;
                        }
                    })
                .Select(trigger => trigger.GetTriggeredEventId(gameInfo))
                .Where(id => id != null)
                .ToList();
            // Uses the same limited warning budget as the custom-trigger path.
            if (!randomEventIDs.Any()) EventsLimitedLogInfo(
                $"TikTokBrowserController->GetRandomEventIDs warning: found 0 events for random triggers count {randomTriggers.Count}");
            return randomEventIDs;
        }

        /// <summary>
        /// Connect to TikTok chat and get realtime updates
        /// </summary>
        /// <param name="username"></param>
        public async Task StartListenChat(string username, Func<Task> onConnected, Func<Task> onDisconnected)
        {
            // Steps run in order: store the callbacks, set the flags, reset the counters, replace
            // the stats token, recreate the browser under the lock, then show it outside the lock.
            HelperLog.LogWithConsole("TikTokBrowserController->StartListenChat");
            
            onChatConnectedEvent = onConnected;
            onChatDisconnectedEvent = onDisconnected;

            isConnecting = true;
            isConnected = false;

            // The username is lowercased with the invariant culture; for example, "MyStream"
            // becomes "mystream" before it reaches the browser.
            string validatedUsername = username.ToLowerInvariant();
            HelperLog.LogWithConsole("TikTokBrowserController->StartListenChat trying to sign for " + username
                                   + ", validated: " + validatedUsername);
            eventsLimitedLogCount = 5;
            likeCount = 0;
            checkActualSubCount = 0;
            lastViewersUpdateTime = DateTime.Now;
            
            // Cancelling the old source ends any five-minute stats delay from an earlier session.
            // Stats tasks started from now on use the new token.
            Tools.SafeCancelToken(statsTokenSource);
            statsTokenSource = new CancellationTokenSource();

            HelperLog.LogWithConsole("TikTokBrowserController->StartListenChat try to start UI dispatcher task");
            await asyncLocker.WaitAsync();
            try
            {
                HelperLog.LogWithConsole("TikTokBrowserController->StartListenChat UI dispatcher task starts");
                // Any existing window is closed before the reference is replaced, so an earlier
                // browser is not left open.
                CloseBrowserThreadUnsafe();
                HelperLog.LogWithConsole("TikTokBrowserController->StartListenChat UI dispatcher task creates browser");
                browser = new TikTokBrowser(
                    handler,
                    validatedUsername,
                    () => OnConnected(),
                    () => OnDisconnected());
            }
            finally
            {
                asyncLocker.Release();
            }
            
            // Show is called after the lock is released, so handlers that need asyncLocker are not
            // held up by it.
            browser.Show();
        }

        /// <summary>
        /// Holds no lock itself; callers hold asyncLocker or run it on the dispatcher. Close errors
        /// are logged and swallowed, so callers can go on resetting state.
        /// </summary>
        private void CloseBrowserThreadUnsafe()
        {
            try
            {
                browser?.Close();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokBrowserController->CloseBrowser error: {ex}");
            }
        }
        
        /// <summary>
        /// User wants to stop TikTok integration 
        /// </summary>
        /// <remarks>
        /// dont rename without updating documentation
        /// </remarks>>
        public void StopListenChat(string reasonDesc, bool closeBrowser)
        {
            HelperLog.LogWithConsole("TikTokBrowserController->StopListenChat is triggered reason: " + reasonDesc);

            // This is a blocking wait, because the method is synchronous; it waits while GetEvents
            // or AddTikTokMessage hold the lock.
            asyncLocker.Wait();
            try
            {
                isConnected = false;
                isConnecting = false;
                // When closeBrowser is false, the window stays open and referenced, and only the
                // flags change.
                if (closeBrowser)
                {
                    CloseBrowserThreadUnsafe();
                    browser = null;
                }
            }
            finally
            {
                asyncLocker.Release();
            }

            // The pending five-minute timer is cancelled, and whatever is buffered is sent right
            // away in the background.
            Tools.SafeCancelToken(statsTokenSource);
            isSendTaskStarted = false;
            
            Task.Run(SendStats).FireAndForgetSafeAsync(HelperLog.LogWithConsole, "");
        }

        /// <summary>
        /// update trigger count value into tiktok message
        /// using buffer storage
        /// </summary>
        private void UpdateTriggerCount(TikTokMessage msg, int countToAdd)
        {
            // For example, three copies with the same key, starting from no entry, get
            // triggerCountAtCreation 1, 2 and 3.
            string key = msg.GetKey();
            int currentValue = fetchedMessageCount.ContainsKey(key) ? fetchedMessageCount[key] + countToAdd : countToAdd;
            fetchedMessageCount[key] = currentValue;
            msg.triggerCountAtCreation = currentValue;
        }

        private void OnConnected()
        {
            HelperLog.LogWithConsole("TikTokBrowserController: connected to chat");
            
            // Flags are set before the callback runs, so the callback sees the connected state.
            isConnecting = false;
            isConnected = true;
            onChatConnectedEvent?.Invoke().FireAndForgetSafeAsync(HelperLog.LogWithConsole, "");
        }

        private void OnDisconnected()
        {
            HelperLog.LogWithConsole("TikTokBrowserController: disconnected from chat");
            // Stops the integration and closes the browser first, then tells the user and the
            // external callback.
            StopCurrentIntegration("TikTokBrowserController->OnDisconnected", true);
            errUI?.Invoke(Lang.Instance.TikTokSession_IntegrationStoppedByBrowser.Trans);
            
            onChatDisconnectedEvent?.Invoke().FireAndForgetSafeAsync(HelperLog.LogWithConsole, "");
        }

        /// <remarks>
        /// dont rename without updating documentation
        /// </remarks>>
        private void StopCurrentIntegration(string logPrefix, bool closeBrowser)
        {
            // Does not take asyncLocker and does not null browser. The close is queued on the UI
            // dispatcher without waiting for it.
            isConnecting = false;
            isConnected = false;
            Tools.SafeCancelToken(statsTokenSource);
            isSendTaskStarted = false;
            
            DispatcherUtilityUI.RunNonBlockingDispatchedTask(() =>
            {
                if (closeBrowser)
                    CloseBrowserThreadUnsafe();
            });
            
            var session = ServiceProvider.GetInstance().GetGameSessionService();
            var gameName = session.CurrentSessionGame;
            // After logging, stats are flushed in the background, except for the one game value
            // checked below.
            HelperLog.LogWithConsole(
                $"TikTokBrowserController->StopCurrentIntegration {gameName} from {logPrefix}");
            
            // skip stats
            if ((GameNames)33 == gameName) return;
            
            Task.Run(SendStats).FireAndForgetSafeAsync(HelperLog.LogWithConsole, "");
        }

        /// <summary>
        /// comboCount is only logged. repeatCount decides how many messages are queued, and
        /// costInDiamond is reported as the coin cost.
        /// </summary>
        private void OnGift(GiftMessage msg)
        {
            int repCount = (int)msg.comboCount;
            int repeatCount = (int)msg.repeatCount;
            int costInCoins = msg.costInDiamond;

            string giftMsgInfo = "info: user " + msg.user.uniqueId + " " + msg.user.username + ", "
                               + "streak end " + msg.streakEnd + ", amount " + repCount + ", "
                               + "gift " + msg.name + " " + msg.id + " cost " + costInCoins + ", type " + msg.type + ", repeat " + repeatCount;
            string title = "TikTokBrowserController gift happened, " + giftMsgInfo;
            // Gifts with IsStreakGift set are only logged; they produce no messages, stats or
            // external events.
            if (msg.IsStreakGift)
            {
                if (DebugSettingsFactory.IsDebug)
                    HelperLog.LogDebug(title);
                else LimitedLogV2(title);
                return;
            }
            if (DebugSettingsFactory.IsDebug)
                HelperLog.LogDebug(title);
            else LimitedLogV2(title);

            // Each non-streak gift queues repeatCount copies of both a "gift" and a "coins"
            // message. A null username becomes Tools.Error.
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "gift",
                triggerGiftID = msg.id.ToString(),
                giftName = msg.name,
                username = msg.user.username ?? Tools.Error,
                cost = costInCoins,
            }, repeatCount, true);
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "coins",
                triggerGiftID = msg.id.ToString(),
                giftName = msg.name,
                username = msg.user.username ?? Tools.Error,
                cost = costInCoins,
            }, repeatCount, true);
            // gifts_count grows by repeatCount, but gifts_cost grows by the single cost. With cost
            // 5 and repeat 3, that is +3 and +5.
            AddStats(StatsType.gifts_count, repeatCount);
            AddStats(StatsType.gifts_cost, costInCoins);
            
            SendMessageToExternalAPI(new TikTokMessageReceived("gift", costInCoins, repeatCount, msg.user.username));
            SendMessageToExternalAPI(new TikTokMessageReceived("coins", costInCoins, repeatCount, msg.user.username));
        }

        private void OnSubscribe(SubscriptionMessage msg)
        {
            LimitedLog("TikTokBrowserController sub happened, user " + msg.user.uniqueId);

            // With updateCounter false, the same instance is added once and no trigger count is
            // kept.
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "sub",
                username = msg.user.username
            }, 1, false);
            AddStats(StatsType.subs_count, 1);
            SendMessageToExternalAPI(new TikTokMessageReceived("sub", 0, 1, msg.user.username));
        }

        private void OnFollow(FollowMessage msg)
        {
            LimitedLog("TikTokBrowserController follow happened, user " + msg.user.uniqueId);
            // Errors while queuing, counting or forwarding a follow are logged instead of escaping
            // to the browser callback.
            try
            {
                string username = msg.user.username;
                AddTikTokMessage(new TikTokMessage
                {
                    triggerType = "follow",
                    username = username
                }, 1, false);
                AddStats(StatsType.followers_count, 1);
                SendMessageToExternalAPI(new TikTokMessageReceived("follow", 0, 1, username));
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokBrowserController OnFollow error: {ex}");
            }
        }

        /// <summary>
        /// Likes waiting to be added to stats; reset by StartListenChat and after each batch is
        /// added.
        /// </summary>
        private int likeCount;
        private void OnLike(LikeMessage msg)
        {
            // Each like message is queued count times, so every like can be checked against
            // triggers on its own.
            var countAmount = (int)msg.count;
            var totalCount = msg.totalCount;
            var username = msg.user.username;
            LimitedLog(
                $"TikTokBrowserController like happened, user {msg.user.uniqueId}, amount {countAmount}, total {totalCount}");

            likeCount += countAmount;
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "like",
                username = username
            }, countAmount, true);
            // An aggregate "all_likes" message with an empty username is queued next to the
            // per-user one.
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "all_likes",
                username = ""
            }, countAmount, true);

            // long time, but likes count is very big data, so integration doesn't have time correct save it
            if (likeCount >= 50)
            {
                // Likes reach stats in batches of at least 50. For example, 30 then 25 likes add
                // 55 at once; a remainder below 50 stays in likeCount.
                AddStats(StatsType.likes_count, likeCount);
                likeCount = 0;
            }

            SendMessageToExternalAPI(new TikTokMessageReceived("like", 0, countAmount, username));
            SendMessageToExternalAPI(new TikTokMessageReceived("all_likes", 0, countAmount, ""));
        }

        private void OnShare(ShareMessage msg)
        {
            LimitedLog("TikTokBrowserController share happened, user " + msg.user.uniqueId);

            // A count of zero or less is treated as one share.
            int realCount = Math.Max(msg.count, 1);

            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "share",
                username = msg.user.username
            }, realCount, true);
            AddStats(StatsType.sharing_count, realCount);
            SendMessageToExternalAPI(new TikTokMessageReceived("share", 0, realCount, msg.user.username));
        }

        private void OnJoin(JoinMessage msg)
        {
            LimitedLog("TikTokBrowserController join happened, user " + msg.user.uniqueId);

            // Each join queues one counted message, adds one to join_count and forwards one
            // external event.
            AddTikTokMessage(new TikTokMessage
            {
                triggerType = "join",
                username = msg.user.username
            }, 1, true);
            AddStats(StatsType.join_count, 1);
            SendMessageToExternalAPI(new TikTokMessageReceived("join", 0, 1, msg.user.username));
        }

        /// <summary>
        /// Set to the current time by StartListenChat, so the first viewer update is accepted only
        /// after 10 seconds.
        /// </summary>
        private DateTime lastViewersUpdateTime;

        private void OnRoomUpdate(RoomUpdateMessage msg)
        {
            HelperLog.LogConsole($"OnRoomUpdate {msg.totalViewers}");
            var currentRoomTime = DateTime.Now;
            // Viewer counts are throttled to one update per 10 seconds, and negative totals are
            // ignored. For example, with a start at 0s, updates at 4s are dropped, 12s is taken,
            // and the next is taken only after 22s.
            if ((currentRoomTime - lastViewersUpdateTime).TotalSeconds > 10 && msg.totalViewers >= 0)
            {
                lastViewersUpdateTime = currentRoomTime;
                int viewers = (int)msg.totalViewers;
                AppSettingsProvider.GetInstance().ComplexVM.DashboardVM.Model.UpdateTikTokViewers(viewers);
                // Overwrites rather than adds, and does not start the send timer.
                SetStats(StatsType.viewers_count, viewers);
            }
        }

        private void OnStreamControlMessage(StreamControlAction action)
        {
            // Only StreamEnded is acted on; any other action is just logged.
            if (action == StreamControlAction.StreamEnded)
                OnLiveEnded();
            else
                HelperLog.LogWithConsole($"TikTokBrowserController: unprocessed stream action {action}");
        }

        private void OnLiveEnded()
        {
            HelperLog.LogWithConsole("TikTokBrowserController: stream is ended");
            errUI?.Invoke(Lang.Instance.TikTokSession_StreamEnded.Trans);

            // The user first gets the stream-ended text, then OnDisconnected sends the
            // integration-stopped text as well.
            OnDisconnected();
        }

        /// <summary>
        /// TikTok message for event triggering
        /// </summary>
        /// <remarks>
        /// dont rename without updating documentation
        /// </remarks>>
        private void AddTikTokMessage(
            TikTokMessage msg, int count, bool updateCounter)
        {
            // Called synchronously from browser callbacks, so it blocks while GetEvents is
            // swapping the list.
            asyncLocker.Wait();
            try
            {
                // With updateCounter true, each entry is its own copy with the next running count;
                // for example, 3 likes on a key at total 7 get 8, 9 and 10. With false, the same
                // instance is added count times.
                for (int i = 0; i < count; i++)
                    if (updateCounter)
                    {
                        var copy = msg.Copy();
                        messages.Add(copy);
                        UpdateTriggerCount(copy, 1);
                    }
                    else
                        messages.Add(msg);
            }
            finally
            {
                asyncLocker.Release();
            }
        }

        #region Stats

        /// <summary>
        /// Member names are sent as messageType via ToString, so renaming a member changes the
        /// reported statistic name.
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

        private readonly object statsLocker = new object();

        /// <summary>
        /// Replaced with a new dictionary on each flush; every access goes through statsLocker.
        /// </summary>
        private Dictionary<StatsType, int> statsBuffer = new Dictionary<StatsType, int>();

        /// <summary>
        /// Every handled chat event is also forwarded as "tiktok_message_received", no matter
        /// whether any trigger matches it.
        /// </summary>
        private void SendMessageToExternalAPI(TikTokMessageReceived data)
        {
            ServiceProvider.GetInstance().GetExternalEventsService().SendExternalEvent(
                "tiktok_message_received", data);
        }

        private bool isSendTaskStarted;
        private CancellationTokenSource statsTokenSource;

        /// <summary>
        /// Adds to the buffered value, and starts the five-minute send timer when none is marked as
        /// running.
        /// </summary>
        private void AddStats(StatsType type, int count)
        {
            lock (statsLocker)
            {
                if (statsBuffer.ContainsKey(type))
                    statsBuffer[type] += count;
                else statsBuffer[type] = count;

                if (!isSendTaskStarted)
                    StartSendStatsTask();
            }
        }

        private void SetStats(StatsType type, int count)
        {
            lock (statsLocker) statsBuffer[type] = count;
        }

        /// <summary>
        /// Uses the current statsTokenSource. If it is cancelled, Task.Delay throws and SendStats
        /// is skipped, but the finally still clears the flag and the buffer stays until the next
        /// flush.
        /// </summary>
        private void StartSendStatsTask()
        {
            int FIVE_MIN_IN_MS = 300000;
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
            }, token).FireAndForgetSafeAsync(HelperLog.LogWithConsole, "");
        }

        /// <summary>
        /// The buffer is swapped under the lock, then one SendAppStatistics call is awaited per
        /// stat type, with the configured TikTok username as the message.
        /// </summary>
        private async Task SendStats()
        {
            Dictionary<StatsType, int> values;
            lock (statsLocker)
            {
                values = statsBuffer;
                statsBuffer = new Dictionary<StatsType, int>();
            }
            
            // An empty buffer sends nothing.
            if (values.Count == 0)
                return;

            var settings = AppSettingsProvider.GetInstance().CommonSettings.SettingsModel.SettingsData;
            string guid = AppSettingsProvider.GetInstance().CommonSettings.GUID;
            string name = settings.TikTokUsername;
            foreach (var kvp in values)
            {
                await HerokuHelper.SendAppStatistics(guid, new HerokuHelper.AppStatistics
                {
                    count = kvp.Value,
                    message = name,
                    messageType = kvp.Key.ToString()
                });
            }
        }

        #endregion

        #region logs

        /// <summary>
        /// Logs the first 100 messages, then every 10th up to 500, then every 100th; for example,
        /// counts 100, 110 … 490, 500, 600.
        /// </summary>
        private void LimitedLog(string msg)
        {
            int pace = logMsgCount < 500 ? 10 : 100;
            if (logMsgCount < 100 || logMsgCount % pace == 0)
                HelperLog.LogWithConsole(msg);
            logMsgCount++;
        }

        /// <summary>
        /// Same thinning rule as LimitedLog, with its own counter for gift logs.
        /// </summary>
        private void LimitedLogV2(string msg)
        {
            int pace = logMsgCountV2 < 500 ? 10 : 100;
            if (logMsgCountV2 < 100 || logMsgCountV2 % pace == 0)
                HelperLog.LogWithConsole(msg);
            logMsgCountV2++;
        }

        /// <summary>
        /// Writes only while the budget lasts, so at most five warnings follow each
        /// StartListenChat.
        /// </summary>
        private void EventsLimitedLogInfo(string s)
        {
            if (eventsLimitedLogCount > 0)
            {
                eventsLimitedLogCount--;
                HelperLog.LogWithConsole(s);
            }
        }
        
        #endregion
    }
}
