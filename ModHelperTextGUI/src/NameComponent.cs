/*
 * Shows a screen-space text label over the game object it is attached to, scaling its font and
 * offset with camera distance. Init must run first: it builds a child root with an overlay Canvas
 * and a child Text object, and sets the activation flag that Update checks. Each frame, Update
 * hides the whole root when the object is too far from a caller-supplied base point. It hides just
 * the text when the object is off-screen. Otherwise it recomputes distance, font size and world
 * offset, then projects that point to screen pixels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ModHelperTextGUI {
    public class NameComponent : MonoBehaviour {
        public Camera gameCamera = null;
        public string displayedText = "test name";
        public int textFontSize = 24;
        public Color textColor = new Color32(255, 255, 255, 255);
        public bool isEnableTextFontScaleAtDistance = true;
        public int textFontMinSize = 12;
        public int textFontMaxSize = 40;
        /// <summary>
        /// Numerator of the font scale: coefficient = this / camera distance, so at distance 7 the
        /// font is textFontSize and at 14 it is half of it.
        /// </summary>
        public float textFontCoeffDistanceFactor = 7.0f;
        /// <summary>
        /// Smallest change, in points, that lets a newly scaled font size replace the current one;
        /// smaller changes keep the old size.
        /// </summary>
        public int textFontChangeStep = 2;
        public bool isEnableTextOffsetScaleAtDistance = true;
        public Vector3 textOffset = new Vector3(0.0f, 1.0f, 0.0f);
        public Vector3 textOffsetMin = new Vector3(-5.0f, -5.0f, -5.0f);
        public Vector3 textOffsetMax = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Distance at which the offset coefficient 1 - distance / this reaches zero; beyond it the
        /// offset flips sign.
        /// </summary>
        public float textPosCoeffDistanceFactor = 12.0f;
        public Font textFont = null;
        protected float textFontSizeCoeff = 1.0f;
        protected float textOffsetCoeff = 1.0f;
        protected float distanceFromParentToCamera;
        public bool isEnableShadow = true;
        public Color textShadowColor = new Color32(0, 0, 0, 128);
        public Vector2 textShadowDistance;
        public bool isDisableTextByRange = true;
        public float disableTextRange = 150.0f;

        protected bool isActivated = false;
        protected Canvas canvas = null;
        protected GameObject root = null;
        protected GameObject textObj = null;
        protected Text textUI = null;
        /// <summary>
        /// Font size and offset last computed; Update writes these to the Text and its position
        /// each frame.
        /// </summary>
        protected int actualTextFontSize = 0;
        protected Vector3 actualTextOffset = new Vector3(0.0f, 0.0f, 0.0f);

        public Action<string> debugLog = null;

        public Text TextUI {
            get => textUI;
        }

        /// <summary>
        /// Returns the world point the range check measures from; left null, the label is never
        /// hidden by range.
        /// </summary>
        public Func<Vector3> getBasePointForDisableRange = null;

        /// <summary>
        /// Can be called again: an existing root, canvas and text are reused and only their
        /// settings are reapplied. Falls back to Camera.main when no camera is set.
        /// </summary>
        public virtual void Init() {
            if (gameCamera == null) {
                gameCamera = Camera.main;
            }
            if (root == null) {
                root = new GameObject("bft_text_root");
                root.transform.SetParent(gameObject.transform, false);
            }
            if (canvas == null) {
                canvas = root.AddComponent<Canvas>();
                CanvasScaler scaler = root.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPhysicalSize;
            }
            // In overlay mode the Text's transform position is in screen pixels, which Update
            // relies on when it assigns WorldToScreenPoint output.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.pixelPerfect = true;
            InitText();
            isActivated = true;
            root.SetActive(true);
        }

        protected virtual void DebugLog(string msg) {
            debugLog?.Invoke(msg);
        }

        /// <summary>
        /// Creates the Text child once, adding a Shadow only if shadows are enabled at that first
        /// call; later calls only reapply font, color, text, size, offset and shadow settings.
        /// </summary>
        protected virtual void InitText() {
            if (textUI == null) {
                textObj = new GameObject("bft_text");
                textUI = textObj.AddComponent<Text>();
                textObj.transform.SetParent(root.transform, false);
                if (isEnableShadow) {
                    textObj.AddComponent<Shadow>();
                }
            }
            if (textFont == null) {
                // Falls back to Unity's built-in Arial when no font is given.
                textFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            textUI.font = textFont;
            textUI.color = textColor;
            textUI.text = displayedText;
            // Resets the scaled size to the base size, so distance scaling restarts from
            // textFontSize after each Init.
            textUI.fontSize = actualTextFontSize = textFontSize;
            // Overflow in both directions stops wrapping and clipping, and UpperCenter aligns the
            // text to the top centre of its rect.
            textUI.verticalOverflow = VerticalWrapMode.Overflow;
            textUI.horizontalOverflow = HorizontalWrapMode.Overflow;
            textUI.alignment = TextAnchor.UpperCenter;
            actualTextOffset = textOffset;
            // TryGetComponent covers a text built while shadows were off, where no Shadow exists
            // to configure.
            if (isEnableShadow && textObj.TryGetComponent<Shadow>(out var shadow)) {
                shadow.effectColor = textShadowColor;
                shadow.effectDistance = textShadowDistance;
            }
        }

        /// <summary>
        /// With defaults (24 pt, factor 7, range 12–40): at distance 14 the coefficient is 0.5 and
        /// the size 12; at 3.5 it is 2, giving 48, clamped to 40. If the previous size was 13, the
        /// new 12 differs by 1, under the step of 2, so 13 is kept.
        /// </summary>
        protected virtual void UpdateTextFontSizeCoeff() {
            textFontSizeCoeff = textFontCoeffDistanceFactor / distanceFromParentToCamera;
            int oldTextFontSize = actualTextFontSize;
            // The int cast truncates, so 24 × 0.55 = 13.2 becomes 13 before clamping.
            actualTextFontSize = Mathf.Clamp((int)(textFontSize * textFontSizeCoeff), textFontMinSize, textFontMaxSize);
            if (Mathf.Abs(actualTextFontSize - oldTextFontSize) < textFontChangeStep) {
                actualTextFontSize = oldTextFontSize;
            }
        }

        /// <summary>
        /// With defaults (offset (0,1,0), factor 12): at distance 6 the coefficient is 0.5, giving
        /// (0,0.5,0); at 24 it is -1, giving (0,-1,0); at 120 it is -9, and y is clamped to -5.
        /// Each axis is clamped separately to textOffsetMin..textOffsetMax.
        /// </summary>
        protected virtual void UpdateTextOffset() {
            textOffsetCoeff = 1.0f - distanceFromParentToCamera / textPosCoeffDistanceFactor;
            actualTextOffset = textOffset * textOffsetCoeff;
            actualTextOffset.x = Mathf.Clamp(actualTextOffset.x, textOffsetMin.x, textOffsetMax.x);
            actualTextOffset.y = Mathf.Clamp(actualTextOffset.y, textOffsetMin.y, textOffsetMax.y);
            actualTextOffset.z = Mathf.Clamp(actualTextOffset.z, textOffsetMin.z, textOffsetMax.z);
        }

        /// <summary>
        /// Compares the root's world position with the supplied base point; at the default range of
        /// 150, a distance of exactly 150 already hides the label. A throwing callback is logged
        /// and treated as in range, so the label stays shown.
        /// </summary>
        protected bool IsNeedDisableText() {
            if (getBasePointForDisableRange == null) {
                return false;
            }
            try {
                Vector3 pos = getBasePointForDisableRange();
                Vector3 offset = root.transform.position - pos;
                return offset.magnitude >= disableTextRange;
            } catch (Exception e) {
                DebugLog($"IsNeedDisableText error: {e}");
                return false;
            }
        }
        
        /// <summary>
        /// Does nothing until Init has run, and nothing while no camera is available.
        /// </summary>
        protected virtual void Update() {
            if (isActivated && gameCamera != null) {
                if (isDisableTextByRange) {
                    bool isNeedDisableText = IsNeedDisableText();
                    // isEnabled is read before any toggle below, so a root re-enabled this frame
                    // still returns early and is positioned from the next frame on.
                    bool isEnabled = root.activeSelf;
                    if (isEnabled && isNeedDisableText) {
                        root.SetActive(false);
                        DebugLog("name is disabled");
                        return;
                    } else if (!isEnabled && !isNeedDisableText) {
                        root.SetActive(true);
                        DebugLog("name is enabled");
                    }
                    if (!isEnabled) {
                        return;
                    }
                }
                // Visibility is tested on the object's pivot, not on the offset text point.
                if (Utility.IsCanBeSeen(gameCamera, gameObject)) {
                    if (!textObj.activeSelf) {
                        textObj.SetActive(true);
                    }
                    // Distance is measured from the object itself, not from the root or the text.
                    distanceFromParentToCamera = (gameCamera.transform.position - gameObject.transform.position).magnitude;
                    if (isEnableTextFontScaleAtDistance) {
                        UpdateTextFontSizeCoeff();
                    }
                    textUI.fontSize = actualTextFontSize;
                    Vector3 worldTextPos = gameObject.transform.position;
                    // With offset scaling off, the text sits on the object's position itself,
                    // without textOffset.
                    if (isEnableTextOffsetScaleAtDistance) {
                        UpdateTextOffset();
                        worldTextPos += actualTextOffset;
                    }
                    // WorldToScreenPoint gives pixel x and y plus depth in z; on the overlay
                    // canvas that becomes the text's screen position.
                    textObj.transform.position = gameCamera.WorldToScreenPoint(worldTextPos);
                } else {
                    if (textObj.activeSelf) {
                        textObj.SetActive(false);
                    }
                }
            }
        }
    }
}
