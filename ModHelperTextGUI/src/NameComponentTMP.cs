/*
 * Shows a world-space TextMeshPro label as a child of the game object it is attached to, placed
 * above the object's measured height and kept facing the camera. Init builds the child root and
 * its TextMeshPro once. On each call it reapplies text, size, color, position, shadow underlay and
 * layer, and sets the flag Update checks. Each frame, Update hides the root while it is beyond
 * range of a caller-supplied base point and otherwise rotates it to match the camera.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ModHelperTextGUI {
    public class NameComponentTMP : MonoBehaviour {
        public Camera gameCamera = null;
        public string displayedText;
        public float textFontSize = 2.5f;
        public Color textColor = new Color32(255, 255, 255, 255);
        public Vector3 textOffset = new Vector3(0.0f, 0.2f, 0.0f);
        public bool isEnableShadow = true;
        public Color shadowColor = new Color32(0, 0, 0, 128);
        public float shadowOffsetX = 0.5f;
        public float shadowOffsetY = -0.5f;
        public float shadowDilate = 0.0f;
        public float shadowSoftness = 0.05f;
        public bool isDisableTextByRange = true;
        public float disableTextRange = 150.0f;
        public int rootLayer = 0;

        protected bool isActivated = false;
        protected TextMeshPro tmp = null;
        protected GameObject root = null;

        /// <summary>
        /// Optional override for the root's local position; when set, GetParentSize and textOffset
        /// are not used.
        /// </summary>
        public Func<Vector3> getCustomInitLocalPosition = null;
        /// <summary>
        /// Optional override for the size whose height the default position uses.
        /// </summary>
        public Func<Vector3> getCustomParentSize = null;

        public Action<string> debugLog = null;
        public Func<Vector3> getBasePointForDisableRange = null;

        protected virtual void DebugLog(string msg) {
            debugLog?.Invoke(msg);
        }

        /// <summary>
        /// Searches this object and its children, inactive ones included, taking the first Renderer
        /// and then the first Collider whose world bounds are taller than 0.01. For renderer bounds
        /// 1.8 high the result has y 1.8; with neither, zero is returned and the label sits at
        /// textOffset alone.
        /// </summary>
        protected virtual Vector3 GetParentSize() {
            if (getCustomParentSize != null) {
                return getCustomParentSize();
            }
            Renderer renderer = gameObject.GetComponentInChildren<Renderer>(true);
            if (renderer != null) {
                if (renderer.bounds.size.y > 0.01f) {
                    DebugLog($"ParentSize: renderer {renderer.bounds.size}");
                    return renderer.bounds.size;
                }
            }
            Collider collider = gameObject.GetComponentInChildren<Collider>(true);
            if (collider != null) {
                if (collider.bounds.size.y > 0.01f) {
                    DebugLog($"ParentSize: collider {collider.bounds.size}");
                    return collider.bounds.size;
                }
            }
            DebugLog("ParentSize: no renderer & collider bounds");
            return Vector3.zero;
        }

        protected virtual Vector3 GetDefaultInitLocalPosition() {
            Vector3 parentSize = GetParentSize();
            // Starts from the parent's origin, so repeated Init calls give the same position.
            Vector3 rootPos = Vector3.zero;
            // Only the height is used: a parent size of (0.5,1.8,0.5) with the default textOffset
            // gives local position (0,2.0,0).
            rootPos.y += parentSize.y;
            return rootPos + textOffset;
        }

        /// <summary>
        /// Can be called again to reapply settings; the root and TextMeshPro are created only on
        /// the first call.
        /// </summary>
        public virtual void Init() {
            if (gameCamera == null) {
                gameCamera = Camera.main;
            }
            if (root == null) {
                root = new GameObject("bft_name");
                root.transform.SetParent(gameObject.transform, false);
                root.transform.localPosition = Vector3.zero;
                tmp = root.AddComponent<TextMeshPro>();
            }
            isActivated = true;
            tmp.text = displayedText;
            tmp.fontSize = textFontSize;
            // No wrapping, overflow and a zero-size rect keep the name on one line, centred on the
            // root's position.
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.rectTransform.sizeDelta = new Vector2(0.0f, 0.0f);
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = textColor;
            if (getCustomInitLocalPosition != null) {
                root.transform.localPosition = getCustomInitLocalPosition();
            } else {
                root.transform.localPosition = GetDefaultInitLocalPosition();
            }
            // The underlay keyword must be enabled on the material for the underlay color, offset,
            // dilate and softness values to be drawn.
            if (isEnableShadow) {
                Material mat = tmp.fontMaterial;
                mat.shader = Shader.Find(tmp.fontMaterial.shader.name);
                mat.EnableKeyword(ShaderUtilities.Keyword_Underlay);
                mat.SetColor(ShaderUtilities.ID_UnderlayColor, shadowColor);
                mat.SetFloat(ShaderUtilities.ID_UnderlayOffsetX, shadowOffsetX);
                mat.SetFloat(ShaderUtilities.ID_UnderlayOffsetY, shadowOffsetY);
                mat.SetFloat(ShaderUtilities.ID_UnderlayDilate, shadowDilate);
                mat.SetFloat(ShaderUtilities.ID_UnderlaySoftness, shadowSoftness);
            }
            // Only the root's layer changes; the TextMeshPro is on the root itself, so the text
            // renders on rootLayer.
            root.layer = rootLayer;
            root.SetActive(true);
        }

        /// <summary>
        /// A distance of at least disableTextRange hides the label; a null callback never hides it,
        /// and a throwing callback is logged and treated as in range.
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

        protected virtual void Update() {
            if (isActivated && gameCamera != null) {
                if (isDisableTextByRange) {
                    bool isNeedDisableText = IsNeedDisableText();
                    // isEnabled is captured before the toggle, so a root re-enabled this frame is
                    // first rotated on the next frame.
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
                // Copies the camera's forward and up onto the root, keeping the text parallel to
                // the screen and upright from the camera's view; this runs only while in range.
                root.transform.rotation = Quaternion.LookRotation(gameCamera.transform.forward, gameCamera.transform.up);
            }
        }
    }
}
