/*
 * Shows queued notifications one at a time, advancing a per-frame stage machine in Unity's Update
 * and drawing in OnGUI. InitResources must run first: it creates the queue and loads the JSON
 * settings and a background texture per type, and until then Update does nothing. A message stays
 * at the queue head while it passes through show fade, display and hide fade, each timed by a
 * countdown stored in the message. It is then dequeued, and a per-type delay passes before the
 * next one. The subclasses add alpha fading, one also a horizontal slide; UtilityUI holds helpers
 * and a static font cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using utility_plugin.Interfaces;
using plugin_command_manager.NotifyManager.Data;
using plugin_command_manager.Translation;
using utility_plugin;
using Newtonsoft.Json;

namespace plugin_command_manager.NotifyManager
{
    /// <summary>
    /// Owns the queue, settings, textures and stage flags; subclasses override the stage hooks and
    /// OnGUI to animate and draw.
    /// </summary>
    public class TypedNotifyBase : MonoBehaviour
    {
        /// <summary>
        /// Lets Dispose(bool) run its cleanup at most once.
        /// </summary>
        bool isDisposed;
        /// <summary>
        /// When true, GenerateMessage upper-cases the whole composed string, color tags included.
        /// </summary>
        protected bool isUpperCaseText = true;

        /// <summary>
        /// The message on screen stays at the head until it finishes or is stopped, so Count
        /// includes it.
        /// </summary>
        protected ConcurrentQueue<TypedNotifyMessage> messages;
        protected TypedNotifyMessage CurrentMessage { get; private set; }
        protected TypedNotifyParameters CurrentNotifyParameters { get; private set; }
        public TypedNotifySettings Settings { get; protected set; }
        /// <summary>
        /// Keyed by the type field of each parameter entry.
        /// </summary>
        protected Dictionary<string, Texture2D> messageTextures = new Dictionary<string, Texture2D>();

        bool isInitiated;
        /// <summary>
        /// Set by FinishHideAnimation; cleared after Update dequeues the message or when
        /// StopCurrentNotify runs.
        /// </summary>
        bool isMessageProcessed;
        /// <summary>
        /// Remaining gap before the next message: set from the starting message's parameters, but
        /// counted down only while no message is current.
        /// </summary>
        float delayAfterNotify;

        /// <summary>
        /// Walked in order by Update; each Finish/Start transition opens the next stage by clearing
        /// its flag.
        /// </summary>
        bool isShowAnimationStageFinished;
        bool isShowMessageStageFinished;
        bool isHideAnimationStageFinished;
        /// <summary>
        /// Remaining number of Update errors to log; InitResources sets 10, after which Update
        /// exceptions go unreported.
        /// </summary>
        protected int logLimit;
        protected IPluginLogger logger;

        private void Log(string s)
        {
            logger.Log("TypedNotifyBase->" + s);
        }
        
        private void LogDebug(string s)
        {
            logger.LogDebug("TypedNotifyBase->" + s);
        }

        private void LogWarning(string s)
        {
            logger.LogWarning("TypedNotifyBase->" + s);
        }

        private void LogError(string s)
        {
            logger.LogError("TypedNotifyBase->" + s);
        }

        /// <summary>
        /// Logs only while the budget lasts, spending one unit per error.
        /// </summary>
        private void LimitedLogError(string s)
        {
            if (logLimit > 0)
            {
                logger.LogError("TypedNotifyBase->" + s);
                logLimit--;
            }
        }

        /// <summary>
        /// Types without a loaded image get a newly created 2x2 texture rather than null, so
        /// drawing code needs no null check.
        /// </summary>
        protected Texture2D GetMessageTexture(string type)
        {
            if (messageTextures.ContainsKey(type))
            {
                return messageTextures[type];
            }
            else
            {
                return new Texture2D(2, 2);
            }
        }

        protected void LoadFadeSettings(string settingsFilePath)
        {
            try
            {
                Log("LoadFadeSettings: target config file " + settingsFilePath);
                using (StreamReader sr = new StreamReader(settingsFilePath))
                {
                    string settingsJson = sr.ReadToEnd();
                    Settings = JsonConvert.DeserializeObject<TypedNotifySettings>(settingsJson);
                }
            }
            catch (Exception ex)
            {
                LogError(string.Format("LoadFadeSettings: {0}", ex));
            }

            // A read or parse failure leaves Settings as it was; a file holding null or nothing
            // also lands here, so Settings is non-null once this method returns.
            if (Settings == null)
            {
                Settings = new TypedNotifySettings();
            }
        }

        /// <summary>
        /// On failure the error is logged and an empty 2x2 RGBA32 texture is returned, so every
        /// configured type still gets a dictionary entry.
        /// </summary>
        protected Texture2D LoadImage(string imageFilePath)
        {
            try
            {
                var texture = UtilityUI.LoadImage(imageFilePath);
                Log(string.Format("LoadImage: {0}, width {1}, height {2}", imageFilePath, texture.width, texture.height));
                return texture;
            }
            catch (Exception ex)
            {
                LogError(string.Format("LoadImage {0}: {1}", imageFilePath, ex));
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                return texture;
            }
        }

        protected void LoadResources(string folderPath, string fname)
        {
            Log("LoadResources");
            string filePath = Path.Combine(folderPath, fname);
            LoadFadeSettings(filePath);

            // Previously loaded textures are destroyed before the reload.
            ClearMessageTextures();
            if (Settings.notifyParameters != null)
            {
                foreach (var par in Settings.notifyParameters)
                {
                    Log(par.ToString());
                    string messageFilePath = Path.Combine(folderPath, par.imageFileName);
                    Texture2D texture = LoadImage(messageFilePath);
                    // A type name repeated in the settings keeps the texture of its last entry.
                    messageTextures[par.type] = texture;
                    texture.filterMode = FilterMode.Trilinear;
                    texture.anisoLevel = 16;
                }
            }
        }

        /// <summary>
        /// Replacing the queue drops any messages queued before a re-init. isInitiated is set
        /// before loading, so the component runs with default parameters even if loading throws;
        /// subclasses call this before their own font setup.
        /// </summary>
        public virtual void InitResources(IPluginLogger logger, string folderPath, string fname = "notify_settings.json")
        {
            this.logger = logger;
            Log("InitResources");
            try
            {
                //init default
                messages = new ConcurrentQueue<TypedNotifyMessage>();
                CurrentMessage = null;
                CurrentNotifyParameters = new TypedNotifyParameters();
                logLimit = 10;

                isInitiated = true; //emergency exit
                LoadResources(folderPath, fname);

            }
            catch (Exception ex)
            {
                LogError(string.Format("ForcePostInit: {0}", ex));
            }
        }

        protected string ProcessCustomTemplates(string message, string langKey, ITranslation translation)
        {
            try
            {
                // The lazy match keeps tokens apart: "a %template_x% b %template_y%" yields two
                // matches, and each whole token, percent signs included, is the lookup key. Any
                // exception returns the text unexpanded.
                return Regex.Replace(message, "%template_.+?%", s =>
                {
                    return translation.GetTrans(s.Value, langKey);
                });
            }
            catch (Exception ex)
            {
                LogError(string.Format("ProcessCustomTemplates: {0}", ex));
                return message;
            }
        }

        /// <summary>
        /// Template expansion runs after coloring, so template tokens inside the username or the
        /// translation are expanded too. With the default template and colors, user "u" becomes
        /// "&lt;color=#41A05EFF&gt;u&lt;/color&gt;", then a space and the colored translation.
        /// </summary>
        protected string GenerateMessage(EventData eventData, ITranslation translation)
        {
            var parameters = GetTypedNotifyParameters(eventData.eventId);
            string message = translation.GetTrans(eventData.eventId, eventData.langKey);
            string processedMessage = parameters.messageTemplate
                .Replace("%name%", UtilityUI.GetColoredText(eventData.username, parameters.nicknameTextColor))
                .Replace("%message%", UtilityUI.GetColoredText(message, parameters.messageTextColor));

            processedMessage = ProcessCustomTemplates(processedMessage, eventData.langKey, translation);

            if (!isUpperCaseText)
            {
                return processedMessage;
            }

            return processedMessage.ToUpperInvariant();
        }

        /// <summary>
        /// Returns the first entry whose events contain the ID, otherwise the first entry; only a
        /// null or empty list yields a new default instance.
        /// </summary>
        protected TypedNotifyParameters GetTypedNotifyParameters(string eventID)
        {
            TypedNotifyParameters[] notfyTypes = Settings.notifyParameters;
            if ((notfyTypes == null) || (notfyTypes.Length == 0))
            {
                LogWarning("GetTypedNotifyParameters: notify types empty (use default)");
                return new TypedNotifyParameters();
            }

            foreach (var notifyType in notfyTypes)
            {
                if (notifyType.events?.Contains(eventID) ?? false)
                {
                    return notifyType;
                }
            }
            return notfyTypes[0];
        }

        /// <summary>
        /// Queued messages carry a type name, so a name match wins; a string matching no name is
        /// retried as an event ID, which ends at the first entry if nothing matches.
        /// </summary>
        private TypedNotifyParameters GetParametersForMessageType(string messageType)
        {
            var byType = Settings.notifyParameters?.FirstOrDefault(p => p.type == messageType);
            return byType ?? GetTypedNotifyParameters(messageType);
        }

        public void AddNotifyToQueue(EventData eventData, ITranslation translation)
        {
            if (eventData == null)
            {
                LogWarning("AddNotifyToQueue: eventData is null");
            }

            if (translation == null)
            {
                LogWarning("AddNotifyToQueue: translation is null");
            }

            // Parameters are resolved by event ID here for the type and durations, and again
            // inside GenerateMessage for the template and colors; both calls give the same entry.
            var parameters = GetTypedNotifyParameters(eventData.eventId);
            AddNotifyToQueue(
                new TypedNotifyMessage(
                        GenerateMessage(eventData, translation)
                        , parameters.type
                        , parameters.showMessageDuration
                        , parameters.showFadeAnimationDuration
                        , parameters.hideFadeAnimationDuration));
        }

        public void AddNotifyToQueue(string message, string type)
        {
            // The string is matched against event lists to get the durations, while Update later
            // picks display parameters by type name first.
            var parameters = GetTypedNotifyParameters(type);
            AddNotifyToQueue(
                    new TypedNotifyMessage(message
                            , type
                            , parameters.showMessageDuration
                            , parameters.showFadeAnimationDuration
                            , parameters.hideFadeAnimationDuration));
        }


        /// <summary>
        /// Requires InitResources; a null message is rejected, and any other message waits behind
        /// the current one.
        /// </summary>
        public void AddNotifyToQueue(TypedNotifyMessage notifyMessage)
        {
            if (!isInitiated)
            {
                LogError("AddNotifyToQueue: attempt to use the manager before init completed");
                return;
            }

            if (notifyMessage == null)
            {
                LogError("AddNotifyToQueue: message is null");
                return;
            }

            messages.Enqueue(notifyMessage);
            Log(string.Format("AddNotifyToQueue add new notify message: {0}. Total {1}.", notifyMessage.message, messages.Count));
        }

        public void ClearNotifyQueue()
        {
            if (!isInitiated)
            {
                return;
            }

            // A new queue replaces the old one, so the message on screen keeps playing but is no
            // longer the head, and Update dequeues nothing for it.
            messages = new ConcurrentQueue<TypedNotifyMessage>();
        }

        /// <summary>
        /// Marks all stages finished without setting isMessageProcessed and removes the stopped
        /// message from the queue head, so the next Update picks up the following one.
        /// </summary>
        public void StopCurrentNotify()
        {
            if (CurrentMessage != null && messages.TryPeek(out TypedNotifyMessage head) && head == CurrentMessage)
            {
                messages.TryDequeue(out TypedNotifyMessage _);
            }
            // With no current message, the next Update takes the idle path and still waits out the
            // delay that was set when the stopped message began.
            CurrentMessage = null;
            isShowAnimationStageFinished = true;
            isShowMessageStageFinished = true;
            isHideAnimationStageFinished = true;
            isMessageProcessed = false;
        }

        /// <summary>
        /// Called every frame a message is current, before its stage step.
        /// </summary>
        protected virtual void UpdateOnMessage()
        {
        }

        protected void Update()
        {
            try
            {
                if (!isInitiated)
                {
                    return;
                }

                // Idle path: wait out the delay, then start the head without dequeuing it.
                // Starting uses up the frame, so the first stage step runs on the next frame.
                if (CurrentMessage == null)
                {
                    if (delayAfterNotify > 0f)
                    {
                        delayAfterNotify -= Time.deltaTime;
                        return;
                    }

                    if (messages.Count <= 0)
                    {
                        return;
                    }

                    if (!messages.TryPeek(out TypedNotifyMessage msg))
                    {
                        return;
                    }

                    CurrentMessage = msg;
                    CurrentNotifyParameters = GetParametersForMessageType(CurrentMessage.messageType);
                    // Any negative remainder from the previous wait is overwritten here.
                    delayAfterNotify = CurrentNotifyParameters.delayAfterNotify;
                    StartShowAnimation();
                    return;
                }

                UpdateOnMessage();

                // One stage advances per frame, in order; a stage whose countdown has run out
                // makes its transition this frame, and the next stage begins counting on the
                // following frame.
                if (!isShowAnimationStageFinished)
                {
                    UpdateProcessShowAnimation();
                }
                else if (!isShowMessageStageFinished)
                {
                    UpdateProcessNoAnimationStage();
                }
                else if (!isHideAnimationStageFinished)
                {
                    UpdateProcessHideAnimation();
                }

                // Checked in the frame the hide stage ends; WindowCaptureNotify's override also
                // waits for its slide to settle.
                if (IsMessageProcessed())
                {
                    // Only when it is still the head: a cleared queue may hold new messages.
                    if (messages.TryPeek(out TypedNotifyMessage head) && head == CurrentMessage)
                    {
                        messages.TryDequeue(out TypedNotifyMessage _);
                    }
                    CurrentMessage = null;
                    isMessageProcessed = false;
                }
            }
            catch (Exception ex)
            {
                // An exception abandons this frame's step, and the same state is retried next
                // frame; only the first logLimit failures are logged.
                LimitedLogError(string.Format("Update: {0}", ex));
            }
        }

        /// <summary>
        /// Counts down the message's own field: 1.0 s at 60 fps takes about 60 frames before a
        /// frame sees the value at or below zero and finishes the stage. A zero duration finishes
        /// on the first frame.
        /// </summary>
        protected virtual void UpdateProcessShowAnimation()
        {
            if (CurrentMessage.showFadeAnimationDuration > 0)
            {
                CurrentMessage.showFadeAnimationDuration -= Time.deltaTime;
                return;
            }

            FinishShowAnimation();
        }

        /// <summary>
        /// SetActiveNotify's hide_with_animation sets this duration to zero, which jumps straight
        /// to the hide stage.
        /// </summary>
        protected virtual void UpdateProcessNoAnimationStage()
        {
            if (CurrentMessage.showMessageDuration > 0)
            {
                CurrentMessage.showMessageDuration -= Time.deltaTime;
                return;
            }

            StartHideAnimation();
        }

        protected virtual void UpdateProcessHideAnimation()
        {
            if (CurrentMessage.hideFadeAnimationDuration > 0)
            {
                CurrentMessage.hideFadeAnimationDuration -= Time.deltaTime;
                return;
            }

            FinishHideAnimation();
        }

        protected virtual void Start()
        {
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnGUI()
        {
        }

        protected virtual void StartShowAnimation()
        {
            isShowAnimationStageFinished = false;
            LogDebug("StartShowAnimation");
        }

        /// <summary>
        /// The previous message leaves isShowMessageStageFinished true, so it must be cleared here
        /// for the display stage to run.
        /// </summary>
        protected virtual void FinishShowAnimation()
        {
            isShowAnimationStageFinished = true;
            isShowMessageStageFinished = false;

            LogDebug("FinishShowAnimation");
        }

        /// <summary>
        /// Display is marked finished here too; otherwise Update's else-if chain would keep
        /// choosing the display stage.
        /// </summary>
        protected virtual void StartHideAnimation()
        {
            isHideAnimationStageFinished = false;
            isShowMessageStageFinished = true;
            LogDebug("StartHideAnimation");
        }

        /// <summary>
        /// Setting isMessageProcessed lets Update dequeue the message in this same frame.
        /// </summary>
        protected virtual void FinishHideAnimation()
        {
            isHideAnimationStageFinished = true;
            isMessageProcessed = true;
            LogDebug("FinishHideAnimation");
        }

        protected virtual bool IsMessageProcessed()
        {
            return isMessageProcessed;
        }


        /// <summary>
        /// The class does not implement IDisposable, so this must be called explicitly; it destroys
        /// the textures and skips the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Entries stay in the dictionary after their textures are destroyed; LoadResources
        /// overwrites those whose type is still configured.
        /// </summary>
        protected virtual void ClearMessageTextures()
        {
            if (messageTextures != null)
            {
                foreach (var item in messageTextures.Values)
                {
                    item.hideFlags = HideFlags.HideAndDontSave;
                    Destroy(item);
                }
            }
        }

        /// <summary>
        /// Textures are Unity objects, so they are destroyed only on the explicit path; the
        /// finalizer path just drops the dictionary reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                ClearMessageTextures();
            }
            messageTextures = null;

            isDisposed = true;
        }

        ~TypedNotifyBase()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Slides the box in from the right while fading it, with left-aligned text kept in its
    /// original case; SetActiveNotify swaps whatever is shown for a window-caption message.
    /// </summary>
    public class WindowCaptureNotify : TypedNotifyBase
    {
        float currentAlpha;
        float targetAlpha;
        float targetAnimationX;
        /// <summary>
        /// Horizontal offset as a fraction of the box width: 1 is one full width right of the
        /// resting spot and 0 is in place. Starting at 1 makes the first message slide in.
        /// </summary>
        float currentAnimationX = 1.0f;

        public WindowCaptureNotify()
        {
        }

        private void LogError(string s)
        {
            logger.LogError("WindowCaptureNotify->" + s);
        }

        /// <summary>
        /// Steps alpha by deltaTime / baseDuration per frame, so a full 0-to-1 change takes
        /// baseDuration seconds; 1 s at 60 fps steps about 0.0167. A zero duration with nonzero
        /// deltaTime gives an infinite step and reaches the target at once.
        /// </summary>
        protected virtual void SetupAlpha(float baseDuration)
        {
            if (!Mathf.Approximately(currentAlpha, targetAlpha))
            {
                currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, Time.deltaTime / baseDuration);
            }
        }

        protected override void UpdateProcessShowAnimation()
        {
            SetupAlpha(CurrentNotifyParameters.showFadeAnimationDuration);

            base.UpdateProcessShowAnimation();
        }

        protected override void UpdateProcessNoAnimationStage()
        {
            // By this stage alpha is normally at or near 1, so this only completes a fade the show
            // stage left short, at the display-duration rate.
            SetupAlpha(CurrentNotifyParameters.showMessageDuration);

            base.UpdateProcessNoAnimationStage();
        }

        protected override void UpdateProcessHideAnimation()
        {
            SetupAlpha(CurrentNotifyParameters.hideFadeAnimationDuration);

            base.UpdateProcessHideAnimation();
        }

        /// <summary>
        /// Unity calls Start before the component's first Update, not at creation, so messages
        /// generated before then are still upper-cased.
        /// </summary>
        protected override void Start()
        {
            isUpperCaseText = false;
        }

        protected override void StartShowAnimation()
        {
            base.StartShowAnimation();

            targetAlpha = 1.0f;
            // Slide toward the resting position while fading in.
            targetAnimationX = 0.0f;
        }

        protected override void StartHideAnimation()
        {
            base.StartHideAnimation();

            targetAlpha = 0.0f;
            // Slide back out to the right while fading out.
            targetAnimationX = 1.0f;
        }

        protected override void UpdateOnMessage()
        {
            base.UpdateOnMessage();
            // The slide advances every frame a message is current, whatever the stage, at the
            // moveAnimationDurationX rate.
            SetupAnimationXCoeff(CurrentNotifyParameters.moveAnimationDurationX);
        }

        protected void SetupAnimationXCoeff(float baseDuration)
        {
            if (!Mathf.Approximately(currentAnimationX, targetAnimationX))
            {
                currentAnimationX = Mathf.MoveTowards(currentAnimationX, targetAnimationX, Time.deltaTime / baseDuration);
            }
        }

        /// <summary>
        /// The message is dequeued only once the hide fade is done and the slide has returned to 1.
        /// A slide longer than the hide fade keeps the message current, though invisible, until
        /// then.
        /// </summary>
        protected override bool IsMessageProcessed()
        {
            return base.IsMessageProcessed() && Mathf.Approximately(currentAnimationX, targetAnimationX);
        }

        protected string GetFadedText(string text)
        {
            // GetColoredText emits opaque tags ending in "FF>", and this swaps that byte for the
            // current alpha: 0.5 gives (int)127.5 = 127 = "7F".
            string alphaStr = ((int)(255 * currentAlpha)).ToString("X2");
            return text.Replace("FF>", alphaStr + ">");
        }

        protected override void OnGUI()
        {
            base.OnGUI();
            var par = CurrentNotifyParameters;
            // Nothing is drawn when notifications are globally off, no message is current, or the
            // type is disabled; missing parameters count as disabled.
            if (
                (Settings.isDisableNotify)
                || (CurrentMessage == null)
                || (par?.isDisabled ?? true))
            {
                return;
            }
            // Backup GUI settings.
            var prevMatrix = GUI.matrix;

            // The alpha in GUI.color fades the background texture, and the same color becomes the
            // style's text color below.
            Color color = GUI.color;
            color.a = currentAlpha;
            GUI.color = color;

            var texture = GetMessageTexture(CurrentMessage.messageType);
            // Scale against 2560x1440: at 1920x1080 both factors are 0.75, so a 400x100 image
            // draws as 300x75.
            float scrFactorW = UtilityUI.CalcScreenFactor(
                                    UtilityUI.StandardScreenWidth
                                    , Screen.width);
            float scrFactorH = UtilityUI.CalcScreenFactor(
                                    UtilityUI.StandardScreenHeight
                                    , Screen.height);

            float width = texture.width * scrFactorW;
            float height = texture.height * scrFactorH;

            float animationX = width * currentAnimationX;
            // With that 300x75 box at 1920x1080 and default offsets, x = (1920 - 300) * 0.5 = 810
            // plus the slide, and y = (1080 - 75) * 0.05 = 50.25.
            Rect position = new Rect()
            {
                x = (Screen.width - width) * (0.5f + par.notifyHorizontalOffset) + animationX,
                y = (Screen.height - height) * (0.5f + par.notifyVerticalOffset),
                width = width,
                height = height,
            };
            // Font size uses the smaller factor and padding the larger: the default 19 at 0.75
            // gives (int)14.25 = 14.
            float minFactor = Math.Min(scrFactorW, scrFactorH);
            float maxFactor = Math.Max(scrFactorW, scrFactorH);
            int fontSize = (int)(par.fontSize * minFactor);
            GUIStyle style = new GUIStyle(GUI.skin.label)
            {
                fontSize = fontSize,
                alignment = TextAnchor.MiddleLeft,
                richText = true,
                fixedWidth = width,
                fixedHeight = height
            };

            // Looked up in the cache each frame; if no font is found or created, the skin's label
            // font stays.
            var font = UtilityUI.GetFont(par.fontPath, fontSize, LogError);
            if (font != null)
            {
                style.font = font;
            }

            style.padding.top = (int)(par.textPadding.top * maxFactor);
            style.padding.bottom = (int)(par.textPadding.bottom * maxFactor);
            style.padding.left = (int)(par.textPadding.left * maxFactor);
            style.padding.right = (int)(par.textPadding.right * maxFactor);

            style.normal.textColor = color;
            GUI.DrawTexture(position, texture);
            GUI.Label(
                    position
                    , GetFadedText(CurrentMessage.message)
                    , style);

            // Restore GUI settings.
            GUI.matrix = prevMatrix;
        }

        /// <summary>
        /// With no default for fname here, calls through a WindowCaptureNotify reference must pass
        /// it. Each type's font is preloaded from Resources under its bare fontPath, and GetFont
        /// then returns that font for any size instead of creating an OS font. A failing entry is
        /// logged and the rest continue.
        /// </summary>
        public override void InitResources(IPluginLogger logger, string folderPath, string fname)
        {
            logger.Log("WindowCaptureNotify->InitResources starts");

            base.InitResources(logger, folderPath, fname);

            try
            {
                foreach (var par in Settings.notifyParameters)
                {
                    try
                    {
                        string font = par.fontPath;
                        if (!UtilityUI.IsFontLoaded(font, par.fontSize))
                        {
                            UtilityUI.AddFont(Resources.Load<Font>(font), font);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(string.Format("InitResources: {0}", ex));
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(string.Format("PostInit: {0}", ex));
            }
        }

        /// <summary>
        /// hide_with_animation zeroes a remaining display time over 1 s, so the hide fade starts
        /// once the display stage is reached; 1 s or less is left to run. Any other type becomes
        /// the event ID of a new message whose username is the window caption.
        /// </summary>
        public void SetActiveNotify(string windowCaption, string notifyType, string langKey, ITranslation translation)
        {
            if (notifyType == "hide_with_animation")
            {
                var msg = CurrentMessage;
                if (msg != null)
                {
                    if (msg.showMessageDuration > 1)
                    {
                        msg.showMessageDuration = 0;
                    }
                }
            }
            else
            {
                // ClearNotifyQueue runs first, so StopCurrentNotify finds an empty queue and
                // dequeues nothing; the stopped message went with the old queue.
                if ((messages != null) && (messages.Count > 0))
                {
                    ClearNotifyQueue();
                    StopCurrentNotify();
                }

                EventData evd = new EventData()
                {
                    eventId = notifyType,
                    username = windowCaption,
                    langKey = langKey
                };
                AddNotifyToQueue(evd, translation);
            }
        }


    }

    /// <summary>
    /// Same stage flow as the base with alpha fading only: centered text, upper-cased by default,
    /// and no slide.
    /// </summary>
    public class TypedNotifyOnGUI : TypedNotifyBase
    {
        float currentAlpha;
        float targetAlpha;

        public TypedNotifyOnGUI()
        {
        }

        private void LogError(string s)
        {
            logger.LogError("TypedNotifyOnGUI->" + s);
        }

        /// <summary>
        /// Keeps the default settings file name and preloads fonts the same way as
        /// WindowCaptureNotify.
        /// </summary>
        public override void InitResources(IPluginLogger logger, string folderPath, string fname = "notify_settings.json")
        {
            base.InitResources(logger, folderPath, fname);

            try
            {
                foreach (var par in Settings.notifyParameters)
                {
                    try
                    {
                        string font = par.fontPath;
                        if (!UtilityUI.IsFontLoaded(font, par.fontSize))
                        {
                            UtilityUI.AddFont(Resources.Load<Font>(font), font);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(string.Format("InitResources: {0}", ex));
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(string.Format("PostInit: {0}", ex));
            }
        }

        protected virtual void SetupAlpha(float baseDuration)
        {
            if (!Mathf.Approximately(currentAlpha, targetAlpha))
            {
                currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, Time.deltaTime / baseDuration);
            }
        }

        protected override void UpdateProcessShowAnimation()
        {
            SetupAlpha(CurrentNotifyParameters.showFadeAnimationDuration);
            
            base.UpdateProcessShowAnimation();
        }

        protected override void UpdateProcessNoAnimationStage()
        {
            SetupAlpha(CurrentNotifyParameters.showMessageDuration);

            base.UpdateProcessNoAnimationStage();
        }

        protected override void UpdateProcessHideAnimation()
        {
            SetupAlpha(CurrentNotifyParameters.hideFadeAnimationDuration);

            base.UpdateProcessHideAnimation();
        }

        protected override void StartShowAnimation()
        {
            base.StartShowAnimation();

            targetAlpha = 1.0f;
        }

        protected override void StartHideAnimation()
        {
            base.StartHideAnimation();

            targetAlpha = 0.0f;
        }

        protected string GetFadedText(string text)
        {
            string alphaStr = ((int)(255 * currentAlpha)).ToString("X2");
            return text.Replace("FF>", alphaStr + ">");
        }

        protected override void OnGUI()
        {
            base.OnGUI();
            var par = CurrentNotifyParameters;
            if (
                (Settings.isDisableNotify)
                || (CurrentMessage == null)
                || (par?.isDisabled ?? true))
            {
                return;
            }
            // Backup GUI settings.
            var prevMatrix = GUI.matrix;

            Color color = GUI.color;
            color.a = currentAlpha;
            GUI.color = color;

            var texture = GetMessageTexture(CurrentMessage.messageType);
            float scrFactorW = UtilityUI.CalcScreenFactor(
                                    UtilityUI.StandardScreenWidth
                                    , Screen.width);
            float scrFactorH = UtilityUI.CalcScreenFactor(
                                    UtilityUI.StandardScreenHeight
                                    , Screen.height);

            float width = texture.width * scrFactorW;
            float height = texture.height * scrFactorH;

            // Placed by the offsets alone, with no slide term.
            Rect position = new Rect()
            {
                x = (Screen.width - width) * (0.5f + par.notifyHorizontalOffset),
                y = (Screen.height - height) * (0.5f + par.notifyVerticalOffset),
                width = width,
                height = height,
            };
            float minFactor = Math.Min(scrFactorW, scrFactorH);
            float maxFactor = Math.Max(scrFactorW, scrFactorH);
            int fontSize = (int)(par.fontSize * minFactor);
            GUIStyle style = new GUIStyle(GUI.skin.label)
            {
                fontSize = fontSize,
                alignment = TextAnchor.MiddleCenter,
                richText = true,
                fixedWidth = width,
                fixedHeight = height
            };

            var font = UtilityUI.GetFont(par.fontPath, fontSize, LogError);
            if (font != null)
            {
                style.font = font;
            }

            style.padding.top = (int)(par.textPadding.top * maxFactor);
            style.padding.bottom = (int)(par.textPadding.bottom * maxFactor);
            style.padding.left = (int)(par.textPadding.left * maxFactor);
            style.padding.right = (int)(par.textPadding.right * maxFactor);

            style.normal.textColor = color;
            GUI.DrawTexture(position, texture);
            GUI.Label(
                    position
                    , GetFadedText(CurrentMessage.message)
                    , style);

            // Restore GUI settings.
            GUI.matrix = prevMatrix;
        }
    }

    /// <summary>
    /// Root object of the settings JSON; isDisableNotify stops drawing in both subclasses while
    /// Update still moves messages through their stages.
    /// </summary>
    public class TypedNotifySettings
    {
        public bool isDisableNotify;
        /// <summary>
        /// Starts empty, but the JSON can set it to null; LoadResources and the parameter lookups
        /// check for that.
        /// </summary>
        public TypedNotifyParameters[] notifyParameters = new TypedNotifyParameters[0];

        public override string ToString()
        {
            if (notifyParameters == null)
            {
                return "TypedNotifySettings: not found notifyParameters";
            }
            // Each entry is preceded by a "notifyParameters:" line; a null entry adds an empty
            // line.
            var result = string.Format("{0}={1}", nameof(isDisableNotify), isDisableNotify);
            foreach (var item in notifyParameters)
            {
                result = String.Join(Environment.NewLine,
                            result
                            , "notifyParameters:"
                            , item?.ToString()
                            );
            }
            return result;
        }
    }

    internal static class UtilityUI
    {
        /// <summary>
        /// Reference resolution against which sizes, offsets and fonts are scaled.
        /// </summary>
        public static int StandardScreenWidth { get { return 2560; } }
        public static int StandardScreenHeight { get { return 1440; } }

        /// <summary>
        /// Static, so every notifier shares it. Keys are either a bare path from AddFont, valid for
        /// any size, or "path_size" from GetFont; entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        /// <summary>
        /// Null or empty text gives "" with no tag; otherwise ToHtmlStringRGBA writes eight hex
        /// digits, e.g. (65, 160, 94, 255) becomes 41A05EFF.
        /// </summary>
        public static string GetColoredText(string text, Color32 color)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            string colorStr = ColorUtility.ToHtmlStringRGBA(color);
            return "<color=#" + colorStr + ">" + text + "</color>";
        }

        /// <summary>
        /// Texture2D.LoadImage replaces the 2x2 placeholder's size and pixels with the decoded
        /// bytes; a missing file throws from ReadAllBytes, and the caller handles it.
        /// </summary>
        public static Texture2D LoadImage(string imageFilePath)
        {
            byte[] imageBytes = File.ReadAllBytes(imageFilePath);
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(imageBytes);

            return texture;
        }

        /// <summary>
        /// Ratio of current to reference size, e.g. 1080 against 1440 gives 0.75; equal sizes give
        /// exactly 1.
        /// </summary>
        public static float CalcScreenFactor(int baseScreenSize, int currentScreenSize)
        {
            if (baseScreenSize != currentScreenSize)
            {
                return (float)currentScreenSize / baseScreenSize;
            }
            return 1.0f;
        }

        /// <summary>
        /// Looks up the bare path first, then "path_size", and only then asks the OS for a font
        /// with that name and size. The result is cached, so path "X" at size 14 is stored as
        /// "X_14". Errors, including a null path, are logged and yield null.
        /// </summary>
        public static Font GetFont(string path, int size, Action<string> logError)
        {
            try
            {
                if (fonts.ContainsKey(path))
                {
                    return fonts[path];
                }
                string key = string.Format("{0}_{1}", path, size);
                if (fonts.ContainsKey(key))
                {
                    return fonts[key];
                }

                Font f = Font.CreateDynamicFontFromOSFont(path, size);
                if (f != null)
                {
                    fonts.Add(key, f);
                }
                return f;
            }
            catch (Exception ex)
            {
                logError?.Invoke(string.Format("GetFont: {0}", ex));
            }
            return null;
        }

        /// <summary>
        /// Uses the same two-key scheme as GetFont.
        /// </summary>
        public static bool IsFontLoaded(string path, int size)
        {
            if (fonts.ContainsKey(path))
            {
                return true;
            }
            string key = string.Format("{0}_{1}", path, size);
            return fonts.ContainsKey(key);
        }

        public static void AddFont(Font font, string path)
        {
            if ((font == null) || (string.IsNullOrEmpty(path)))
            {
                return;
            }
            // Stored under the bare path, replacing any earlier font there, so it serves every
            // size.
            fonts[path] = font;
        }
    }
}
