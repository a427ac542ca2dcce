/*
 * Builds the tiktok_overlay_triggers payload: a list of trigger names, each with a base64 PNG
 * icon, for the game in the running session. The constructor only records whether the subscriber
 * variant is wanted. The caller must await Init before calling ToJSON, or triggersList serializes
 * as null. Init loads the game's TikTok config for the selected preset, takes a limited number of
 * custom triggers, places random triggers before them for subscribers, and resolves each icon from
 * the image manager or the gift list. Errors inside Init are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature;
using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Service.SMM;
using InteractiveGameClientWPF.Service.TikTokData;
using InteractiveGameClientWPF.Service.TikTokGifts.Data;
using InteractiveGameClientWPF.Utility;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class TikTokOverlayTriggers : BaseEventToSend, IExternalEventDataToSend
    {
        protected class TriggerData
        {
            public string name;
            public string[] images;
        }

        public const string EVENT_ID = "tiktok_overlay_triggers";
        /// <summary>
        /// Private and without JsonProperty, so it is not part of the JSON.
        /// </summary>
        private readonly bool isSub;
        [JsonProperty] protected List<TriggerData> triggersList;

        public TikTokOverlayTriggers(bool isSub)
        {
            this.isSub = isSub;
        }

        public async Task Init()
        {
            try
            {
                IGameSession gameSessionService = ServiceProvider.GetInstance().GetGameSessionService();
                var session = gameSessionService.CurrentSessionGame;
                // With no game or no started session, the list is set to empty rather than left
                // null, so the event still serializes as an empty array.
                if (session == GameNames.is_empty || !gameSessionService.IsSessionStarted)
                {
                    HelperLog.LogWithConsole("TikTokOverlayTriggers->Init, session not started, use empty triggers");
                    triggersList = new List<TriggerData>();
                    return;
                }

                string gameID = gameSessionService.CurrentSessionGame.ToString();
                GameInfoProvider infoProvider = GameInfoProvider.GetInstance();
                var config = infoProvider.GetTikTokConfigModel(gameSessionService.CurrentSessionGame, true);
                IGameInfo gameInfo = infoProvider.GetGameInfo(gameSessionService.CurrentSessionGame);
                List<TikTokTriggerSource> targetEvents = new List<TikTokTriggerSource>();
                // The limit depends on the subscriber flag and falls back to 5 when no config
                // exists.
                int limit = GetCustomEventsLimit(gameInfo.NameEnum, isSub);
                // The model is initialized with the preset id before any triggers are copied from
                // it.
                await config.InitModel(GetCurrentPresetID(session));
                var customEvents = await config.GetCustomEventsTriggersCopyAsync(limit,
                    t => t.CanBeTriggered(gameInfo));
                IList<TikTokTriggerSource> randomEvents = (new TikTokTriggerSource[] { });
                // Random triggers are added only for subscribers and go before the custom ones, so
                // the list runs random first, then custom.
                if (isSub)
                {
                    randomEvents = await config.GetRandomEventsTriggersCopyAsync(item => item.CanBeTriggered(gameInfo));
                    targetEvents.AddRange(randomEvents);
                }

                targetEvents.AddRange(customEvents);

                ImageContainer[] gifts = await ServiceProvider.GetInstance().GetTikTokGiftsService().GetGiftsDataShallowCopy();

                // Category triggers are named by their category, and other triggers by their event
                // id with unknown_event as the fallback; each entry carries exactly one image
                // string, which is empty when no image is found.
                triggersList = targetEvents
                    .Select(trigger => new TriggerData()
                    {
                        name = trigger.IsCategoryEvent
                            ? Lang.Instance.SafeGetGameCategory(trigger.TargetEventsCategoryID, gameID)
                            : Lang.Instance.SafeGetGameEvent(trigger.TargetEventID, gameID, "unknown_event"),
                        images = new string[] { TriggerSourceToBase64Image(trigger.GetSource(), gifts) }
                    }).ToList();
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"TikTokOverlayTriggers->Init, error: {e}");
            }
        }

        /// <summary>
        /// Uses the game's selected TikTok trigger preset, or common when that setting is null or
        /// empty.
        /// </summary>
        private string GetCurrentPresetID(GameNames game)
        {
            string presetID = GameInfoProvider.GetInstance().GetGameInfo(game).GetCommonGameSettings()
                .SelectedTikTokTriggersPreset;
            if (string.IsNullOrEmpty(presetID))
            {
                return "common";
            }
            return presetID;
        }

        private int GetCustomEventsLimit(GameNames name, bool isSub)
        {
            var config = GameInfoProvider.GetInstance().GetTikTokConfigModel(name, true);
            if (config == null)
            {
                return 5;
            }

            return config.GetCustomEventsLimit(isSub);
        }

        /// <summary>
        /// Returns an empty string for a null source or an unmatched gift. Non-gift sources are
        /// looked up by their type in the shared image manager, and gift sources match
        /// GiftParameter_ID against each container's gift id.
        /// </summary>
        private string TriggerSourceToBase64Image(TikTokTriggerSource.TriggerSource source, ImageContainer[] gifts)
        {
            if (source == null)
            {
                return "";
            }

            BitmapImage bitmap;
            if (source.type != "gift")
            {
                TikTokImageManager imageManager = ServiceProvider.GetInstance().GetTikTokImageManager();
                bitmap = imageManager.GetImage(source.type);
                return BitmapToBase64(bitmap);
            }

            var gift = gifts.FirstOrDefault(item => item.gift?.id == source.GiftParameter_ID);
            bitmap = gift?.image;
            return BitmapToBase64(bitmap);
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG in memory and returns it as base64; a null
        /// bitmap gives an empty string.
        /// </summary>
        private string BitmapToBase64(BitmapImage bitmap)
        {
            if (bitmap == null)
            {
                return "";
            }

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                bytes = ms.ToArray();
            }

            return Convert.ToBase64String(bytes);
        }
    }
}
