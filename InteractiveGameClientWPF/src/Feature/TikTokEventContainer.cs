/*
 * A bindable wrapper around one TikTok trigger source and the game event it fires. It holds the
 * target as an event or a whole category, depending on whether the event is random. Edits to
 * IsEnabled, TargetEvent and UpdateEvent write through to the shared trigger object. Each change
 * raises PropertyChanged so bound views refresh the display name, icon or tags. The gift and image
 * services come from ServiceProvider, and the texts come from Lang.Instance.
 */
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    public class TikTokEventContainer : INotifyPropertyChanged
    {
        readonly TikTokTriggerSource trigger;
        readonly Action notifyOnChangeExternalVM;
        /// <summary>
        /// Chooses how TargetEvent writes to the trigger: the category ID when true, the event ID
        /// when false. UpdateEvent takes its own flag and does not change this field.
        /// </summary>
        public bool isCategoryRandomEvent;
        string gameId;
        TriggerEventData triggerEventData;
        private bool isContainerRecentlyChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaiseNotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(
                this, new PropertyChangedEventArgs(propertyName));

        public TikTokEventContainer(TikTokTriggerSource trigger, Action notifyOnChangeExternalVM, bool isCategoryRandomEvent, string eventId, string categoryId, string gameId)
        {
            this.trigger = trigger;
            this.notifyOnChangeExternalVM = notifyOnChangeExternalVM;
            this.isCategoryRandomEvent = isCategoryRandomEvent;
            this.triggerEventData = new TriggerEventData
            {
                EventID = eventId,
                CategoryID = categoryId
            };
            this.gameId = gameId;

            // A failure while building the name or icon is logged, not thrown, so the container is
            // still created, possibly with no name or icon.
            try
            {
                UpdateDisplayedName(eventId, categoryId, isCategoryRandomEvent);
                
                var triggerSource = trigger?.ActualSource;
                UpdateTriggerIcon(triggerSource?.type, triggerSource?.GiftParameter_ID);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokEventContainer->init error: {ex}");
            }
        }

        /// <summary>
        /// Calls GetTags again on every read, so the tags always reflect the trigger's current
        /// source.
        /// </summary>
        public string[] Tags => GetTags();
        public string DisplayedName { get; set; }
        public BitmapImage TriggerIconImage { get; set; }
        public TikTokTriggerSource Trigger => trigger;

        public bool IsEnabled 
        {
            get => trigger.IsEnabled;
            set
            {
                if (trigger.IsEnabled != value)
                {
                    trigger.IsEnabled = value;
                    RaiseNotifyPropertyChanged();
                    // The external callback runs after the local notification, and only when the
                    // value really changed.
                    notifyOnChangeExternalVM?.Invoke();
                }
            }
        }

        public TriggerEventData TargetEvent 
        {
            get => triggerEventData;
            set
            {
                // Null is ignored, and an equal reference is ignored too, so no notification is
                // raised for either.
                if (value == null) return;
                if (triggerEventData == value) return;

                triggerEventData = value;
                
                // Only one target field stays set on the trigger: category mode clears
                // TargetEventID and event mode clears TargetEventsCategoryID.
                if (isCategoryRandomEvent)
                {
                    trigger.TargetEventsCategoryID = triggerEventData.CategoryID;
                    trigger.TargetEventID = null;
                }
                else
                {
                    trigger.TargetEventID = triggerEventData.EventID;
                    trigger.TargetEventsCategoryID = null;
                }
                
                // This setter changes neither DisplayedName nor the Tags notification. UpdateEvent
                // is the method that refreshes them.
                RaiseNotifyPropertyChanged();
            }
        }

        public void UpdateTrigger(TikTokTriggerSource.TriggerSource source)
        {
            trigger.SetSource(source);
            UpdateTriggerIcon(source?.type, source?.GiftParameter_ID);
        }

        /// <summary>
        /// For "gift" the icon is the cached image of that gift ID. Any other type, including null,
        /// is looked up in the image manager by its type name.
        /// </summary>
        void UpdateTriggerIcon(string triggerType, string giftId) 
        {
            var triggerImageManager = ServiceProvider.GetInstance().GetTikTokImageManager();
            if (triggerType == "gift")
            {
                var giftService = ServiceProvider.GetInstance().GetTikTokGiftsService();
                TriggerIconImage = giftService.GetCachedGiftImage(giftId);
            }
            else 
            {
                TriggerIconImage = triggerImageManager?.GetImage(triggerType);
            }
            RaiseNotifyPropertyChanged(nameof(TriggerIconImage));
        }

        /// <summary>
        /// Stores a copy of data rather than the caller's instance, so later edits to data do not
        /// reach this container. Example: isRandom true with category "C1" sets
        /// TargetEventsCategoryID to "C1" and TargetEventID to null.
        /// </summary>
        public void UpdateEvent(TriggerEventData data, bool isRandom) 
        {
            trigger.TargetEventID = isRandom ? null : data.EventID;
            trigger.TargetEventsCategoryID = isRandom ? data.CategoryID : null;

            triggerEventData = new TriggerEventData
            {
                EventID = data.EventID,
                CategoryID = data.CategoryID
            };
            
            UpdateDisplayedName(data.EventID, data.CategoryID, isRandom);
            RaiseNotifyPropertyChanged(nameof(Tags));
        }

        /// <summary>
        /// Random mode shows the category name and other modes show the event name. Both are
        /// upper-cased by the static helpers below.
        /// </summary>
        private void UpdateDisplayedName(string eventId, string categoryId, bool isRandom)
        {
            DisplayedName = isRandom ? GetCategoryName_CreatedEventsBlock(categoryId, gameId)
                : GetEventName_CreatedEventsBlock(eventId, gameId);
            RaiseNotifyPropertyChanged(nameof(DisplayedName));
        }

        /// <summary>
        /// Used for the created-events block. The category text is upper-cased with invariant
        /// culture, so it does not depend on the current locale.
        /// </summary>
        public static string GetCategoryName_CreatedEventsBlock(string categoryId, string gameId)
        {
            var langManager = Lang.Instance;
            return langManager.SafeGetGameCategory(categoryId, gameId).ToUpperInvariant();
        }

        public static string GetEventName_CreatedEventsBlock(string eventId, string gameId)
        {
            var langManager = Lang.Instance;
            return langManager.SafeGetGameEvent(eventId, gameId, "").ToUpperInvariant();
        }

        public bool IsContainerRecentlyChanged 
        {
            get => isContainerRecentlyChanged;
            set
            {
                if (isContainerRecentlyChanged != value)
                {
                    isContainerRecentlyChanged = value;
                    RaiseNotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds two tags: a trigger label and the localized name of the target category. A null
        /// or unknown source type leaves the label as the error text.
        /// </summary>
        public string[] GetTags()
        {
            try 
            {
                var tags = new List<string>();

                var triggerName = Lang.ErrorText.Trans;
                var source = trigger?.ActualSource;
                switch (source?.type)
                {
                    case "gift":
                        var giftsService = ServiceProvider.GetInstance().GetTikTokGiftsService();
                        var giftPrice = giftsService.GetCachedGiftCost(source.GiftParameter_ID);
                        triggerName = Lang.Instance.TikTokTrigger_TagCost.TransWithNumber(giftPrice);
                        break;
                    case "coins":
                        // Example: a coins source with min 10 and max 50 fills the coins range
                        // text with 10 and 50.
                        triggerName = Lang.Instance.TikTokTrigger_TagCoins.TransWithNumberRange(
                            source.CoinsParameter_MinPriceToActivate,
                            source.CoinsParameter_MaxPriceToActivate);
                        break;
                    case "like":
                        var likeCount = source.LikeParameter_CountToActivateByViewer;
                        // The like count is passed twice: once to GetText to choose the text, and
                        // again to fill in the number.
                        triggerName = Lang.Instance.TikTokTrigger_TagLike.GetText(likeCount)
                            .TransWithNumber(likeCount);
                        break;
                    case "all_likes":
                        triggerName = Lang.Instance.TikTokTrigger_TagAllLikes.TransWithNumber(
                            source.AllLikesParameter_CountToActivateByAll);
                        break;
                    case "follow":
                        triggerName = Lang.Instance.TikTokTrigger_TagFollow.Trans;
                        break;
                    case "join":
                        triggerName = Lang.Instance.TikTokTrigger_TagJoin.Trans;
                        break;
                    case "share":
                        triggerName = Lang.Instance.TikTokTrigger_TagShare.Trans;
                        break;
                    case "sub":
                        triggerName = Lang.Instance.TikTokTrigger_TagSubscribe.Trans;
                        break;
                }

                tags.Add(triggerName);
                tags.Add(Lang.Instance.SafeGetGameCategory(triggerEventData.CategoryID, gameId));

                return tags.ToArray();
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"TikTokTriggerSource->GetTags error: {ex}");
            }

            // Reached only after an exception, so callers get an empty array rather than a partial
            // one.
            return [];
        }
    }
}
