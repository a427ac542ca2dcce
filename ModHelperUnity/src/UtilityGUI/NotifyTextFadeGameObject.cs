/*
 * Draws each queued notification as a grey background image with centred text, on its own
 * screen-space overlay canvas. Both are faded in, held, faded out, then followed by a wait before
 * the next message. Settings and the background texture are loaded either eagerly through
 * ReloadResource or lazily when the first message starts showing, with built-in defaults when
 * loading fails. The canvas objects are created at the start of the show stage and destroyed when
 * the hide stage finishes. The opacity field doubles as stage progress, with -1 marking a
 * completed fade.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using JS = ModHelper.UtilityJson;

namespace ModHelperUnity.UtilityGUI
{
    public class NotifyTextFadeGameObject : HelperNotifyManagerOnUpdate, ModHelperUnity.Interfaces.IComponentReloadResource
    {
        /// <summary>
        /// Null until LoadSettings runs; StartShowAnimation checks it, so positions and sizes are
        /// computed from loaded or default settings.
        /// </summary>
        protected NotifyTextFadeSettingsData settings;
        protected Texture2D background;

        /// <summary>
        /// Computed per message in StartShowAnimation as a percentage of the reference screen size,
        /// and used as the image's local position inside the canvas.
        /// </summary>
        protected float leftPos; 
        protected float topPos;
        protected float targetOpacity = 1f; // = 255, [0, 1]
        /// <summary>
        /// Current alpha during fades; -1 means the show fade has completed or, in the hide stage,
        /// that the post-fade delay is running.
        /// </summary>
        protected float opacity;
        /// <summary>
        /// Seconds left in the wait after fade-out, counted down by UpdateProcessHideAnimation.
        /// </summary>
        protected float counterDelay;

        protected GameObject canvas;
        protected GameObject text;
        protected GameObject image;
        protected CanvasRenderer textRenderer;
        protected CanvasRenderer imageRenderer;
        protected Font font;

        protected void LogDebug(string s)
        {
        }

        /// <summary>
        /// Any exception while reading or parsing falls back to fixed defaults, which leave the
        /// container position offsets and the text offsets at zero.
        /// </summary>
        protected void LoadSettings(string settingsPath = "notify_settings.data")
        {
            try
            {
                var fullPath = Path.Combine(ModHelper.UtilitySettings.BaseFolder, settingsPath);
                settings = JS.Generate(logger).FromFile<NotifyTextFadeSettingsData>(fullPath);
            }
            catch(Exception ex)
            {
                Log($"NotifyTextFade load error {ex}");
                settings = new NotifyTextFadeSettingsData()
                {
                    fadeDuration = 1f,
                    notifyDuration = 2f,
                    notifyDelay = 1f,
                    textColor = new Color32(255, 255, 255, 255),
                    textPixelsPadding = new PaddingData(0, 0, 0, 0),
                    fontSize = 14
                };
            }
            // The font is created at size 14 whatever the settings say; the displayed size comes
            // from settings.fontSize on the Text component.
            font = Font.CreateDynamicFontFromOSFont("Arial", 14);
            // This replaces the default duration given to PostInit, so one-argument
            // AddNotifyToQueue calls made after loading use notifyDuration.
            defaultDuration = settings.notifyDuration;
            Log($"read settings {settings}"); 
        }

        protected void ValidateTexture()
        {
            LogDebug("ValidateTexture");
            // Only builds a texture when none exists, so a texture loaded by ReloadResource is
            // kept; the fallback is 200 by 50 and filled with one translucent grey.
            if (background == null)
            {
                var borderColor = new Color32(100, 100, 100, 120);
                background = new Texture2D(200, 50, TextureFormat.ARGB32, false);
                var colorsArray = background.GetPixels32();
                for (int i = 0; i < colorsArray.Length; i++)
                {
                    colorsArray[i] = borderColor;
                }
                background.SetPixels32(colorsArray);
                background.Apply();
            }
            LogDebug("ValidateTexture end");
        }

        #region Animations

        protected override void StartShowAnimation()
        {
            LogDebug("StartShowAnimation");
            base.StartShowAnimation();
            ValidateTexture();
            if (settings == null)
            {
                LoadSettings();
            }
            // Offsets are percentages: with a reference width of 1920 and notifyPositionLeftOffset
            // 10, leftPos is 192.
            leftPos = UtilityUI.StandardScreenWidth * settings.notifyPositionLeftOffset / 100f;
            topPos = UtilityUI.StandardScreenHeight * settings.notifyPositionTopOffset / 100f;

            LogDebug($"currentResolution {Screen.currentResolution.width} {Screen.currentResolution.height}");
            LogDebug($"Screen {Screen.width} {Screen.height}");

            // Starting at zero means the show step that runs later in this same frame sets both
            // renderers to an alpha near zero.
            opacity = 0f;
            CreateNotifyItems();
            LogDebug("StartShowAnimation end");
        }

        protected override void FinishHideAnimation()
        {
            LogDebug("FinishHideAnimation");
            base.FinishHideAnimation();
            DeleteNotifyItems();
            LogDebug("FinishHideAnimation end");
        }

        protected override void StartHideAnimation()
        {
            base.StartHideAnimation();
            // Fade-out starts from full opacity, which also replaces the -1 marker left by the
            // show stage.
            opacity = targetOpacity;
        }

        protected void SetOpacity(CanvasRenderer renderer)
        {
            if(renderer != null)
            {
                renderer.SetAlpha(opacity);
            }
        }

        protected void CreateNotifyItems()
        {
            LogDebug("CreateNotifyItems");

            // Clearing first keeps a repeated call from leaving older objects on screen.
            DeleteNotifyItems();

            // canvas
            canvas = new GameObject();
            var canv = canvas.AddComponent<Canvas>();
            canv.renderMode = RenderMode.ScreenSpaceOverlay;
            canv.pixelPerfect = true;
            var canvasScaler = canvas.AddComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // With ScaleWithScreenSize and this reference resolution, positions and sizes below
            // are in reference-screen units rather than device pixels.
            canvasScaler.referenceResolution = new Vector2(UtilityUI.StandardScreenWidth, UtilityUI.StandardScreenHeight);

            // image
            image = new GameObject();
            imageRenderer = image.AddComponent<CanvasRenderer>();
            image.transform.parent = canvas.transform;
            var img = image.AddComponent<Image>();
            if (img.material != null)
            {
                img.material.mainTexture = background;
            }
            img.transform.localPosition = new Vector3(leftPos, topPos, 0f);
            var imageRectTransform = image.GetComponent<RectTransform>();
            if (imageRectTransform != null)
            {
                // The image takes the background's size, which is 200 by 50 for the generated
                // fallback.
                imageRectTransform.sizeDelta = new Vector2(background.width, background.height);
            }

            // text
            text = new GameObject();
            textRenderer = text.AddComponent<CanvasRenderer>();
            text.transform.parent = canvas.transform;
            var txt = text.AddComponent<Text>();
            txt.alignment = TextAnchor.MiddleCenter;
            txt.fontSize = settings.fontSize;
            txt.color = settings.textColor;
            txt.font = font;
            txt.supportRichText = true;
            txt.transform.localPosition = new Vector3(leftPos + settings.textPositionLeftPixelsOffset, topPos + settings.textPositionTopPixelsOffset, 0f);
            var textRectTransform = text.GetComponent<RectTransform>();
            if (textRectTransform != null)
            {
                var padHor = settings.textPixelsPadding.left + settings.textPixelsPadding.right;
                var padVer = settings.textPixelsPadding.top + settings.textPixelsPadding.bottom;
                // The text area is the background size minus padding: with left and right padding
                // of 10 each, a 200-wide background gives a 180-wide text box.
                textRectTransform.sizeDelta = new Vector2(background.width - padHor, background.height - padVer);
            }

            // CurrentMessage is the queue head chosen by the base Update, which sets it before
            // calling StartShowAnimation.
            txt.text = CurrentMessage.GetMessage();
            
            LogDebug("CreateNotifyItems end");
        }

        protected void DeleteNotifyItems()
        {
            LogDebug("DeleteNotifyItems");

            // Renderer references are cleared first, so SetOpacity ignores them once their objects
            // are being destroyed.
            textRenderer = null;
            imageRenderer = null;
            var arr = new GameObject[]
            {
                text,
                image,
                canvas
            };
            foreach (var item in arr)
            {
                if (item != null)
                {
                    // Unity defers Destroy to the end of the frame; the fields are nulled right
                    // away so new items can be created in the meantime.
                    UnityEngine.Object.Destroy(item);
                }
            }
            text = null;
            image = null;
            canvas = null;

            LogDebug("DeleteNotifyItems end");
        }

        protected void SetActualNotifyItemsState()
        {
            SetOpacity(textRenderer);
            SetOpacity(imageRenderer);
        }

        protected override void UpdateProcessShowAnimation()
        {
            // The -1 marker left when a fade completes makes any further call do nothing.
            if(opacity <= -1f)
            {
                return;
            }
            // With fadeDuration 1 and 0.02-second frames, opacity gains 0.02 per frame and reaches
            // 1 after 50 frames.
            opacity += Time.deltaTime / settings.fadeDuration;
            if(opacity >= targetOpacity)
            {
                opacity = targetOpacity;
                SetActualNotifyItemsState();
                
                // The final alpha is applied before switching to the -1 marker, so the renderers
                // end exactly at targetOpacity.
                opacity = -1f;
                FinishShowAnimation();
            }
            else
            {
                SetActualNotifyItemsState();
            }
        }

        protected override void UpdateProcessHideAnimation()
        {
            // Second hide phase: the fade is over, and the items stay invisible until notifyDelay
            // seconds pass, after which the base class is told the message is done.
            if(opacity <= -1f)
            {
                counterDelay -= Time.deltaTime;
                if(counterDelay <= 0)
                {
                    FinishHideAnimation();
                }
                return;
            }

            opacity -= Time.deltaTime / settings.fadeDuration;
            if(opacity <= 0)
            {
                opacity = 0f;
                SetActualNotifyItemsState();
                opacity = -1f;
                // Starting the wait here makes the gap between two messages notifyDelay plus the
                // fade-out and the next fade-in.
                counterDelay = settings.notifyDelay;
            }
            else
            {
                SetActualNotifyItemsState();
            }
        }

        // ComponentReloadResource implementation

        public void ReloadResource(string imagePath = "notify_background.data", string settingsPath = "notify_settings.data")
        {
            LogDebug("ReloadResource");
            bool result;

            try
            {
                // Load settings file (it falls back to defaults itself, so a missing image can't skip it)
                LoadSettings(settingsPath);

                imagePath = Path.Combine(ModHelper.UtilitySettings.BaseFolder, imagePath);

                // Load the Raw Data
                byte[] tmp = File.ReadAllBytes(imagePath);

                // Create the Texture
                background = new Texture2D(2, 2);

                // Load the data into the texture (this will resize the texture automatically)
                result = background.LoadImage(tmp);
            }

            catch (FileNotFoundException fe)
            {
                // Every failure path sets result to false, as does an image that LoadImage cannot
                // decode.
                result = false;
                Log($"error in NotifyTextWithBackground.ReloadResource can't find file {fe}.");
            }
            catch (Exception ex)
            {
                result = false;
                Log($"error in NotifyTextWithBackground.ReloadResource(path = {imagePath}){Environment.NewLine}{ex}");
            }

            // On failure, the background is reset and rebuilt as the generated grey texture rather
            // than keeping a texture that failed to load.
            if(!result)
            {
                background = null;
                ValidateTexture();
            }
            LogDebug("ReloadResource end");
        }

        #endregion // Animations
    }
}
