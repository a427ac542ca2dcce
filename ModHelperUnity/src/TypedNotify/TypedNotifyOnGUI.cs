/*
 * Draws the base class's current notify with Unity's immediate-mode GUI: a per-type background
 * texture scaled to the screen, with a rich-text label on top. Each stage update of the base
 * Update loop moves an alpha value toward a target, which is set to 1 when the show animation
 * starts and to 0 when the hide animation starts. OnGUI applies that alpha to the GUI color and to
 * the color tags in the text. Fonts come from Resources, loaded in InternalPostInit and keyed by
 * path; otherwise GetFont creates OS fonts, cached by path and size.
 */
using System;
using System.Collections.Generic;
using ModHelperUnity.Data;
using ModHelperUnity.Utilities;
using UnityEngine;

namespace ModHelperUnity.TypedNotify
{
    /// <summary>
    /// Notify on GUI implementation
    /// </summary>
    public class TypedNotifyOnGUI : TypedNotifyBase
    {
        /// <summary>
        /// Opacity used when drawing, moved between 0 and 1 by SetupAlpha toward targetAlpha.
        /// </summary>
        private float currentAlpha = 0;
        private float targetAlpha = 0;

        /// <summary>
        /// Keys are either a Resources font path or "path_size" for an OS font created on demand.
        /// </summary>
        protected Dictionary<string, Font> fonts;

        protected override void InternalPostInit(ModHelper.Interfaces.IJsonReader reader, string settingsFileName, string settingsFolderPath, ModHelper.Interfaces.ILogger logger = null, Func<string, byte[]> customFileReader = null)
        {
            // Base runs first so that Settings exists before the font loop reads its parameter
            // array.
            base.InternalPostInit(reader, settingsFileName, settingsFolderPath, logger, customFileReader);
            try
            {
                fonts = new Dictionary<string, Font>();
                foreach (var notifyType in Settings.notifyParameters)
                {
                    // Errors are caught per entry, so one bad font does not stop the remaining
                    // types from loading theirs.
                    try
                    {
                        var path = notifyType.fontPath;
                        // Types that share a fontPath load it only once.
                        if (!fonts.ContainsKey(path))
                        {
                            // When no font asset exists at this path, nothing is cached and
                            // GetFont later tries an OS font by that name.
                            var newFont = Resources.Load<Font>(path);
                            // In case we load not valid font (fonts still null)
                            if (newFont != null)
                            {
                                fonts.Add(path, newFont);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (logger != null)
                        {
                            logger.LogError($"TypedNotifyOnGUI loading font: {ex}");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.LogError($"TypedNotifyOnGUI PostInit: {ex}");
                }
            }
        }

        /// <summary>
        /// Get font from Resources folder
        /// </summary>
        protected Font GetFont(string path, int size)
        {
            try
            {
                // A Resources font is returned for any size; the size then comes only from the
                // GUIStyle fontSize.
                if (fonts.ContainsKey(path))
                {
                    return fonts[path];
                }

                // For example, path "Arial" at size 24 caches as "Arial_24", so a screen resize
                // that changes the size creates and caches another font.
                string cachedKey = $"{path}_{size}";
                if (fonts.ContainsKey(cachedKey))
                {
                    return fonts[cachedKey];
                }

                var dynamicFont = Font.CreateDynamicFontFromOSFont(path, size);
                if (dynamicFont != null)
                {
                    fonts.Add(cachedKey, dynamicFont);
                }
                return dynamicFont;
            }
            catch (Exception ex)
            {
                logger?.LogError($"TypedNotifyOnGUI finding font: {ex}");
            }
            // On failure OnGUI keeps the skin's default font.
            return null;
        }

        /// <summary>
        /// Change alpha smoothly
        /// </summary>
        /// <param name="baseDuration"></param>
        protected virtual void SetupAlpha(float baseDuration)
        {
            // The step is deltaTime / baseDuration, so a full 0 to 1 change takes baseDuration
            // seconds: with 0.5 s and 0.02 s frames each step is 0.04, finishing in 25 frames. A
            // zero duration gives an infinite step, and the alpha jumps straight to the target.
            if (!Mathf.Approximately(currentAlpha, targetAlpha))
            {
                currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, Time.deltaTime / baseDuration);
            }
        }

        protected override void UpdateProcessShowAnimation()
        {
            // Uses the configured duration, not the message's countdown copy, so the fade rate
            // stays constant while the countdown shrinks.
            SetupAlpha(CurrentNotifyParameters.showFadeAnimationDuration);
            base.UpdateProcessShowAnimation();
        }

        protected override void UpdateProcessNoAnimationStage()
        {
            // Target is still 1 here, so this only completes a show fade that has not reached full
            // opacity yet.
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
            targetAlpha = 1;
        }

        protected override void StartHideAnimation()
        {
            base.StartHideAnimation();
            targetAlpha = 0;
        }

        /// <summary>
        /// Convert text to faded (cleared alpha)
        /// Last "FF>" is alpha offset from color param postfix <color=#FFFFFF 
        /// </summary>
        protected string GetFadedText(string text)
        {
            // Apply fade animation by replace pattern if it was found
            string fadedColor = ((int)(255 * currentAlpha)).ToString("X2");
            // Only color tags whose alpha byte is FF are rewritten; for example, alpha 0.5 gives
            // (int)127.5 = 127, written as "7F".
            return text.Replace("FF>", fadedColor + ">");
        }

        /// <summary>
        /// Unity call back for drawing UI
        /// </summary>
        protected override void OnGUI()
        {
            base.OnGUI();

            TypedNotifyParameters cachedParams = CurrentNotifyParameters;
            // Nothing is drawn when notifies are disabled globally or for this type, or when no
            // message is active.
            if (Settings.isDisableNotify == false &&
                CurrentMessage != null &&
                cachedParams != null &&
                cachedParams.isDisable == false)
            {
                Matrix4x4 previousMatrix = GUI.matrix;
                Color previousColor = GUI.color;

                Color fadedColor = previousColor;
                fadedColor.a = currentAlpha;
                GUI.color = fadedColor;

                var texture = GetMessageTexture(CurrentMessage.messageType);
                // Factors are relative to 2560x1440: at 1920x1080 both are 0.75, so a 512x128
                // texture is drawn at 384x96.
                float currentScreenFactorWidth = HelperUI.CalcScreenFactor(HelperUI.StandardScreenWidth, Screen.width);
                float currentScreenFactorHeight = HelperUI.CalcScreenFactor(HelperUI.StandardScreenHeight, Screen.height);
                float currentScreenFactorMin = Math.Min(currentScreenFactorWidth, currentScreenFactorHeight);
                float currentScreenFactorMax = Math.Max(currentScreenFactorWidth, currentScreenFactorHeight);
                float displayWidth = texture.width * currentScreenFactorWidth;
                float displayHeight = texture.height * currentScreenFactorHeight;

                // An offset of 0 centres the box and 0.5 puts it flush with the right or bottom
                // edge: screen width 1920 with box width 384 gives x 768 at 0, and 1536 at 0.5.
                var displayRect = new Rect
                {
                    x = ((Screen.width - displayWidth) * (0.5f + cachedParams.notifyHorizontalOffset)),
                    y = ((Screen.height - displayHeight) * (0.5f + cachedParams.notifyVerticalOffset)),
                    width = displayWidth,
                    height = displayHeight
                };

                // The smaller factor is used, so text shrinks with the tighter dimension; fontSize
                // 40 at factor 0.75 becomes 30.
                int fontSize = (int)(cachedParams.fontSize * currentScreenFactorMin);
                GUIStyle fontStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = fontSize,
                    alignment = TextAnchor.MiddleCenter,
                    richText = true,
                    fixedWidth = displayWidth,
                    fixedHeight = displayHeight
                };

                var font = GetFont(cachedParams.fontPath, fontSize);
                if (font != null)
                    fontStyle.font = font;

                fontStyle.padding.top = (int)(cachedParams.textPadding.top * currentScreenFactorMax);
                fontStyle.padding.bottom = (int)(cachedParams.textPadding.bottom * currentScreenFactorMax);
                fontStyle.padding.left = (int)(cachedParams.textPadding.left * currentScreenFactorMax);
                fontStyle.padding.right = (int)(cachedParams.textPadding.right * currentScreenFactorMax);

                // The label color carries the same alpha as the background texture.
                fontStyle.normal.textColor = fadedColor;

                GUI.DrawTexture(displayRect, texture);
                GUI.Label(displayRect, GetFadedText(CurrentMessage.message), fontStyle);

                GUI.matrix = previousMatrix;
            }
        }

        /// <summary>
        /// Request texture by notify type name
        /// </summary>
        protected virtual Texture2D GetMessageTexture(string type)
        {
            // Unknown types get a new blank 2x2 texture on every call.
            if (!messageTextures.ContainsKey(type))
            {
                return new Texture2D(2, 2);
            }

            return messageTextures[type];
        }
    }
}
