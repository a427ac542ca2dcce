/*
 * Runs a callback later on a MonoBehaviour's coroutine: once after a delay in seconds, once after
 * a number of frames, or repeatedly while it returns true. Each public method checks its inputs
 * and then starts a private iterator on the given script, so the wait is tied to that script's
 * lifetime. A null script returns without logging, while a null action is logged as an error and
 * nothing is started. Exceptions thrown by the callback are logged rather than passed to Unity,
 * and a failing repeat callback ends its loop.
 */
using ModHelper;
using System;
using System.Collections;
using UnityEngine;

namespace REPO_standalone
{
    public static class CoroutineUtils
    {
        public static void StartCoroutine(MonoBehaviour script, float delayInSec, Action action)
        {
            if (script == null)
            {
                return;
            }

            if (action == null)
            {
                Utils.logger.LogError("StartCoroutine got null action");
                return;
            }

            // A negative delay is treated as zero, which ActionCoroutine turns into a one-frame
            // wait.
            if (delayInSec < 0)
            {
                delayInSec = 0;
                Utils.logger.LogWarning($"StartCoroutine got invalid delay {delayInSec}");
            }
            script.StartCoroutine(ActionCoroutine(delayInSec, action));
        }

        private static IEnumerator ActionCoroutine(float delayInSec, Action action)
        {
            // A zero delay still yields once, so the action never runs in the same frame that
            // StartCoroutine was called.
            if (delayInSec == 0f)
                yield return null;
            else
                yield return new WaitForSeconds(delayInSec);

            try
            {
                action();
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"ActionCoroutine for {delayInSec} error: {ex}");
            }
        }

        public static void StartCoroutineInFrames(MonoBehaviour script, int delayInFrames, Action action)
        {
            if (script == null)
            {
                return;
            }

            if (action == null)
            {
                Utils.logger.LogError("StartCoroutineInFrames got null action");
                return;
            }

            // Zero or a negative count becomes 1, so the action always waits at least one frame.
            if (delayInFrames <= 0)
            {
                Utils.logger.LogWarning($"StartCoroutineInFrames got invalid delay in frames {delayInFrames}. Replaced to 1.");
                delayInFrames = 1;
            }
            script.StartCoroutine(ActionCoroutineInFrames(delayInFrames, action));
        }

        private static IEnumerator ActionCoroutineInFrames(int delayInFrames, Action action)
        {
            // Yields once per frame it counts down; for delayInFrames 3 the action runs on the
            // third frame after the coroutine starts.
            while (delayInFrames > 0)
            {
                delayInFrames--;
                yield return null;
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                Utils.logger.LogError($"ActionCoroutineInFrames for {delayInFrames} error: {ex}");
            }
        }

        public static void StartCoroutineWhile(MonoBehaviour script, float repeatDelayInSec, Func<bool> action)
        {
            if (script == null)
            {
                return;
            }

            if (action == null)
            {
                Utils.logger.LogError("StartCoroutine got null action");
                return;
            }

            if (repeatDelayInSec < 0)
            {
                repeatDelayInSec = 0;
                Utils.logger.LogWarning($"StartCoroutine got invalid delay {repeatDelayInSec}");
            }
            script.StartCoroutine(WhileCoroutine(repeatDelayInSec, action));
        }

        /// <summary>
        /// Waits before the first call, so the action first runs one full period after starting and
        /// then after each further period. A false result or an exception stops the loop.
        /// </summary>
        private static IEnumerator WhileCoroutine(float repeatDelayInSec, Func<bool> action)
        {
            bool needContinue;
            do
            {
                yield return new WaitForSeconds(repeatDelayInSec);

                try
                {
                    needContinue = action();
                }
                catch (Exception ex)
                {
                    Utils.logger.LogError($"ActionCoroutine for {repeatDelayInSec} error: {ex}");
                    needContinue = false;
                }
            }
            while (needContinue);
        }
    }
}
