/*
 * Queues notification messages built from event data and hands them one at a time to a NotifyFade,
 * waiting baseDelay seconds between them. Each message is the user name, a translated
 * "is_activated_by" phrase in white, and the event's translation in its language, all upper-cased;
 * its bad or good type is stored in a dictionary keyed by that text.
 */
using EventsIO.Interfaces;
using forest_mod.Helpers;
using ModHelper;
using ModHelper.Interfaces;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace forest_mod.Services
{
    public class NotifyController
    {
        private readonly Queue<string> notifies = new Queue<string>();
        public float baseDelay = 5f;
        private float delay;
        private string eventBadOrGood;
        /// <summary>
        /// Keyed by the final message, so identical messages share one entry and the latest type
        /// wins; entries are never removed.
        /// </summary>
        private Dictionary<string, string> dictWithBadAndGood = new Dictionary<string, string>();
        private Dictionary<string, List<string>> badEvents;

        public void AddNotifyToQueue(IEventsData data)
        {
            var msg = PrepareMessageForNotify(data);
            CheckBadOrGoodEvent(data, msg);
            notifies.Enqueue(msg);
        }


        private void CheckBadOrGoodEvent(IEventsData data, string msg)
        {
            try
            {
                // The group file is read again on every notification; a missing file or missing
                // "badEvents" group ends in the catch and marks the event good.
                badEvents = HelperGroups.GenerateGroupsFromFiles("badEvents");
                if (badEvents["badEvents"].Contains(data.EventID))
                {
                    dictWithBadAndGood[msg] = "badEvent";
                }
                else
                {
                    dictWithBadAndGood[msg] = "goodEvent";
                }
            }
            catch
            {
                LoggerFactory.Logger.Log("Can't find badEvents file. Default event set goodEvent.");
                dictWithBadAndGood[msg] = "goodEvent";
            }
        }


        private string PrepareMessageForNotify(IEventsData data)
        {
            var trans = TranslationFactory.Instance.GetTrans(data.EventID, data.Lang);
            var isActivatedBy = TranslationFactory.Instance.GetTrans("is_activated_by", data.Lang);
            var name = data.Username;
            var msg = (name + "<color=white>" + isActivatedBy + "</color>" + trans).ToUpper();
            return msg;
        }

        public void ClearQueue()
        {
            notifies.Clear();
        }
        /// <summary>
        /// Counts the delay down by frame time and, once it reaches zero or below, shows the next
        /// message and restarts the delay: 5 s by default, or 31 s after default settings load.
        /// </summary>
        public void Update(NotifyFade notify)
        {
            if (delay > 0f)
            {
                delay -= Time.deltaTime;
                return;
            }
            if (notifies.Count <= 0)
            {
                return;
            }
            LoggerFactory.Logger.Log(notify.name);
            var msgActual = notifies.Dequeue();
            LoggerFactory.Logger.Log("Show notify " + msgActual);
            try
            {
                // A message with no stored type is shown as good.
                eventBadOrGood = dictWithBadAndGood[msgActual];
            }
            catch
            {
                eventBadOrGood = "goodEvent";
            }
            notify.ShowFade(msgActual, eventBadOrGood);
            delay = baseDelay;
        }
    }
}
