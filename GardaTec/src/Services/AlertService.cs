/*
 * Queues short on-screen notices, shows up to ten at once as one help-text block, and removes each
 * one when its time runs out. Notify and NotifyEvent add entries, and send them to a waiting queue
 * when the active list is full or the text would grow too long. OnUpdate runs once per frame with
 * the elapsed seconds: it counts down durations, promotes waiting entries as active ones expire,
 * rebuilds the joined text when the set changes, and redraws it.
 */
using GTA.UI;
using GardaTec.Tools;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EventsIO.Interfaces;

namespace GardaTec.Services
{
    internal class AlertService
    {
        /// <summary>
        /// One notice: its remaining time in seconds, which each update counts down, and its
        /// display text.
        /// </summary>
        private class Message
        {
            public float durationInSec;

            public string message;
        }

        private const string STANDARD_COLOR = "~w~";
        private const int MAX_NOTIFY_COUNT = 10;
        private const int MAX_NOTIFY_LENGTH = 190;
        private const int DEFAULT_ALERT_DURATION_IN_SEC = 4;

        private string currentMessage = string.Empty;
        private readonly List<Message> notices = new List<Message>();
        private readonly List<Message> noticesWaiting = new List<Message>();
        private readonly ITranslation translation;
        /// <summary>
        /// Number of notices joined into currentMessage at the last rebuild; when it differs from
        /// notices.Count, Notify has added entries since then.
        /// </summary>
        private int currentMessagesCount;
        /// <summary>
        /// At most 20 update errors are logged; later failures are swallowed silently.
        /// </summary>
        private int logLimit = 20;

        public AlertService(string baseDirectory)
        {
            // ServiceProvider.inst.logger must exist before construction; translations are read
            // from langs.data in the given directory.
            translation = new HelperLanguagesFormatted(ServiceProvider.inst.logger)
            {
                isLogOnlyEnItems = true,
                isSuppressLogItems = false
            };
            translation.InitFromFile(Path.Combine(baseDirectory, "langs.data"));
        }

        public void ShowMessageAtStarting()
        {
            Screen.ShowHelpText("Chaos Tricks mod is loaded", 5000);
        }

        public void OnUpdate(float dtInSec)
        {
            try
            {
                InternalOnUpdate(dtInSec);
            }
            catch (Exception e)
            {
                if (logLimit > 0)
                {
                    logLimit--;
                    ServiceProvider.inst.logger.LogError($"AlertService->OnUpdate error: {e}");
                }
            }
        }

        private void InternalOnUpdate(float dtInSec)
        {
            if (notices.Count == 0)
            {
                return;
            }

            // An empty cached text forces a rebuild even if nothing expires this frame.
            var haveChangesToShow = string.IsNullOrWhiteSpace(currentMessage);
            var isNewMessageToAdd = notices.Count != currentMessagesCount;

            // Walking backwards keeps RemoveAt from shifting entries not yet visited; a promoted
            // entry is appended past them, so its countdown starts on the next update.
            for (int i = notices.Count - 1; i >= 0; i--)
            {
                var message = notices[i];
                if (message.durationInSec > 0)
                {
                    message.durationInSec -= dtInSec;
                    continue;
                }

                haveChangesToShow = true;
                notices.RemoveAt(i);
                currentMessagesCount = notices.Count;

                // Promotion checks only the active count, not the text length, and takes the
                // oldest waiting entry first.
                if (notices.Count < MAX_NOTIFY_COUNT && noticesWaiting.Count > 0)
                {
                    notices.Add(noticesWaiting[0]);
                    noticesWaiting.RemoveAt(0);
                }
            }

            #region Recalculate notify string

            if (haveChangesToShow || isNewMessageToAdd)
            {
                if (notices.Count == 0)
                {
                    currentMessage = string.Empty;
                    currentMessagesCount = 0;
                }
                else
                {
                    StringBuilder newNotification = new StringBuilder(notices.Count);
                    foreach (var msg in notices)
                    {
                        newNotification.Append(msg.message + "\n");
                    }

                    currentMessage = newNotification.ToString();
                    currentMessagesCount = notices.Count;
                }
            }

            #endregion

            #region Draw notify

            if (!string.IsNullOrWhiteSpace(currentMessage))
            {
                // Help text shown this way lasts one frame, so it is redrawn on every update while
                // any notice is active.
                Screen.ShowHelpTextThisFrame(currentMessage, false);
            }

            #endregion
        }

        private static readonly string[] nameColors = { "~b~", "~g~", "~y~", "~p~", "~o~" };

        public void Notify(string msg, float dur = DEFAULT_ALERT_DURATION_IN_SEC)
        {
            var isMaxCountMessages = notices.Count >= MAX_NOTIFY_COUNT;
            // The length check uses the cached text from the last rebuild, so notices added
            // earlier in the same frame are not counted. Example: 150 cached characters plus a
            // 50-character message gives 200, which is over 190, so the message waits.
            var isMaxLengthMessages = currentMessage.Length + msg.Length > MAX_NOTIFY_LENGTH;
            var collection = isMaxCountMessages || isMaxLengthMessages ? noticesWaiting : notices;

            collection.Add(new Message
            {
                durationInSec = dur,
                message = msg
            });
        }

        public void NotifyEvent(IEventsData data, int duration = DEFAULT_ALERT_DURATION_IN_SEC)
        {
            Notify(DefaultMessage(data) ?? "", duration);
        }

        private string DefaultMessage(IEventsData data)
        {
            // The username gets a random colour token, STANDARD_COLOR resets the colour, and then
            // comes the action text translated by event ID and language.
            string nameCol = nameColors[MathHelper.rnd.Next(nameColors.Length)];
            string action = translation.GetTrans(data.EventID, data.Lang);
            return nameCol + data.Username + STANDARD_COLOR + " " + action;
        }
    }
}
