/*
 * Turns off vsync and pins the frame rate to targetFPS, restoring it each frame if other code
 * changes it.
 */
using UnityEngine;

public class LimitFPS : MonoBehaviour
{
    public int targetFPS = 60;

    private void Awake()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = targetFPS;
    }

    void Update()
    {
        if (Application.targetFrameRate != targetFPS)
        {
            Application.targetFrameRate = targetFPS;
        }
    }
}
