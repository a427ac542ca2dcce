/*
 * Animates an alert's media every frame: a task moves, resizes and rotates the RawImage found
 * under the alert's video and image outputs toward a list of move points, one leg per point. The
 * constructor reads its arguments in a fixed order: animation id, alert id, active-at-start flag,
 * ignore-app-settings flag, randomize flag, width and height percentages, then the points. Execute
 * registers the move task and a post-init task that centers and sizes the images once they exist,
 * and then sets up the first leg. Each ProcessMove call steps the shared state and, when a leg's
 * time is up, picks the next point in order, wrapping around, or at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using plugin_command_manager.Data;
using UnityEngine;
using UnityEngine.UI;
using utility_plugin.Interfaces;

namespace plugin_command_manager.Commands
{
    public class MoveAlertCounter : IInstantCommand
    {
        public const string COMMAND_ID = "move_alert";
        public string Id { get; protected set; } = COMMAND_ID;
        public bool IsCompleted { get; protected set; }

        private readonly IPluginLogger logger;
        private void LogWarning(string s)
        {
            logger?.LogWarning(s);
        }
        private readonly bool isDebug;
        private readonly bool isActiveAtStart;
        private readonly bool isIgnoreAppSettings;
        private readonly string animationId;
        private readonly string alertId;
        private readonly MovePoint[] points;
        private readonly bool isRandomizePoint;

        /// <summary>
        /// Fallback size, kept only when the constructor returns early for zero points; otherwise
        /// it is replaced by the current screen resolution.
        /// </summary>
        private readonly int screenWidth = 1920;
        private readonly int screenHeight = 1080;
        /// <summary>
        /// Index into points of the point being moved toward; the remaining duration counts down
        /// that leg's seconds.
        /// </summary>
        private int currentPointIndex;
        private float currentPointRemainingDuration;

        /// <summary>
        /// Local position to reach, and per-axis speed magnitudes used by MoveWithSpeed.
        /// </summary>
        private Vector3 targetAlertPos;
        private Vector3 moveSpeed;

        /// <summary>
        /// Change per second of the width and height coefficients, and rotation in degrees per
        /// second on each axis.
        /// </summary>
        private float scaleSpeedX;
        private float scaleSpeedY;
        private Vector3 rotSpeed;

        /// <summary>
        /// Base size of the media: screen size times the given percentage, so 1920 at 50 gives 960.
        /// The current coefficients multiply it, so 1.5 would give 1440. Both values stay 0 when
        /// there are no points.
        /// </summary>
        private readonly float scaledScreenWitdh;
        private readonly float scaledScreenHeight;
        private float currentScreenWidthCoeff;
        private float currentScreenHeightCoeff;

        public MoveAlertCounter(IEnumerable<string> args, IPluginLogger logger, bool isDebug = false)
        {
            this.logger = logger;
            this.isDebug = isDebug;
            // Every read below advances this one enumerator, so the argument order is fixed.
            var p = args?.GetEnumerator();

            var c = new CommandArgsConverter(LogWarning);

            animationId = c.ReadString(p);
            alertId = c.ReadString(p);
            isActiveAtStart = c.ReadBool(p);
            isIgnoreAppSettings = c.ReadBool(p);

            isRandomizePoint = c.ReadBool(p);
            var scaleX = c.ReadFloat(p, 100f);
            var scaleY = c.ReadFloat(p, 100f);
            // Each point string read here becomes a MovePoint built with the same converter.
            points = c.ReadStringArr(p, null, true)
                .Select(s => new MovePoint(c, s)).ToArray();

            // Without points no size is computed; ProcessMove and Execute also check for this case
            // and do no movement.
            if (points.Length == 0)
            {
                LogWarning("MoveAlertCounter ctor, zero points");
                return;
            }

            screenWidth = Screen.currentResolution.width;
            screenHeight = Screen.currentResolution.height;

            scaledScreenWitdh = screenWidth * scaleX / 100f;
            scaledScreenHeight = screenHeight * scaleY / 100f;

            logger?.LogDebug($"selected screen size: w{screenWidth}, h{screenHeight}");
        }

        /// <summary>
        /// Moves each axis independently at its own speed, so the path is not a straight line when
        /// axis speeds differ. Each axis lands on its target once it is within one step there,
        /// which prevents overshoot jitter.
        /// </summary>
        private static Vector3 MoveWithSpeed(Vector3 from, Vector3 to, Vector3 speed, float dt)
        {
            var remainingX = to.x - from.x;
            var remainingY = to.y - from.y;
            var remainingZ = to.z - from.z;

            var currSpeedX = speed.x * dt;
            var currSpeedY = speed.y * dt;
            var currSpeedZ = speed.z * dt;

            // Example: x going from 0 to 10 at speed 4 and dt 1 moves to 4, then to 8, and then,
            // with 2 left, which is within one step, lands on 10. Speeds act as magnitudes, and
            // the direction comes from the sign of the remaining distance.
            if (Mathf.Abs(remainingX) <= currSpeedX + float.Epsilon
                && Mathf.Abs(remainingY) <= currSpeedY + float.Epsilon
                && Mathf.Abs(remainingZ) <= currSpeedZ + float.Epsilon)
            {
                return to;
            }

            var moveX = Mathf.Abs(remainingX) <= currSpeedX + float.Epsilon ? remainingX : Mathf.Sign(remainingX) * currSpeedX;
            var moveY = Mathf.Abs(remainingY) <= currSpeedY + float.Epsilon ? remainingY : Mathf.Sign(remainingY) * currSpeedY;
            var moveZ = Mathf.Abs(remainingZ) <= currSpeedZ + float.Epsilon ? remainingZ : Mathf.Sign(remainingZ) * currSpeedZ;

            return from + new Vector3(moveX, moveY, moveZ);
        }

        /// <summary>
        /// Prepares the leg toward newPoint. The remaining time is set to its duration. The size
        /// coefficients restart from the old point's normalized scale, or from 1 on the first leg,
        /// and get speeds that reach the new point's scale when the duration runs out.
        /// </summary>
        private void UpdateMoveParameters(MovePoint newPoint, MovePoint oldPoint)
        {
            currentPointRemainingDuration = newPoint.durationInSec;
            if (oldPoint == null)
            {
                currentScreenWidthCoeff = 1f; // from main screen size
                currentScreenHeightCoeff = 1f; // from main screen size

                // Example: going from 1 to 2 over 4 seconds gives 0.25 per second.
                scaleSpeedX = CalcSpeed(1f, newPoint.NormalizedScaleX, currentPointRemainingDuration);
                scaleSpeedY = CalcSpeed(1f, newPoint.NormalizedScaleY, currentPointRemainingDuration);
            }
            else
            {
                // Snapping to the old point's scale here discards any drift and overshoot left by
                // per-frame stepping.
                currentScreenWidthCoeff = oldPoint.NormalizedScaleX;
                currentScreenHeightCoeff = oldPoint.NormalizedScaleY;

                scaleSpeedX = CalcSpeed(currentScreenWidthCoeff, newPoint.NormalizedScaleX,
                    currentPointRemainingDuration);
                scaleSpeedY = CalcSpeed(currentScreenHeightCoeff, newPoint.NormalizedScaleY,
                    currentPointRemainingDuration);
            }

            // The point's offsets are randomized again on each switch to it, before its scaled
            // speed and target are read below.
            newPoint.RandomizeCoordinateOffsets();

            var movePointX = newPoint.GetScaledSpeedX(screenWidth);
            var movePointY = newPoint.GetScaledSpeedY(screenHeight);
            this.moveSpeed = new Vector3(movePointX, movePointY);
            this.targetAlertPos = new Vector3(newPoint.GetScaledX(screenWidth), newPoint.GetScaledY(screenHeight), 0f);
            this.rotSpeed = new Vector3(newPoint.rotSpeedXDegree, newPoint.rotSpeedYDegree, newPoint.rotSpeedZDegree);
        }

        private static float CalcSpeed(float currentPos, float targetPos, float durationInSec)
        {
            // A zero or near-zero duration gives no speed, which avoids a division by zero; the
            // coefficient then holds until the next switch snaps it.
            return durationInSec <= float.Epsilon ? 0f : (targetPos - currentPos) / durationInSec;
        }

        /// <summary>
        /// Per-frame task body. It applies the same move, resize and rotation to the video and
        /// image RawImages of the alert, then switches to the next point when the current leg's
        /// time runs out.
        /// </summary>
        private void ProcessMove(float dt)
        {
            var pointsLen = points.Length;
            if (pointsLen == 0)
            {
                if (isDebug)
                {
                    LogWarning("move_alert MoveAlertCounter->ProcessMove zero points");
                }

                return;
            }

            // video and image present - using the same targetAlertPos for both because configs for scale, rotation and position are shared

            var videoObj = MediaOutputFactory.GetVideoOutputByAlertId(alertId);
            var imageObj = MediaOutputFactory.GetImageOutputByAlertId(alertId);
            if (videoObj == null && imageObj == null)
            {
                LogWarning("move_alert can't find an object for " + alertId);

                // When neither output exists, the task is deactivated rather than removed, so it
                // stays registered under its id.
                CommandManager.FrameCommandTaskManager.SetTaskActiveState(GetTaskId(animationId), false);
                return;
            }

            // Each helper returns null when the object or its RawImage is missing, and the scale
            // and rotation helpers below skip null.
            var videoTrans = ChangeRawImagePos(videoObj?.videoOutput, dt);
            var imageTrans = ChangeRawImagePos(imageObj?.imageOutput, dt);

            var dtScaleSpeedX = scaleSpeedX * dt;
            var dtScaleSpeedY = scaleSpeedY * dt;
            if (Utils.IsNotZeroFloat(dtScaleSpeedX))
            {
                currentScreenWidthCoeff += dtScaleSpeedX;
                ChangeRawImageScaleX(videoTrans);
                ChangeRawImageScaleX(imageTrans);
            }

            if (Utils.IsNotZeroFloat(dtScaleSpeedY))
            {
                currentScreenHeightCoeff += dtScaleSpeedY;
                ChangeRawImageScaleY(videoTrans);
                ChangeRawImageScaleY(imageTrans);
            }

            ChangeRawImageRotation(videoTrans, dt);
            ChangeRawImageRotation(imageTrans, dt);

            // Time left over past zero is not carried into the next leg.
            currentPointRemainingDuration -= dt;
            if (currentPointRemainingDuration <= 0f)
            {
                var oldPoint = points[currentPointIndex];
                // With two or more points, a random switch never repeats the current point.
                if (isRandomizePoint)
                {
                    currentPointIndex = GetRandomIndex();
                }
                else
                {
                    currentPointIndex++;
                    if (currentPointIndex >= pointsLen)
                    {
                        currentPointIndex = 0;
                    }
                }

                var newPoint = points[currentPointIndex];
                UpdateMoveParameters(newPoint, oldPoint);
            }
        }

        /// <summary>
        /// Builds the list of all indices, optionally removes the current one, and picks one
        /// uniformly. Example: with three points and current index 1, the list is [0, 2]. With one
        /// point it returns 0.
        /// </summary>
        private int GetRandomIndex(bool isRemoveCurrentIndex = true)
        {
            var pointsLen = points.Length;
            if (pointsLen == 1)
            {
                return 0;
            }

            var list = Enumerable.Range(0, pointsLen).ToList();
            if (isRemoveCurrentIndex)
            {
                list.RemoveAt(currentPointIndex);
            }

            var newIndex = Utils.random.Next(0, list.Count);
            return list[newIndex];
        }

        private RectTransform InitRawImage(GameObject obj)
        {
            var trans = GetAlertTransform(obj);
            if (trans == null)
            {
                return null;
            }

            // Centered anchors and pivot make size changes grow evenly on both sides and make
            // rotation turn around the image's middle.
            var anchorPos = new Vector2(0.5f, 0.5f);
            trans.anchorMin = anchorPos;
            trans.anchorMax = anchorPos;

            trans.pivot = anchorPos;
            trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scaledScreenWitdh * currentScreenWidthCoeff);
            trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scaledScreenHeight * currentScreenHeightCoeff);
            trans.localPosition = new Vector3(0f, 0f, 0f);
            trans.localRotation = Quaternion.identity;

            return trans;
        }

        private void ChangeRawImageScaleX(RectTransform trans)
        {
            if (trans != null)
            {
                trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scaledScreenWitdh * currentScreenWidthCoeff);
            }
        }


        private void ChangeRawImageScaleY(RectTransform trans)
        {
            if (trans != null)
            {
                trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scaledScreenHeight * currentScreenHeightCoeff);
            }
        }

        private void ChangeRawImageRotation(RectTransform trans, float dt)
        {
            if (trans == null)
            {
                return;
            }

            // Rotation accumulates: each frame adds rotSpeed times dt degrees on top of the
            // current rotation.
            trans.rotation *= Quaternion.Euler(rotSpeed.x * dt, rotSpeed.y * dt, rotSpeed.z * dt);
        }

        private RectTransform GetAlertTransform(GameObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Passing true includes inactive children, so a hidden output is still found.
            var img = obj.GetComponentInChildren<RawImage>(true);
            if (img == null)
            {
                return null;
            }

            var trans = img.rectTransform;
            return trans;
        }

        private RectTransform ChangeRawImagePos(GameObject obj, float dt)
        {
            var trans = GetAlertTransform(obj);
            if (trans == null)
            {
                return null;
            }

            trans.localPosition = MoveWithSpeed(trans.localPosition, targetAlertPos, moveSpeed, dt);
            return trans;
        }

        /// <summary>
        /// One id per animation id, so commands that share it update or remove the same task.
        /// </summary>
        public static string GetTaskId(string animationId)
        {
            return "move_alert_" + animationId;
        }

        public void Execute()
        {
            IsCompleted = true;

            var taskId = GetTaskId(animationId);

            // Unless told to ignore app settings, a disabled alert-animation setting removes any
            // earlier task with this id and stops here.
            if (!isIgnoreAppSettings && !Utils.pluginConfigInstance.isEnabledAlertAnimation)
            {
                logger?.LogDebug("move_alert will be ignored due to command and alert animation configs");

                CommandManager.FrameCommandTaskManager.RemoveTask(taskId);
                return;
            }

            // Registers ProcessMove under the task id, with isActiveAtStart as its start state.
            CommandManager.FrameCommandTaskManager.AddOrUpdateTask(taskId, ProcessMove, isActiveAtStart);

            var postInitTaskId = taskId + "_post_init";
            // Runs every frame until at least one output exists, then sizes and centers it and
            // removes itself. InitRawImage uses the coefficients current at that moment.
            CommandManager.FrameCommandTaskManager.AddOrUpdateTask(postInitTaskId, (float dt) =>
            {
                bool isProcessed = false;
                var videoObj = MediaOutputFactory.GetVideoOutputByAlertId(alertId);
                var imageObj = MediaOutputFactory.GetImageOutputByAlertId(alertId);
                if (videoObj != null)
                {
                    isProcessed = true;
                    InitRawImage(videoObj.videoOutput);
                }

                if (imageObj != null)
                {
                    isProcessed = true;
                    InitRawImage(imageObj.imageOutput);
                }

                if (isProcessed)
                {
                    CommandManager.FrameCommandTaskManager.RemoveTask(postInitTaskId);
                }
            }, true);

            // With zero points both tasks stay registered, but ProcessMove returns at once on
            // every frame.
            if (points.Length == 0)
            {
                return;
            }

            currentPointIndex = isRandomizePoint ? GetRandomIndex(false) : 0;
            UpdateMoveParameters(points[currentPointIndex], null);
        }
    }
}
