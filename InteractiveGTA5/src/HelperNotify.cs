/*
 * Queues short on-screen notices and shows them together as one help-text block refreshed each
 * frame. It also builds the default event message from translations. Notify adds a message to the
 * active list, or to a waiting list when ten are showing or the text would exceed the length
 * limit. OnUpdate counts down active notices, drops expired ones, promotes waiting ones and
 * rebuilds the joined text only when the set changed. DefaultNotify formats an event's translated
 * text with a coloured username, the player character's name and any registered post-processor,
 * then passes it to Notify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EventsIO.Interfaces;
using GTA;
using GTA.UI;
using InteractiveGTA5.Events;
using ModHelper;
using ModHelper.Interfaces;

namespace InteractiveGTA5
{
    public class HelperNotify
    {
        /// <summary>
        /// Active notices are all joined into the displayed text; waiting notices move in first-in,
        /// first-out order as active ones expire.
        /// </summary>
        private readonly List<Message> notices = new List<Message>();
        private readonly List<Message> noticesWaiting = new List<Message>();

        public const string STANDARD_COLOR = "~w~";
        public const int MAX_NOTIFY_LENGTH = 190;
        private const int MAX_NOTIFY_COUNT = 10;
        private const int DEFAULT_ALERT_DURATION_IN_SEC = 4;

        public readonly ITranslation translation;
        /// <summary>
        /// Count and text cached from the last rebuild; they are compared each frame to decide
        /// whether the joined text must be rebuilt.
        /// </summary>
        private int currentMessagesCount;
        private string currentMessage = string.Empty;

        public static bool IsShowNotify { get; private set; } = false;

        public HelperNotify(string baseDirectory)
        {
            translation = new HelperLanguagesFormatted(Tools.logger)
            {
                isLogOnlyEnItems = true,
                isSuppressLogItems = false
            };
            // Translations are loaded once, from langs.data in the given directory.
            translation.InitFromFile(System.IO.Path.Combine(baseDirectory, "langs.data"));
        }

        private readonly Dictionary<string, IPostProcessText> postProcessEvents = new Dictionary<string, IPostProcessText>();

        public void ShowMessageAtStarting()
        {
            GTA.UI.Screen.ShowHelpText("The Chaos Tricks mod is loaded", 5000, true, false);
        }


        public void OnUpdate(float dtInSec)
        {
            try
            {
                InternalOnUpdate(dtInSec);
            }
            catch (Exception e)
            {
                // Only the first 20 update errors are logged, so a failure that repeats every
                // frame cannot flood the log.
                if (logLimit > 0)
                {
                    logLimit--;
                    Tools.LogError($@"AlertService->OnUpdate error: {e}");
                }
            }
        }

        private int logLimit = 20;

        private void InternalOnUpdate(float dtInSec)
        {
            if (notices.Count == 0)
            {
                IsShowNotify = false;
                return;
            }

            IsShowNotify = true;

            // An empty cached text or a changed count forces a rebuild, which picks up notices
            // added by Notify since the last frame.
            bool needShowUpdatedMessage = string.IsNullOrWhiteSpace(currentMessage);
            bool isMessageCountChanged = notices.Count != currentMessagesCount;
            // Iterating backwards keeps indices valid while removing. A notice whose time reaches
            // zero is removed on the following pass, so it lasts about its duration plus one
            // frame.
            for (int i = notices.Count - 1; i >= 0; i--)
            {
                var notice = notices[i];
                if (notice.durationInSec > 0)
                {
                    notice.durationInSec -= dtInSec;
                }
                else
                {
                    needShowUpdatedMessage = true;
                    notices.RemoveAt(i);
                    currentMessagesCount = notices.Count;
                    if (notices.Count < MAX_NOTIFY_COUNT && noticesWaiting.Count > 0)
                    {
                        // One waiting notice is promoted per expired notice. It is appended past
                        // the loop index, so its countdown starts on the next frame.
                        notices.Add(noticesWaiting[0]);
                        noticesWaiting.RemoveAt(0);
                    }
                }
            }

            if (needShowUpdatedMessage || isMessageCountChanged)
            {
                if (notices.Count == 0)
                {
                    currentMessage = string.Empty;
                    currentMessagesCount = 0;
                }
                else
                {
                    // Messages are joined with newlines in arrival order; the constructor argument
                    // is only an initial capacity.
                    var sb = new StringBuilder(notices.Count);
                    foreach (var notice in notices)
                    {
                        sb.Append(notice.message + "\n");
                    }

                    currentMessage = sb.ToString();
                    currentMessagesCount = notices.Count;
                }
            }

            if (!string.IsNullOrWhiteSpace(currentMessage))
            {
                // Help text shown for a single frame must be re-issued every frame, so this runs
                // on each update while text exists.
                Screen.ShowHelpTextThisFrame(currentMessage, false);
            }
        }
        public void Notify(string msg, float dur = DEFAULT_ALERT_DURATION_IN_SEC)
        {
            bool isCountFull = notices.Count >= MAX_NOTIFY_COUNT;
            // Length is measured against the text cached at the last update, so notices added
            // earlier in the same frame are not counted.
            bool isLengthCuted = currentMessage.Length + msg.Length > MAX_NOTIFY_LENGTH;
            bool isWaiting = isCountFull || isLengthCuted;
            
            (isWaiting ? noticesWaiting : notices).Add(new Message
            {
                durationInSec = dur,
                message = msg
            });
        }

        public void DefaultNotify(IEventsData data, int duration = DEFAULT_ALERT_DURATION_IN_SEC)
        {
            Notify(DefaultMessage(data), duration);
        }

        private static readonly string[] nameColors = {"~b~", "~g~", "~y~", "~p~", "~o~"};

        private string DefaultMessage(IEventsData data)
        {
            // A random colour code prefixes the username, and the ~w~ code after the name switches
            // the message back to white.
            string nameColor = nameColors[Tools.rnd.Next(nameColors.Length)];
            
            // A missing translation yields an empty message rather than null.
            string msg = translation.GetTrans(data.EventID, data.Lang) ?? "";

            // %prot% is replaced with the translated name of the current player character.
            if (msg.Contains(@"%prot%"))
            {
                msg = ReplacePlayerName(data, msg);
            }

            msg = PostProcessEvent(msg, data.EventID, data.Lang);

            return nameColor + data.Username + "~w~ " + msg;
        }

        private string ReplacePlayerName(IEventsData data, string msg)
        {
            try
            {
                var id = (PedHash)Game.Player.Character.Model.Hash;
                string playerNameKey;
                // Any model other than the three named characters falls back to a generic
                // protagonist key.
                switch (id)
                {
                    case PedHash.Michael: 
                        playerNameKey = "mod_prot_type_michael";
                        break;
                    case PedHash.Franklin:
                        playerNameKey = "mod_prot_type_franklin";
                        break;
                    case PedHash.Trevor: 
                        playerNameKey = "mod_prot_type_trevor";
                        break;
                    default: 
                        playerNameKey = "mod_prot_type_protagonist"; 
                        break;
                }

                var type = translation.GetTrans(playerNameKey, data.Lang);
                msg = msg.Replace(@"%prot%", type);
            }
            catch (Exception e)
            {
                // On failure the message keeps its %prot% placeholder and is returned as it was.
                Tools.LogError($@"get player type error: {e}");
            }

            return msg;
        }

        /// <summary>
        /// A later registration under the same key replaces the earlier one. Empty keys and null
        /// processors are rejected with a log entry.
        /// </summary>
        public void RegisterPostProcessEvent(string key, IPostProcessText e)
        {
            if (String.IsNullOrEmpty(key) || e == null)
            {
                Tools.LogError($@"RegisterPostProcessEvent invalid arg error for key '{key}'");
                return;
            }

            postProcessEvents[key] = e;
        }

        private string PostProcessEvent(string text, string eventKey, string langKey)
        {
            if (String.IsNullOrEmpty(eventKey) || text == null)
            {
                Tools.LogWarning($@"PostProcessEvent invalid arg error for key '{eventKey}', text {text}");
                return text;
            }

            // Only text for events with a registered processor is changed, and that processor also
            // receives the language key.
            if (postProcessEvents.TryGetValue(eventKey, out var processText))
            {
                return processText.PostProcessText(text, langKey);
            }

            return text;
        }

        /// <summary>
        /// The entry is mutable so the update loop can decrement durationInSec in place.
        /// </summary>
        private class Message
        {
            public float durationInSec;
            public string message;
        }
    }
}
