/*
 * Runs a queue of text notifications and shows one at a time from Unity's per-frame Update.
 * Callers enqueue messages after PostInit. Each frame, the head message moves through three
 * stages: a show stage, a timed stage driven by its OnFrame calls, and a hide stage. It is
 * dequeued once the hide stage ends. Subclasses draw the message by overriding the Start,
 * UpdateProcess and Finish hooks, and must call FinishShowAnimation and FinishHideAnimation
 * themselves, since only those clear the stage flags.
 */
using ModHelper.Interfaces;
using ModHelperUnity.Data;
using ModHelperUnity.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModHelperUnity
{
    public abstract class HelperNotifyManagerOnUpdate : MonoBehaviour, IComponentNotify
    {
        #region UnityMethods

        /// <summary>
        /// Errors thrown while processing are logged and swallowed. Any flags already set keep
        /// their values, so the next frame carries on from that state.
        /// </summary>
        protected virtual void Update()
        {
            try
            {
                if (isInitiated && messages.Count > 0)
                {
                    if (currentMessage == null)
                    {
                        // The message stays at the head of the queue while it is shown, so
                        // ClearNotifyQueue during display also removes it and the final Dequeue
                        // only removes the head when it is still this message.
                        currentMessage = messages.Peek();
                        // Because the show stage starts in this branch, the first
                        // UpdateProcessShowAnimation call happens in the same frame the message is
                        // picked up.
                        StartShowAnimation();
                    }
                    else if (isStartHideAnimation == false && currentMessage.IsFinished())
                    {
                        // Hiding begins in the frame the message reports finished, and the branch
                        // below runs the first hide step straight away.
                        StartHideAnimation();
                        Log("notify message process completed");
                    }

                    if (isStartShowAnimation)
                    {
                        UpdateProcessShowAnimation();
                    }
                    else if (isStartHideAnimation)
                    {
                        UpdateProcessHideAnimation();
                    }
                    else
                    {
                        // Frame time is passed to the message only in this stage, so frames spent
                        // showing or hiding are never reported to it.
                        currentMessage.OnFrame(Time.deltaTime);
                        UpdateProcessNoAnimationStage();
                    }

                    if (isMessageProcessed)
                    {
                        // If the queue was cleared and new messages were posted, the head is a
                        // different message, and the reference check keeps it from being dropped
                        // unshown.
                        if (messages.Count > 0 && ReferenceEquals(messages.Peek(), currentMessage))
                        {
                            messages.Dequeue();
                        }
                        currentMessage = null;
                        isMessageProcessed = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"error {ex}");
            }
        }

        protected virtual void UpdateProcessShowAnimation()
        {

        }

        protected virtual void UpdateProcessHideAnimation()
        {

        }

        protected virtual void UpdateProcessNoAnimationStage()
        {

        }

        protected virtual void Start()
        {

        }

        protected virtual void Awake()
        {

        }

        #endregion

        #region Process

        /// <summary>
        /// Stays null until the first PostInit, which is why every public entry point checks
        /// isInitiated before touching it.
        /// </summary>
        private Queue<NotifyMessage> messages = null;
        private NotifyMessage currentMessage;

        private bool isInitiated = false;
        private bool isMessageProcessed = false;
        /// <summary>
        /// Set and cleared only through the Start and Finish animation hooks; while either this or
        /// the hide flag is true, the timed stage is skipped.
        /// </summary>
        private bool isStartShowAnimation = false;
        private bool isStartHideAnimation = false;

        #endregion

        #region Fields

        /// <summary>
        /// Used as the duration by the one-argument AddNotifyToQueue.
        /// </summary>
        protected float defaultDuration;
        protected ILogger logger;

        protected void Log(string msg)
        {
            logger?.Log($"NotifyManager: {msg}");
        }

        protected NotifyMessage CurrentMessage
        {
            get { return currentMessage; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A repeat call replaces the logger and default duration but keeps the existing queue and
        /// its messages.
        /// </summary>
        public void PostInit(float defaultDurationSec = 2, ILogger logger = null)
        {
            this.logger = logger;
            defaultDuration = defaultDurationSec;
            if (!isInitiated)
            {
                messages = new Queue<NotifyMessage>();
                isInitiated = true;
            }
            Log("post init complete");
        }

        /// <summary>
        /// Before PostInit the message is dropped without any log entry.
        /// </summary>
        public void AddNotifyToQueue(string msg, float durationSec)
        {
            if (!isInitiated)
            {
                return;
            }
            messages.Enqueue(new NotifyMessage(msg, durationSec));
            Log("add new notify message");
        }

        public void AddNotifyToQueue(string msg)
        {
            AddNotifyToQueue(msg, defaultDuration);
        }

        public void ClearNotifyQueue()
        {
            if (!isInitiated)
            {
                return;
            }
            messages.Clear();
        }

        protected virtual void StartShowAnimation()
        {
            isStartShowAnimation = true;
        }

        protected virtual void FinishShowAnimation()
        {
            isStartShowAnimation = false;
        }

        protected virtual void StartHideAnimation()
        {
            isStartHideAnimation = true;
        }

        /// <summary>
        /// Only this hook marks the message processed, so an override that skips the base call
        /// leaves the queue stuck on the current message.
        /// </summary>
        protected virtual void FinishHideAnimation()
        {
            isStartHideAnimation = false;
            isMessageProcessed = true;
        }
        #endregion
    }
}
