using System;
using System.Collections;
using UnityEngine;

namespace ModHelperUnity.Utilities
{
    /// <summary>
    /// Utils for coroutines
    /// </summary>
    public static class CoroutineUtils
    {
        /// <summary>
        /// Run action in next frame (async with the main thread)
        /// </summary>
        /// <param name="script">Script instance for running async task</param>
        /// <param name="delayInSec">Delay in seconds before the action is started in async task</param>
        /// <param name="action">Action for executing</param>
        /// <param name="log">Log action (debug only)</param>
        public static void StartCoroutine(MonoBehaviour script, float delayInSec, Action action, Action<string> log = null)
        {
            // A null script returns without logging, because there is nothing to start the
            // coroutine on.
            if (script == null)
            {
                return;
            }

            if (action == null)
            {
                log?.Invoke("StartCoroutine got null action");
                return;
            }

            // A negative delay is clamped to 0, which the coroutine treats as "wait one frame".
            if (delayInSec < 0f)
            {
                log?.Invoke($"StartCoroutine got invalid delay {delayInSec}");
                delayInSec = 0f;
            }

            script.StartCoroutine(ActionCoroutine(delayInSec, action, log));
        }

        /// <summary>
        /// A delay of exactly 0 still waits one frame, so the action never runs inside the caller's
        /// own call.
        /// </summary>
        private static IEnumerator ActionCoroutine(float delayInSec, Action action, Action<string> log = null)
        {
            // Wait for next frame
            if (delayInSec == 0)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(delayInSec);
            }

            // Execute action
            try
            {
                action();
            }
            catch (Exception ex)
            {
                log?.Invoke($"ActionCoroutine for {delayInSec} error: {ex}");
            }
        }

        /// <summary>
        /// Run action after n frames (async with the main thread)
        /// </summary>
        /// <param name="script">Script instance for running async task</param>
        /// <param name="delayInFrames">Delay in frames before the action is started in async task</param>
        /// <param name="action">Action for executing</param>
        /// <param name="log">Log action (debug only)</param>
        public static void StartCoroutineInFrames(MonoBehaviour script, int delayInFrames, Action action, Action<string> log = null)
        {
            if (script == null)
            {
                return;
            }

            if (action == null)
            {
                log?.Invoke("StartCoroutineInFrames got null action");
                return;
            }

            // Zero or negative frame counts become 1, so the action always runs on a later frame
            // than the call. With a delay of 3 the loop yields three times and the action runs
            // three frames later.
            if (delayInFrames <= 0)
            {
                log?.Invoke($"StartCoroutineInFrames got invalid delay in frames {delayInFrames}. Replaced to 1.");
                delayInFrames = 1;
            }

            script.StartCoroutine(ActionCoroutineInFrames(delayInFrames, action, log));
        }

        private static IEnumerator ActionCoroutineInFrames(int delayInFrames, Action action, Action<string> log = null)
        {
            // Wait for next frames
            while (delayInFrames > 0)
            {
                --delayInFrames;
                yield return null;
            }

            // Execute action
            try
            {
                action();
            }
            catch (Exception ex)
            {
                log?.Invoke($"ActionCoroutineInFrames for {delayInFrames} error: {ex}");
            }
        }

        /// <summary>
        /// Run repeat action while result is true (async with the main thread)
        /// </summary>
        /// <param name="script">Script instance for running async task</param>
        /// <param name="repeatDelayInSec">Delay in seconds before the action is started in async task</param>
        /// <param name="action">Action for executing</param>
        /// <param name="log">Log action (debug only)</param>
        public static void StartCoroutineWhile(MonoBehaviour script, float repeatDelayInSec, Func<bool> action, Action<string> log = null)
        {
            if (script == null)
            {
                return;
            }

            if (action == null)
            {
                log?.Invoke("StartCoroutine got null action");
                return;
            }

            // Clamped to 0, so the action repeats about once per frame.
            if (repeatDelayInSec < 0f)
            {
                log?.Invoke($"StartCoroutine got invalid delay {repeatDelayInSec}");
                repeatDelayInSec = 0f;
            }

            script.StartCoroutine(WhileCoroutine(repeatDelayInSec, action, log));
        }

        /// <summary>
        /// The wait comes before every call, so the first call happens only after repeatDelayInSec.
        /// The loop ends when the action returns false or throws.
        /// </summary>
        private static IEnumerator WhileCoroutine(float repeatDelayInSec, Func<bool> action, Action<string> log = null)
        {
            bool mustContinue = false;
            do
            {
                yield return new WaitForSeconds(repeatDelayInSec);
                try
                {
                    mustContinue = action();
                }
                catch (Exception ex)
                {
                    log?.Invoke($"ActionCoroutine for {repeatDelayInSec} error: {ex}");
                    mustContinue = false;
                }
            }
            while (mustContinue);
        }
    }
}
