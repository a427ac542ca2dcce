/*
 * Base component for on-screen notifications that plays queued messages one at a time through
 * three timed stages: show fade, display and hide fade. PostInit or ForcePostInit must run before
 * messages are accepted; it creates the queue and loads notify_settings.data plus one texture per
 * notify type from a folder or custom reader. The AddNotifyToQueue overloads build a
 * TypedNotifyMessage whose durations come from the matching TypedNotifyParameters. Update, called
 * each frame, counts those durations down on the message itself and moves through the stage flags
 * via the virtual Start and Finish hooks. Drawing is left to subclasses; OnGUI is empty here.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ModHelperUnity.Interfaces;
using ModHelperUnity.Data;
using ModHelperUnity.UtilityGUI;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using System.Text;
using System.Text.RegularExpressions;

namespace ModHelperUnity
{
    public abstract class TypedNotifyBase : MonoBehaviour, IComponentTypedNotify
    {
        protected TypedNotifyBase() { }

        #region Fields

        /// <summary>
        /// Textures keyed by notify type, filled by LoadResources and destroyed by
        /// ClearMessageTextures.
        /// </summary>
        protected Dictionary<string, Texture2D> messageTextures = new Dictionary<string, Texture2D>();

        private bool isDisposed = false;
        /// <summary>
        /// The head of the queue is the message being played; it leaves the queue only once
        /// processed or stopped.
        /// </summary>
        private Queue<TypedNotifyMessage> messages;
        private bool isInitiated = false;
        private bool isMessageProcessed = false;
        /// <summary>
        /// Set from the current message's parameters when it starts and counted down only after
        /// CurrentMessage is cleared, so it is a pause between messages. A value of 2.0 at 60 fps
        /// holds the next message for about 120 frames.
        /// </summary>
        private float delayAfterNotify = 0.0f;

        /// <summary>
        /// These flags all start false; StartShowAnimation clears only the first, and each Finish
        /// or Start hook hands off to the next stage.
        /// </summary>
        private bool isShowAnimationStageFinished;
        private bool isShowMessageStageFinished;
        private bool isHideAnimationStageFinished;

        /// <summary>
        /// Remaining error entries LimitedLogError may write. ForcePostInit resets it to 10, so an
        /// Update that throws every frame stops logging after ten frames.
        /// </summary>
        protected int logLimit;
        protected IDebugLogger logger;

        #endregion

        #region Properties

        public TypedNotifySettings Settings { get; protected set; }
        protected TypedNotifyMessage CurrentMessage { get; private set; }
        protected TypedNotifyParameters CurrentNotifyParameters { get; private set; }

        #endregion

        #region Methods

        #region Sys

        protected virtual void Log(object obj)
        {
            // logger may be null, and then nothing is logged.
            logger?.LogInfo($"TypedNotifyBase: {obj}");
        }

        protected virtual void LimitedLogError(object obj)
        {
            if(logLimit > 0 && logger != null)
            {
                logger.LogError($"TypedNotifyBase: {obj}");
                logLimit--;
            }
        }

        protected virtual Texture2D GetMessageTexture(string type)
        {
            if(messageTextures.ContainsKey(type))
            {
                return messageTextures[type];
            }
            // Unknown types get a new blank 2×2 texture on each call instead of a stored one.
            return new Texture2D(2,2);
        }

        protected void LoadFadeSettings(string settingsFilePath, Func<string,byte[]> customFileReader = null)
        {
            try
            {
                // Without a reader the file is parsed directly; with one, its bytes are decoded as
                // UTF-8 and then parsed.
                if(customFileReader == null)
                {
                    Settings = UtilityJson.Generate(logger).FromFile<TypedNotifySettings>(settingsFilePath);
                }
                else
                {
                    var bytes = customFileReader(settingsFilePath);
                    string data = Encoding.UTF8.GetString(bytes);;
                    Settings = UtilityJson.Generate(logger).FromString<TypedNotifySettings>(data);
                }
            }
            catch(Exception e)
            {
                // On an exception, Settings keeps what it held before, or stays null on the first
                // load.
                Log($"LoadFadeSettings error: {e}");
            }

            // A null result falls back to default settings, so later code reads Settings without
            // checking it.
            if(Settings == null)
            {
                Settings = new TypedNotifySettings();
            }
        }

        protected Texture2D LoadImage(string imageFilePath, Func<string,byte[]> customFileReader = null)
        {
            try
            {
                var tex = UtilityUI.LoadImage(imageFilePath, customFileReader);
                Log($"LoadImage {imageFilePath}: width {tex.width}, height {tex.height}");
                return tex;
            }
            catch(Exception e)
            {
                Log($"LoadImage {imageFilePath} error: {e}");
            }

            // The placeholder is 2×2 RGBA32 without mipmaps, the same format UtilityUI.LoadImage
            // starts from.
            return new Texture2D(2,2,TextureFormat.RGBA32,false);
        }

        protected void LoadResources(string folderPath, Func<string,byte[]> customFileReader = null)
        {
            Log("LoadResources");

            string settingsFileName = "notify_settings.data";
            // A null folderPath uses file names as given, so they resolve against the working
            // directory or whatever the custom reader does with them.
            string settingsFilePath = folderPath == null ? settingsFileName : Path.Combine(folderPath, settingsFileName);

            LoadFadeSettings(settingsFilePath, customFileReader);

            // Textures from an earlier load are destroyed before the new set is read.
            ClearMessageTextures();

            if(Settings.notifyParameters != null)
            {
                foreach(var param in Settings.notifyParameters)
                {
                    Log(param.ToString());

                    string imageFilePath = folderPath == null ? param.imageFileName : Path.Combine(folderPath, param.imageFileName);

                    var tex = LoadImage(imageFilePath, customFileReader);
                    // A later entry with the same type replaces the texture stored for an earlier
                    // one.
                    messageTextures[param.type] = tex;

                    tex.filterMode = FilterMode.Trilinear;
                    tex.anisoLevel = 16;
                }
            }
        }

        public virtual void PostInit(string folderPath, IDebugLogger logger = null, Func<string,byte[]> customFileReader = null)
        {
            // Only the first call initializes and later calls just log, so reloading needs
            // ForcePostInit.
            if(!isInitiated)
            {
                ForcePostInit(folderPath, logger, customFileReader);
            }
            Log("post init completed");
        }

        public virtual void ForcePostInit(string folderPath, IDebugLogger logger = null, Func<string,byte[]> customFileReader = null)
        {
            // The logger is set before the try so failures inside it can still be logged.
            this.logger = logger;
            try
            {
                messages = new Queue<TypedNotifyMessage>();
                CurrentMessage = null;
                CurrentNotifyParameters = new TypedNotifyParameters();
                logLimit = 10;
                // isInitiated is set before resources load, so messages are accepted even if
                // loading throws.
                isInitiated = true;
                LoadResources(folderPath, customFileReader);
            }
            catch(Exception e)
            {
                Log($"ForcePostInit error: {e}");
            }
            Log("force init");
        }

        protected virtual string ProcessCustomTemplates(string message, IEventsData eventData, ITranslation translation)
        {
            try
            {
                // The lazy pattern matches each token separately: "%template_a% and %template_b%"
                // yields two matches, and each whole token, percent signs included, is the key
                // passed to GetTrans.
                return Regex.Replace(message, @"%template_.+?%", s => translation.GetTrans(s.Value, eventData.Lang));
            }
            catch(Exception e)
            {
                Log($"ProcessCustomTemplates error: {e}");
                // Any failure returns the message with its custom templates left unreplaced.
                return message;
            }
        }

        protected virtual string GenerateMessage(IEventsData eventData, ITranslation translation)
        {
            var typedParams = GetTypedNotifyParameters(eventData);
            // The event ID is the translation key. %name% and %message% in the type's template are
            // then replaced with the colored username and translated text, and custom tokens are
            // expanded last.
            string message = translation.GetTrans(eventData.EventID, eventData.Lang);
            string sourceMessage = typedParams.messageTemplate
                .Replace("%name%", UtilityUI.GetColoredText(eventData.Username,typedParams.nicknameTextColor))
                .Replace("%message%", UtilityUI.GetColoredText(message,typedParams.messageTextColor));

            return ProcessCustomTemplates(sourceMessage, eventData, translation);
        }

        public virtual TypedNotifyParameters GetTypedNotifyParameters(string type)
        {
            // Settings must already be loaded, which ForcePostInit ensures.
            var types = Settings.notifyParameters;
            if(types == null || types.Length == 0)
            {
                Log("warning, notify types empty (use default)");
                return new TypedNotifyParameters();
            }

            // An exact type match wins; without one, the first entry is the fallback, and an empty
            // or null list gives default parameters.
            foreach(var elem in types)
            {
                if(elem.type == type)
                {
                    return elem;
                }
            }

            return types[0];
        }

        public virtual TypedNotifyParameters GetTypedNotifyParameters(IEventsData eventData)
        {
            var types = Settings.notifyParameters;
            if(types == null || types.Length == 0)
            {
                Log("warning, notify types empty (use default)");
                return new TypedNotifyParameters();
            }

            foreach(var elem in types)
            {
                // The first entry whose events contain the event ID wins. Entries without a list
                // are skipped because ?. yields null and null == true is false.
                if(elem.events?.Contains(eventData.EventID) == true)
                {
                    return elem;
                }
            }

            return types[0];
        }

        public virtual void AddNotifyToQueue(IEventsData eventData, ITranslation translation, Func<string,string> converter = null)
        {
            if(eventData == null)
            {
                Log("warning, eventData is null");
            }

            if(translation == null)
            {
                Log("warning, translation is null");
            }

            var typedParams = GetTypedNotifyParameters(eventData);
            string message = GenerateMessage(eventData, translation);

            if(converter != null)
            {
                message = converter(message);
            }

            // The converter runs before upper-casing, and ToUpperInvariant applies to the whole
            // string, color tags included. The durations copied here become the per-message
            // counters that the stage methods decrement.
            AddNotifyToQueue(new TypedNotifyMessage(message.ToUpperInvariant(), typedParams.type, typedParams.showMessageDuration, typedParams.showFadeAnimationDuration, typedParams.hideFadeAnimationDuration));
        }

        public virtual void AddNotifyToQueue(string message, string type)
        {
            var typedParams = GetTypedNotifyParameters(type);
            // This overload keeps the text's case and looks parameters up by type name rather than
            // event ID.
            AddNotifyToQueue(new TypedNotifyMessage(message, type, typedParams.showMessageDuration, typedParams.showFadeAnimationDuration, typedParams.hideFadeAnimationDuration));
        }

        public virtual void AddNotifyToQueue(TypedNotifyMessage notifyMessage)
        {
            // Before init the queue does not exist, so the message is refused with a log entry.
            if(!isInitiated)
            {
                Log("error, attempt to use the manager before init completed");
                return;
            }

            if(notifyMessage == null)
            {
                Log("error, message is null");
                return;
            }

            messages.Enqueue(notifyMessage);
            Log("add new notify message: " + notifyMessage.message);
        }

        public virtual void ClearNotifyQueue()
        {
            if(!isInitiated)
            {
                return;
            }

            // This also removes the message on screen from the queue. It keeps playing because
            // CurrentMessage is still set, and the Peek check in Update then avoids dequeuing a
            // different message.
            messages.Clear();
        }

        public virtual void StopCurrentNotify()
        {
            // All stages are marked finished and isMessageProcessed cleared; the stopped message is
            // removed from the queue head so the next Update starts the following one.
            if(CurrentMessage != null && messages.Count > 0 && messages.Peek() == CurrentMessage)
            {
                messages.Dequeue();
            }
            // delayAfterNotify keeps the value set when the stopped message began, so the next
            // message still waits that long.
            CurrentMessage = null;

            isShowAnimationStageFinished = true;
            isShowMessageStageFinished = true;
            isHideAnimationStageFinished = true;
            isMessageProcessed = false;
        }

        protected virtual void Update()
        {
            try
            {
                // Before init there is no queue to read.
                if(!isInitiated)
                {
                    return;
                }

                if(CurrentMessage == null)
                {
                    // The countdown runs only while no message is active.
                    if(delayAfterNotify > 0)
                    {
                        delayAfterNotify -= Time.deltaTime;
                        return;
                    }

                    if(messages.Count > 0)
                    {
                        // Peek, not Dequeue: the message stays at the queue head until its hide
                        // stage finishes.
                        CurrentMessage = messages.Peek();
                        CurrentNotifyParameters = GetTypedNotifyParameters(CurrentMessage.messageType);
                        delayAfterNotify = CurrentNotifyParameters.delayAfterNotify;

                        StartShowAnimation();
                    }
                    return;
                }

                // Only one stage advances per frame, so each hand-off between stages costs a frame
                // of its own.
                if(!isShowAnimationStageFinished)
                {
                    UpdateProcessShowAnimation();
                }
                else if(!isShowMessageStageFinished)
                {
                    UpdateProcessNoAnimationStage();
                }
                else if(!isHideAnimationStageFinished)
                {
                    UpdateProcessHideAnimation();
                }

                // FinishHideAnimation sets this, so the message is removed in the same frame its
                // hide stage ends.
                if(isMessageProcessed)
                {
                    // Removes the message that was peeked when it started, if it is still at the
                    // queue head.
                    if(messages.Count > 0 && messages.Peek() == CurrentMessage)
                    {
                        messages.Dequeue();
                    }
                    CurrentMessage = null;
                    isMessageProcessed = false;
                }
            }
            catch(Exception ex)
            {
                // Exceptions are caught per frame, so Update keeps running while logging only up
                // to logLimit entries.
                LimitedLogError(ex);
            }
        }

        protected virtual void UpdateProcessShowAnimation()
        {
            // Durations are counted down on the message itself, and a value of 0 or less finishes
            // the stage on its first frame. Take 0.3 at 0.1 s per frame: it runs about three
            // frames of countdown plus one more to finish.
            if(CurrentMessage.showFadeAnimationDuration > 0)
            {
                CurrentMessage.showFadeAnimationDuration -= Time.deltaTime;
            }
            else
            {
                FinishShowAnimation();
            }
        }

        protected virtual void UpdateProcessNoAnimationStage()
        {
            if(CurrentMessage.showMessageDuration > 0)
            {
                CurrentMessage.showMessageDuration -= Time.deltaTime;
            }
            else
            {
                // Starting the hide stage also marks the display stage finished, which moves
                // Update to the hide branch.
                StartHideAnimation();
            }
        }

        protected virtual void UpdateProcessHideAnimation()
        {
            if(CurrentMessage.hideFadeAnimationDuration > 0)
            {
                CurrentMessage.hideFadeAnimationDuration -= Time.deltaTime;
            }
            else
            {
                FinishHideAnimation();
            }
        }

        /// <summary>
        /// Empty virtual Unity messages that subclasses can override; Unity finds and calls them by
        /// name.
        /// </summary>
        protected virtual void Start() { }
        protected virtual void Awake() { }
        protected virtual void OnGUI() { }

        protected virtual void StartShowAnimation()
        {
            isShowAnimationStageFinished = false;
            Log("start show animation");
        }

        protected virtual void FinishShowAnimation()
        {
            isShowAnimationStageFinished = true;
            // Clearing this flag starts the display stage, since it stays true from the previous
            // message.
            isShowMessageStageFinished = false;
            Log("finish show animation");
        }

        protected virtual void StartHideAnimation()
        {
            // Setting isShowMessageStageFinished here is what ends the display stage.
            isHideAnimationStageFinished = false;
            isShowMessageStageFinished = true;
            Log("start hide animation");
        }

        protected virtual void FinishHideAnimation()
        {
            isHideAnimationStageFinished = true;
            isMessageProcessed = true; // hide is last animation
            Log("finish hide animation");
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the finalizer from running Dispose(false) afterwards.
            GC.SuppressFinalize(this);
        }

        protected virtual void ClearMessageTextures()
        {
            if(messageTextures != null)
            {
                foreach(var tex in messageTextures.Values)
                {
                    // Destroy from a finalizer thread is not permitted by Unity; Dispose(false)
                    // does not reach this.
                    tex.hideFlags = HideFlags.HideAndDontSave;
                    Destroy(tex);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if(isDisposed)
            {
                return;
            }

            // Only the explicit path destroys textures, while both paths drop the dictionary
            // reference.
            if(disposing)
            {
                ClearMessageTextures();
            }
            messageTextures = null;

            isDisposed = true;
        }

        ~TypedNotifyBase()
        {
            // Runs only when Dispose was not called, and then releases no textures.
            Dispose(false);
        }

        #endregion
        #endregion
    }
}
