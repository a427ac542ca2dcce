/*
 * Draws one notification banner: a picture chosen by event type, centred horizontally, with the
 * message over it, fading in and out. NotifyController calls ShowFade, which stores text and type
 * and schedules a timer that clears showFade after notifyDuration seconds. Update moves alpha
 * toward 1 or 0, and OnGUI draws with that alpha unless the game menu is open or notifications are
 * disabled. Settings come from notify_settings.data, falling back to defaults on any error, and
 * also set the controller's gap between notifications.
 */
using System;
using TheForest.UI;
using ModHelperUnity;
using UnityEngine;
using ModHelper.Interfaces;
using forest_mod.Services;

namespace forest_mod
{
    public class NotifyFade : MonoBehaviour
    {

        private Color tempColor;
        private float alpha;
        private float targetAlpha;
        private bool showFade;
        private string labelText;
        /// <summary>
        /// Both picture files are read from the base folder by ReloadPictures.
        /// </summary>
        private readonly string negativePicturePath = System.IO.Path.Combine(ModHelper.UtilitySettings.BaseFolder, "title_neg.png");
        private readonly string positivePicturePath = System.IO.Path.Combine(ModHelper.UtilitySettings.BaseFolder, "title_poz.png");
        private string eventBadOrGood;
        /// <summary>
        /// Null until the first Update loads it; any load failure leaves a default instance
        /// instead.
        /// </summary>
        private NotifySettingsData settings;
        private byte[] negativePictureFileData;
        private byte[] positivePictureFileData;
        private Texture2D textureNegativePicture;
        private Texture2D texturePositivePicture;

        public void LoadFadeSettings()
        {
            try
            {
                var settingsPath = System.IO.Path.Combine(ModHelper.UtilitySettings.BaseFolder, "notify_settings.data");
                this.settings = ModHelper.UtilityJson.Generate(forest_mod.Helpers.LoggerFactory.Logger).FromFile<NotifySettingsData>(settingsPath);
                // The gap between notifications is display time plus the extra delay, 30 + 1 = 31
                // s with defaults; if loading throws, this line is skipped and the controller
                // keeps its own baseDelay.
                forest_mod.Helpers.NotifyFactory.Instance.baseDelay = settings.notifyDuration + settings.notifyDelay;
            }
            catch (Exception)
            {
                settings = new NotifySettingsData();
            }
        }

        private void Start()
        {
            ReloadPictures();
        }


        public void ReloadPictures()
        {
            this.negativePictureFileData = System.IO.File.ReadAllBytes(negativePicturePath);
            this.positivePictureFileData = System.IO.File.ReadAllBytes(positivePicturePath);
            // The 2x2 size is only initial; LoadImage resizes the texture to the decoded image.
            this.textureNegativePicture = new Texture2D(2, 2);
            this.textureNegativePicture.LoadImage(negativePictureFileData);
            this.texturePositivePicture = new Texture2D(2, 2);
            this.texturePositivePicture.LoadImage(positivePictureFileData);
            forest_mod.Helpers.WriteLogsEverywhere.Log($"Positive: width {texturePositivePicture.width}, height {texturePositivePicture.height}");
            forest_mod.Helpers.WriteLogsEverywhere.Log($"Negative: width {textureNegativePicture.width}, height {textureNegativePicture.height}");
        }
        


        private void Update()
        {
            if (settings == null)
            {
                LoadFadeSettings();
            }
            if (showFade)
            {
                targetAlpha = 1f;
            }
            else
            {
                if (settings.testingNotify)
                {
                    targetAlpha = 1f;
                }
                else
                {
                    targetAlpha = 0f;
                }
                // Text is cleared whenever nothing is showing, so a fade-out draws the picture
                // without the old message.
                labelText = "";
            }
            if (!Mathf.Approximately(alpha, targetAlpha))
            {
                // fadeDuration acts as alpha change per second: with 5, a full fade from 0 to 1
                // takes 0.2 s.
                alpha = Mathf.MoveTowards(alpha, targetAlpha, settings.fadeDuration * Time.deltaTime);
            }
        }

        /// <summary>
        /// NotifyController waits baseDelay (notifyDuration + notifyDelay) between calls, so with
        /// defaults the previous timer has fired before the next banner is shown.
        /// </summary>
        public void ShowFade(string msg, string eventType)
        {
            eventBadOrGood = eventType;
            labelText = msg;
            showFade = true;
            forest_mod.Helpers.ScheduleFactory.Instance.NewTimerTask(new ModHelper.TimerTaskData
            {
                durationInSec = settings.notifyDuration,
                finishAction = () =>
                {
                    forest_mod.Helpers.WriteLogsEverywhere.Log("Off GUI");
                    showFade = false;
                }
            });
        }

        public void DisableFade()
        {
            showFade = false;
        }

        /// <summary>
        /// Ratio of current to reference size, e.g. a 960-wide screen against a reference of 1920
        /// gives 0.5; equal sizes return exactly 1, which the padding code tests for.
        /// </summary>
        public float calcScreenFactor(int baseScreenSize, int currentScreenSize)
        {
            if (baseScreenSize != currentScreenSize)
            {
                return (float)currentScreenSize / (float)baseScreenSize;
            }
            return 1f;
        }

        private void OnGUI()
        {
            // Nothing is drawn while the game's menu input state is active or notifications are
            // disabled in settings.
            if (!TheForest.Utils.Input.GetState(TheForest.Utils.InputState.Menu) && this.settings.enableNotify)
            {
                Matrix4x4 oldMatrix = GUI.matrix;
                this.tempColor = GUI.color;

                tempColor.a = this.alpha;
                GUI.color = tempColor;
                // Any type other than "badEvent" uses the positive picture and the good text
                // colour.
                Texture2D picture = eventBadOrGood == "badEvent" ? textureNegativePicture : texturePositivePicture;

                var screenFactorX = calcScreenFactor(ModHelperUnity.UtilityUI.StandardScreenWidth, Screen.width);
                var screenFactorY = calcScreenFactor(ModHelperUnity.UtilityUI.StandardScreenHeight, Screen.height);

                float pictureWidthPositioned = picture.width * screenFactorX;
                float pictureHeightPositioned = picture.height * screenFactorY;

                // Centred horizontally; vertically the free space is scaled by 0.5 +
                // alertsHeightOffset, so the default -0.45 gives 0.05 and places the banner near
                // the top.
                Rect rect = new Rect
                {
                    x = (Screen.width - pictureWidthPositioned) * 0.5f,
                    y = (Screen.height - pictureHeightPositioned) * (0.5f + settings.alertsHeightOffset),
                    width = pictureWidthPositioned,
                    height = pictureHeightPositioned
                };

                // The font scales by the smaller factor so text fits on both axes, while padding
                // scales by the larger one.
                float shrinkScreenFactorX = Math.Min(screenFactorX,screenFactorY);
                float growScreenFactorY = Math.Max(screenFactorX, screenFactorY);

                GUIStyle labelStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = (int)(settings.fontSize * shrinkScreenFactorX),
                    alignment = TextAnchor.MiddleCenter,
                    richText = true,
                    fixedWidth = pictureWidthPositioned, //else text outside in centered position
                    fixedHeight = pictureHeightPositioned //else text outside in much lower position 
                };

                labelStyle.padding.top = (int)(settings.textTopPadding * growScreenFactorY);
                labelStyle.padding.bottom = (int)(settings.textBottomPadding * growScreenFactorY);

                // Extra side padding applies only when the width matches the reference exactly:
                // defaults give 20 + 10 = 30 before scaling, otherwise 20.
                int horisontalPaddingLeft = screenFactorX == 1 ? settings.textLeftPadding + settings.textLeftExtraPadding : settings.textLeftPadding;
                labelStyle.padding.left = (int)(horisontalPaddingLeft * growScreenFactorY); //to left

                int horisontalPaddingRight = screenFactorX == 1 ? settings.textRightPadding + settings.textRightExtraPadding : settings.textRightPadding;
                labelStyle.padding.right = (int)(horisontalPaddingRight * growScreenFactorY); //to right

                


                labelStyle.normal.textColor = eventBadOrGood == "badEvent" ? settings.badTextColor : settings.goodTextColor;
                GUI.DrawTexture(rect, picture);
                GUI.Label(rect, labelText, labelStyle);
                GUI.matrix = oldMatrix;
            }
        }
    }
}
