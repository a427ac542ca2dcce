/*
 * Tests whether an object's pivot projects in front of the camera and strictly inside the
 * viewport.
 */
using UnityEngine;

namespace ModHelperTextGUI {
    public static class Utility {
        public static bool IsCanBeSeen(Camera cam, GameObject obj) {
            Vector3 pt = cam.WorldToViewportPoint(obj.transform.position);
            return pt.z > 0.0f && pt.x > 0.0f && pt.x < 1.0f && pt.y > 0.0f && pt.y < 1.0f;
        }
    }
}
