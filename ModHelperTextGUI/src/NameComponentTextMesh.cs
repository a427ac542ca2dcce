/*
 * Shows a world-space TextMesh label as a child of the game object it is attached to, using
 * Unity's built-in mesh text instead of TextMeshPro. Init creates the child root with a
 * MeshRenderer and TextMesh once. On every call it then reapplies text, font, anchor, scale,
 * position and layer, and sets the flag Update checks. Each frame, Update hides the root while it
 * is out of range of a caller-supplied base point and otherwise turns it to match the camera's
 * orientation.
 */
using System;
using UnityEngine;

namespace ModHelperTextGUI {
    public class NameComponentTextMesh : MonoBehaviour {
        public Camera gameCamera = null;
        public string displayedText;
        /// <summary>
        /// Font size for the TextMesh; the text's world size also depends on rootLocalScale.
        /// </summary>
        public int textFontSize = 14;
        public Color textColor = new Color32(255, 255, 255, 255);
        public Vector3 textOffset = new Vector3(0.0f, 0.2f, 0.0f);
        public Font textFont = null;
        /// <summary>
        /// Which point of the text sits on the root's position; with MiddleCenter the text is
        /// centred on it.
        /// </summary>
        public TextAnchor textAnchor = TextAnchor.MiddleCenter;
        public TextAlignment textAlignment = TextAlignment.Center;
        public Vector3 rootLocalScale = Vector3.one;
        public bool isDisableTextByRange = true;
        public float disableTextRange = 150.0f;
        public int rootLayer = 0;

        protected bool isActivated = false;
        protected TextMesh textMesh = null;
        protected GameObject root = null;

        public Func<Vector3> getCustomInitLocalPosition = null;
        public Func<Vector3> getCustomParentSize = null;

        public Action<string> debugLog = null;
        public Func<Vector3> getBasePointForDisableRange = null;

        protected virtual void DebugLog(string msg) {
            debugLog?.Invoke(msg);
        }

        /// <summary>
        /// Searches this object and its children, inactive ones included: first the first Renderer
        /// with world bounds taller than 0.01, then the first such Collider, and otherwise zero.
        /// The 0.01 threshold skips flat or empty bounds.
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
            // A 1.8-high parent with the default textOffset places the label at local (0,2.0,0).
            rootPos.y += parentSize.y;
            return rootPos + textOffset;
        }

        public virtual void Init() {
            if (gameCamera == null) {
                gameCamera = Camera.main;
            }
            // Local values are set before parenting; SetParent with false keeps them as local
            // values under the new parent.
            if (root == null) {
                root = new GameObject("bft_name");
                root.transform.localPosition = Vector3.zero;
                root.AddComponent<MeshRenderer>();
                textMesh = root.AddComponent<TextMesh>();
                root.transform.SetParent(gameObject.transform, false);
            }
            isActivated = true;
            textMesh.text = displayedText;
            textMesh.fontSize = textFontSize;
            textMesh.anchor = textAnchor;
            textMesh.alignment = textAlignment;
            textMesh.color = textColor;
            // Without textFont, the TextMesh's current font is left as it is.
            if (textFont != null) {
                textMesh.font = textFont;
            }
            // rootLocalScale defaults to one, so unless it is set the label keeps its natural
            // size.
            root.transform.localScale = rootLocalScale;
            if (getCustomInitLocalPosition != null) {
                root.transform.localPosition = getCustomInitLocalPosition();
            } else {
                root.transform.localPosition = GetDefaultInitLocalPosition();
            }
            // Only the root's layer is set, which is where the TextMesh and its renderer sit.
            root.layer = rootLayer;
            root.SetActive(true);
        }

        /// <summary>
        /// A distance from the root to the base point of at least disableTextRange hides the label;
        /// a null callback never hides it, and a throwing one is logged and treated as in range.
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
                    // Captured before the toggle, so a root re-enabled here waits a frame before
                    // rotating.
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
                // Gives the root the camera's forward and up, so the text plane stays parallel to
                // the screen.
                root.transform.rotation = Quaternion.LookRotation(gameCamera.transform.forward, gameCamera.transform.up);
            }
        }
    }
}
