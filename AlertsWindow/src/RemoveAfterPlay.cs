/*
 * Plays the child VideoPlayer and destroys this GameObject when the video ends or after ten
 * seconds, whichever comes first.
 */
using UnityEngine;
using UnityEngine.Video;

public class RemoveAfterPlay : MonoBehaviour
{
    void Start()
    {
        Debug.Log("RemoveAfterPlay Start");
        VideoPlayer videoPlayer = GetComponentInChildren<VideoPlayer>();

        videoPlayer.loopPointReached += OnVideoFinished;
        videoPlayer.Play();
    }

    /// <summary>
    /// Fallback lifetime in seconds, in case the video never signals its end.
    /// </summary>
    float timer = 10;

    private void Update()
    {
        timer -= Time.deltaTime;
        // Null is passed because the handler ignores its argument.
        if (timer < 0) OnVideoFinished(null);
    }

    private void OnVideoFinished(VideoPlayer videoPlayer)
    {
        Debug.Log("RemoveAfterPlay OnVideoFinished");
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
} 
