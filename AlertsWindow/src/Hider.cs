/*
 * Hides its game object once about two seconds of frame time have passed; the timer never resets.
 */
using UnityEngine;

public class Hider : MonoBehaviour
{
    private float timer = 2;

    private void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
