using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using ModHelperUnity.Data;
using ModHelperUnity.Utilities;
using UnityEngine;
using ILogger = ModHelper.Interfaces.ILogger;

namespace ModHelperUnity.TypedNotify
{
    /// <summary>
    /// Base implementation for typed notify rule
    /// </summary>
    public abstract class TypedNotifyBase : MonoBehaviour
    {
        /// <summary>
        /// Used when PostInit gets no file name.
        /// </summary>
        protected const string DEFAULT_SETTINGS_FNAME = "notify_settings.data";
        protected const string DEFAULT_SETTINGS_FOLDER = "ChaosTricks_InteractiveModData";

        // Settings for type notify converter
        public TypedNotifySettings Settings { get; protected set; }

        // Actual type notify that displaing in gui
        protected TypedNotifyMessage CurrentMessage { get; private set; }

        // Cached params
        protected TypedNotifyParameters CurrentNotifyParameters { get; private set; }

        // Message texture pool for providing speed and optimize memory using (avoid loading image for each notify)
        protected Dictionary<string, Texture2D> messageTextures = new Dictionary<string, Texture2D>();

        // Notify message queue
        private Queue<TypedNotifyMessage> messages;

        // Flag that define completed init
        private bool isInitiated = false;

        // Work process status
        private bool isMessageProcessed = false;
        /// <summary>
        /// Loaded when a message starts but counted down only while no message is current, so it
        /// becomes the gap after that message ends.
        /// </summary>
        private float delayAfterNotify = 0;
        private bool isShowAnimationStageFinished = false;
        private bool isShowMessageStageFinished = false;
        private bool isHideAnimationStageFinished = false;

        // Log limiter
        protected int logLimit;

        /// <summary>
        /// Log function
        /// </summary>
        protected virtual void Log(object obj)
        {
            logger?.LogInfo($"TypedNotifyBase: {obj}");
        }

        /// <summary>
        /// Log function with limitation log count value (use logLimit=0 for disabling logging)
        /// </summary>
        protected virtual void LimitedLogError(object obj)
        {
            // logLimit is reset to 10 by InternalPostInit. After 10 errors, further errors are
            // dropped.
            if (logLimit > 0 && logger != null)
            {
                logger.LogError($"TypedNotifyBase: {obj}");
                --logLimit;
            }
        }

        // Link to logger
        protected ILogger logger = null;

        /// <summary>
        /// Post init function
        /// Requires for settings loaded (and resources)
        /// </summary>
        /// <param name="reader">Json file reader from mod loader</param>
        /// <param name="settingsFileName">File name for settings config</param>
        /// <param name="settingsFolderPath">Folder name for settings and images</param>
        /// <param name="logger">Logger instance</param>
        /// <param name="customFileReader">Read file from files or resources inside assembly</param>
        public virtual void PostInit(IJsonReader reader, string settingsFileName = DEFAULT_SETTINGS_FNAME, string settingsFolderPath = DEFAULT_SETTINGS_FOLDER, ILogger logger = null, Func<string, byte[]> customFileReader = null)
        {
            // Skip if init already completed
            if (isInitiated)
            {
                // Only the first call has any effect; later calls with other settings are ignored.
                return;
            }
            // Set before loading, so the manager counts as initiated even if resource loading
            // fails.
            isInitiated = true;
            InternalPostInit(reader, settingsFileName, settingsFolderPath, logger, customFileReader);
        }

        /// <summary>
        /// Internal post init call
        /// Need requires to avoid errors where is some instance not initiated
        /// </summary>
        protected virtual void InternalPostInit(IJsonReader reader, string settingsFileName, string settingsFolderPath, ILogger logger = null, Func<string, byte[]> customFileReader = null)
        {
            try
            {
                this.logger = logger;

                // Create notify queue
                messages = new Queue<TypedNotifyMessage>();
                // The queue and parameters are created before LoadResources, so a failed load
                // still leaves a working queue.
                CurrentMessage = null;
                CurrentNotifyParameters = new TypedNotifyParameters();
                logLimit = 10;

                LoadResources(reader, settingsFileName, settingsFolderPath, customFileReader);
            }
            catch (Exception ex)
            {
                Log($"ForcePostInit error: {ex}");
            }

            Log("post init completed");
        }

        /// <summary>
        /// Load resources form assets
        /// </summary>
        protected void LoadResources(IJsonReader reader, string settingsFileName, string settingsFolderPath, Func<string, byte[]> customFileReader = null)
        {
            Log($"LoadResources");
            // With a null folder the file name is used as given.
            string pathToSettings = settingsFolderPath == null ? settingsFileName : Path.Combine(settingsFolderPath, settingsFileName);
            LoadFadeSettings(pathToSettings, reader, customFileReader);

            // Load all work resources
            ClearMessageTextures();

            if (Settings.notifyParameters != null)
            {
                foreach (var type in Settings.notifyParameters)
                {
                    Log(type.ToString());

                    // A null imageFileName makes Path.Combine throw, which stops the loop. The
                    // exception is caught in InternalPostInit, and later types get no texture.
                    string pathToImage = settingsFolderPath == null ? type.imageFileName : Path.Combine(settingsFolderPath, type.imageFileName);
                    var textImage = LoadImage(pathToImage, customFileReader);
                    // Textures are keyed by type name. A duplicate type replaces the earlier
                    // entry.
                    messageTextures[type.type] = textImage;
                    textImage.filterMode = FilterMode.Trilinear;
                    textImage.anisoLevel = 16;
                }
            }
        }

        /// <summary>
        /// Load fonts and images from assets and save to static variable
        /// Only once time (for avoid reload if count of events was changed)
        /// </summary>
        /// <param name="settingsFilePath">Path to json settings file</param>
        /// <param name="reader">Json file reader from mod loader</param>
        protected void LoadFadeSettings(string settingsFilePath, IJsonReader reader, Func<string, byte[]> customFileReader = null)
        {
            try
            {
                // Without a custom reader the JSON reader opens the file itself. Otherwise the
                // bytes are decoded as UTF-8 and parsed from a string.
                if (customFileReader == null)
                {
                    Settings = reader.FromFile<TypedNotifySettings>(settingsFilePath);
                }
                else
                {
                    byte[] result = customFileReader(settingsFilePath);
                    var rawStringValue = Encoding.UTF8.GetString(result);
                    Settings = reader.FromString<TypedNotifySettings>(rawStringValue);
                }
            }
            catch (Exception ex)
            {
                Log($"LoadFadeSettings error: {ex}");
            }

            // Any read or parse failure leaves default settings: notifications enabled and no
            // notify types.
            if (Settings == null)
                Settings = new TypedNotifySettings();
        }

        /// <summary>
        /// Read image data using custom function that return raw binary file
        /// </summary>
        /// <param name="imageFilePath">Path to image from root game folder</param>
        /// <param name="customFileReader">Custom reader that allow to read file what include into game files</param>
        protected Texture2D LoadImage(string imageFilePath, Func<string, byte[]> customFileReader = null)
        {
            try
            {
                var texture2D = HelperUI.LoadImage(imageFilePath, customFileReader);
                Log($"LoadImage {imageFilePath}: width {texture2D.width}, height {texture2D.height}");
                return texture2D;
            }
            catch (Exception ex)
            {
                Log($"LoadImage {imageFilePath} error: {ex}");
            }

            // On failure a 2x2 placeholder texture is returned so callers never receive null.
            return new Texture2D(2, 2, TextureFormat.RGBA32, false);
        }

        /// <summary>
        /// Process custom event templates
        /// Can be overrided in children classes
        /// </summary>
        protected virtual string ProcessCustomTemplates(string message, IEventsData eventData, ITranslation translation)
        {
            try
            {
                // The lazy ".+?" gives "%template_a% and %template_b%" two matches, not one. The
                // whole match, including the % signs, is the translation key. On any exception the
                // message is returned unchanged.
                return Regex.Replace(message, @"%template_.+?%", (Match s) =>
                {
                    return translation.GetTrans(s.Value, eventData.Lang, "missed_text");
                });
            }
            catch (Exception ex)
            {
                Log($"ProcessCustomTemplates error: {ex}");
                return message;
            }
        }

        /// <summary>
        /// Generate message for current event
        /// Placeholders:
        ///  %name%
        ///  %message%
        ///  %template_<my tags>%
        /// </summary>
        protected virtual string GenerateMessage(IEventsData eventData, ITranslation translation)
        {
            var eventParameters = GetTypedNotifyParameters(eventData);

            string text = translation.GetTrans(eventData.EventID, eventData.Lang, "missed_text");
            // %name% is replaced first, so the inserted username also goes through the %message%
            // replacement and then through template expansion.
            string rawRes = eventParameters.messageTemplate
                .Replace(@"%name%",
                    HelperUI.GetColoredText(eventData.Username, eventParameters.nicknameTextColor))
                .Replace(@"%message%",
                    HelperUI.GetColoredText(text, eventParameters.messageTextColor));
            return ProcessCustomTemplates(rawRes, eventData, translation);
        }

        /// <summary>
        /// Get cached param around found index by type
        /// If not found, return default instance
        /// </summary>
        public virtual TypedNotifyParameters GetTypedNotifyParameters(string type)
        {
            TypedNotifyParameters[] source = Settings.notifyParameters;
            if (source == null || source.Length == 0)
            {
                Log("warning, notify types empty (use default)");
                return new TypedNotifyParameters();
            }

            foreach (var i in source)
            {
                if (i.type == type)
                    return i;
            }

            // An unmatched type gets the first configured entry. A fresh default is returned only
            // when nothing is configured.
            return source[0];
        }

        /// <summary>
        /// Get cached param around found index by dictionary
        /// If not found, return default instance
        /// </summary>
        public virtual TypedNotifyParameters GetTypedNotifyParameters(IEventsData eventData)
        {
            TypedNotifyParameters[] source = Settings.notifyParameters;
            if (source == null || source.Length == 0)
            {
                Log("warning, notify types empty (use default)");
                return new TypedNotifyParameters();
            }

            foreach (var i in source)
            {
                // The first entry whose events list contains the event ID wins. Entries with a
                // null list are skipped.
                if (i.events?.Contains(eventData.EventID) == true)
                    return i;
            }

            return source[0];
        }

        /// <summary>
        /// Add new notify to queue
        /// </summary>
        public virtual void AddNotifyToQueue(IEventsData eventData, ITranslation translation, Func<string, string> converter = null, bool applyUpperCase = true)
        {
            if (eventData == null)
                Log("warning, eventData is null");

            if (translation == null)
                Log("warning, translation is null");

            var eventParameters = GetTypedNotifyParameters(eventData);
            var message = GenerateMessage(eventData, translation);
            if (converter != null)
            {
                message = converter(message);
            }

            // This runs after the converter and before upper-casing, so callbacks see the original
            // case and their output is upper-cased too.
            message = PostProcessEvent(message, eventData.EventID, eventData.Lang);

            // Durations are copied into the message because Update counts them down on the message
            // itself; the configured parameters stay unchanged.
            AddNotifyToQueue(new TypedNotifyMessage(applyUpperCase ?
                message.ToUpperInvariant() :
                message,
            eventParameters.type,
            eventParameters.showMessageDuration,
            eventParameters.showFadeAnimationDuration,
            eventParameters.hideFadeAnimationDuration));
        }

        /// <summary>
        /// Add new notify to queue
        /// </summary>
        public virtual void AddNotifyToQueue(string message, string type)
        {
            var eventParameters = GetTypedNotifyParameters(type);
            AddNotifyToQueue(new TypedNotifyMessage(message,
                type,
                eventParameters.showMessageDuration,
                eventParameters.showFadeAnimationDuration,
                eventParameters.hideFadeAnimationDuration));
        }

        /// <summary>
        /// Add new notify to queue
        /// </summary>
        public virtual void AddNotifyToQueue(TypedNotifyMessage notifyMessage)
        {
            // Before PostInit the queue does not exist, so the message is dropped with an error.
            if (!isInitiated)
            {
                logger?.LogError($"TypedNotifyBase->AddNotifyToQueue: attempt to use the manager before init completed");
                return;
            }

            if (notifyMessage == null)
            {
                logger?.LogError($"TypedNotifyBase->AddNotifyToQueue: message is null");
                return;
            }

            messages.Enqueue(notifyMessage);
            Log("add new notify message: " + notifyMessage.message);
        }

        /// <summary>
        /// Clear quque (for emergency fillter)
        /// </summary>
        public virtual void ClearNotifyQueue()
        {
            if (!isInitiated)
            {
                return;
            }
            messages.Clear();
        }

        /// <summary>
        /// Process stop current notify by force
        /// </summary>
        public virtual void StopCurrentNotify()
        {
            // The stopped message is removed from the queue head so it is not replayed.
            if (CurrentMessage != null && messages.Count > 0 && messages.Peek() == CurrentMessage)
                messages.Dequeue();
            CurrentMessage = null;
            isShowAnimationStageFinished = true;
            isShowMessageStageFinished = true;
            isHideAnimationStageFinished = true;
            isMessageProcessed = false;
        }

        /// <summary>
        /// Update method for work with duration timings
        /// </summary>
        protected virtual void Update()
        {
            // Per frame: when idle, wait out delayAfterNotify and then take the head message.
            // Otherwise advance exactly one stage: show fade, display, hide fade.
            try
            {
                if (!isInitiated)
                {
                    return;
                }

                if (CurrentMessage == null)
                {
                    // If we have specific delay between messages
                    if (delayAfterNotify > 0)
                    {
                        delayAfterNotify -= Time.deltaTime;
                        return;
                    }

                    if (messages.Count > 0)
                    {
                        // Peek, not Dequeue: the message on screen stays in the queue and counts
                        // in messages.Count until its hide stage ends.
                        CurrentMessage = messages.Peek();
                        // Parameters are looked up by the message's type name, not by event ID.
                        CurrentNotifyParameters = GetTypedNotifyParameters(CurrentMessage.messageType);

                        // Fill delay after notify
                        delayAfterNotify = CurrentNotifyParameters.delayAfterNotify;

                        // Process animation
                        StartShowAnimation();
                    }
                }
                else
                {
                    if (isShowAnimationStageFinished == false)
                    {
                        UpdateProcessShowAnimation();
                    }
                    else if (isShowMessageStageFinished == false)
                    {
                        UpdateProcessNoAnimationStage();
                    }
                    else if (isHideAnimationStageFinished == false)
                    {
                        UpdateProcessHideAnimation();
                    }
                }

                // Remove finished message from queue
                if (isMessageProcessed == true)
                {
                    // Only when it is still the head: a cleared queue may hold new messages.
                    if (messages.Count > 0 && messages.Peek() == CurrentMessage)
                        messages.Dequeue();
                    CurrentMessage = null;
                    isMessageProcessed = false;
                }
            }
            catch (Exception ex)
            {
                LimitedLogError(ex);
            }
        }

        protected virtual void UpdateProcessShowAnimation()
        {
            // Durations are decremented on the message object, so a message instance can run only
            // once; queuing it again would skip its stages. A duration of 0 finishes on the first
            // call.
            if (CurrentMessage.showFadeAnimationDuration > 0)
            {
                CurrentMessage.showFadeAnimationDuration -= Time.deltaTime;
                return;
            }

            FinishShowAnimation();
        }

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

        /// <summary>
        /// Part 1. Animation show
        /// </summary>
        protected virtual void StartShowAnimation()
        {
            // Each stage flag is cleared just before its own stage begins. The display flag is
            // cleared in FinishShowAnimation and the hide flag in StartHideAnimation.
            isShowAnimationStageFinished = false;
            Log("start show animation");
        }

        protected virtual void FinishShowAnimation()
        {
            isShowAnimationStageFinished = true;
            isShowMessageStageFinished = false;

            Log("finish show animation");
        }

        /// <summary>
        /// Part 2. Wait for context displaying
        /// </summary>
        protected virtual void StartHideAnimation()
        {
            isHideAnimationStageFinished = false;
            isShowMessageStageFinished = true;

            Log("start hide animation");
        }

        protected virtual void FinishHideAnimation()
        {
            isHideAnimationStageFinished = true;
            // This makes Update dequeue the message in the same call.
            isMessageProcessed = true;

            Log("finish hide animation");
        }

        #region  Dispose

        /// <summary>
        /// The class does not implement IDisposable and Unity never calls this, so callers must
        /// call it themselves.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ClearMessageTextures()
        {
            if (messageTextures != null)
            {
                foreach (var texture2D in messageTextures.Values)
                {
                    // Destoy disabled asset texture
                    texture2D.hideFlags = HideFlags.HideAndDontSave;
                    Destroy(texture2D);
                }
            }
        }

        private bool isDisposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            if (disposing)
                ClearMessageTextures();
            messageTextures = null;

            isDisposed = true;
        }

        ~TypedNotifyBase()
        {
            Dispose(false);
        }
        #endregion

        #region Process custom post process for event and lang keys

        /// <summary>
        /// Keyed by event ID. The callback receives the text and the language key.
        /// </summary>
        protected readonly Dictionary<string, Func<string, string, string>> postProcessEvents = new Dictionary<string, Func<string, string, string>>();

        /// <summary>
        /// Register specific handler for process post change (raplace subtext)
        /// </summary>
        public void RegisterPostProcessEvent(string key, Func<string, string, string> processFunc)
        {
            if (string.IsNullOrEmpty(key) || processFunc == null)
            {
                logger?.LogError($"{nameof(TypedNotifyOnGUI)}->{nameof(RegisterPostProcessEvent)} invalid arg error for key '{key}'");
                return;
            }
            // Registering the same key again replaces the earlier callback.
            postProcessEvents[key] = processFunc;
        }

        protected string PostProcessEvent(string text, string eventKey, string langKey)
        {
            // A missing event ID or null text returns the text unchanged, with a warning.
            if (string.IsNullOrEmpty(eventKey) || text == null)
            {
                logger?.LogWarn($"{nameof(TypedNotifyOnGUI)}->{nameof(PostProcessEvent)} invalid arg error for key '{eventKey}', text {text}");
                return text;
            }

            var hasCallback = postProcessEvents.TryGetValue(eventKey, out var processFunc);
            if (!hasCallback)
            {
                return text;
            }

            return processFunc(text, langKey);
        }
        #endregion
    }
}
