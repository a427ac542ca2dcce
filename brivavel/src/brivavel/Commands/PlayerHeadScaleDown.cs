/*
 * Shrinks the local player's head bone for a limited time and holds the scale state that
 * head_scale_up shares. Each call lowers a shared factor and scales the saved original bone scale
 * and local position by it. It then schedules a timer task whose finish calls RestoreDefault. A
 * static counter tracks active effects of both commands, and the original size comes back only
 * when that counter drops to zero or below.
 */
using ModHelper;
using System.Collections.Generic;
using UnityEngine;

namespace brivavel.Commands
{
    class PlayerHeadScaleDown : Interfaces.IInternalStandaloneCommand, ModHelper.Interfaces.IConsoleCommand
    {
        /// <summary>
        /// Active head-scale effects; MarkActive adds one and RestoreDefault removes one.
        /// </summary>
        static int counter = 0;
        static UnityEngine.Vector3 originalBoneScale;
        static UnityEngine.Vector3 originalBonePos;
        /// <summary>
        /// Set after the first capture; originals are never captured again, so every later scale is
        /// computed from the first size seen.
        /// </summary>
        static bool saved = false;

        public string Id => "head_scale_down";
        
        public bool IsActive { get; private set; }

        /// <summary>
        /// Shared current factor, 1 meaning original size; head_scale_up raises it and this command
        /// lowers it.
        /// </summary>
        public static float scaleCoeff = 1f;

        static bool CanRestoreDefault => counter <= 0;

        public bool Execute(IEnumerable<string> args)
        {
            var reader = Services.ArgsReaderFactory.NewReader(args);
            // Arguments are duration in seconds (default 30), step to subtract (default 0.2) and
            // floor (default 0.05), with signs dropped. Starting from 1, default calls give about
            // 0.8, 0.6, 0.4, 0.2, and then 0.05 from there on.
            var duration = reader.ReadFloat(30);
            var scaleSpeed = Mathf.Abs(reader.ReadFloat(0.2f));
            var minCoeff = Mathf.Max(0f, Mathf.Abs(reader.ReadFloat(0.05f)));
            scaleCoeff -= scaleSpeed;
            scaleCoeff = Mathf.Max(scaleCoeff, minCoeff);

            ApplyScale(scaleCoeff);

            // Only the first call while this instance is active adds to the counter, so repeated
            // calls before the timer ends count as one effect.
            if(!IsActive)
            {
                MarkActive();
                IsActive = true;
            }

            // Each call appends a task under this command's Id; its finish action ends this
            // instance's effect and releases its count.
            Services.ServiceProvider.inst.scheduleManager.AppendTimerTask(new TimerTaskData()
            {
                id = Id,
                durationInSec = duration,
                finishAction = () =>
                {
                    IsActive = false;
                    RestoreDefault();
                }
            }, true);

            return true;
        }

        public static void RestoreDefault()
        {
            // Decrements first and resets the factor and bone only when no effect is left. So when
            // both commands are active, the first to expire leaves the head as it is until the
            // other ends.
            counter--;
            if(CanRestoreDefault)
            {
                scaleCoeff = 1f;
                var player = GameUtils.GetCurrentPlayer();
                player.HeadBone.localScale = GetPlayerOriginalBoneScale();
                player.HeadBone.localPosition = GetPlayerOriginalBonePos();
            }
        }

        public static void MarkActive()
        {
            counter++;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return true;
        }

        public static void ApplyScale(float scaleCoeff)
        {
            // Originals are captured before any scaling, so they hold the unscaled values.
            SavePlayerOriginalSizes();
            var player = GameUtils.GetCurrentPlayer();
            player.HeadBone.localScale = GetPlayerOriginalBoneScale() * scaleCoeff;
            // Local position is scaled as well, so a factor of 0.5 moves the head halfway toward
            // its parent's origin.
            player.HeadBone.localPosition = GetPlayerOriginalBonePos() * scaleCoeff;
        }

        private static void SavePlayerOriginalSizes()
        {
            if (!saved)
            {
                saved = true;
                var boneTransform = GameUtils.GetCurrentPlayer().HeadBone;
                originalBoneScale = boneTransform.localScale;
                originalBonePos = boneTransform.localPosition;
            }
        }

        public static UnityEngine.Vector3 GetPlayerOriginalBoneScale()
        {
            return originalBoneScale;
        }

        public static UnityEngine.Vector3 GetPlayerOriginalBonePos()
        {
            return originalBonePos;
        }
    }
}
