/*
 * Plays an alert's video through the reusable video output of the alert's queue, taking the source
 * either from a file path or from a bundled or plugin clip. Sound is routed through the output's
 * AudioSource, so the alert volume and the pause logic apply to it. StopVideo, PauseVideo and
 * ResumeVideo act on that same per-queue output, so a later alert in a queue replaces the earlier
 * one's playback.
 */
using UnityEngine;
using System;
using UnityEngine.Video;

public class VideoController : MonoBehaviour
{
    private void Start()
    {
        Debug.Log("VideoController Start");
    }

    /// <summary>
    /// Runs at the end of playback. A non-looping video frees its texture and hides only the player
    /// object, so the output object stays active.
    /// </summary>
    private void OnVideoFinished(VideoPlayer videoPlayer)
    {
        if (!videoPlayer.isLooping)
        {
            videoPlayer.targetTexture.Release();
            videoPlayer.gameObject.SetActive(false);
        }
    }

    public void PlayVideo(AlertItem alert)
    {
        if (alert == null)
        {
            Debug.LogError("PlayVideo alert null");
            return;
        }

        // Marked as triggered before the try, so a failed start still counts as triggered.
        // isVideoNotStarted is cleared only once an output has been obtained.
        alert.isVideoAlertTriggered = true;

        try
        {
            VideoOutputManager videoOutputManager = MediaOutputFactory.GetOrCreateVideoOutputByQueue(alert.data.QueueType);
            alert.isVideoNotStarted = false;

            // Both sources are cleared so that a clip or URL left by an earlier alert on this
            // output cannot play.
            videoOutputManager.videoPlayer.clip = null;
            videoOutputManager.videoPlayer.url = null;

            int volume = 0;
            bool needLoop = false;
            bool isPause = false;
            if (alert.data.FileVideoData != null)
            {
                isPause = alert.data.FileVideoData.IsPauseAfterCreation;
                videoOutputManager.videoPlayer.url = alert.data.FileVideoData.Path;
                volume = alert.data.FileVideoData.Volume;
                needLoop = alert.data.FileVideoData.IsNeedLoop;
            }
            else if (alert.data.AssetVideoData != null)
            {
                isPause = alert.data.AssetVideoData.IsPauseAfterCreation;
                // Bundled clips under Resources/Video are tried first, then the same name inside
                // the loaded plugins.
                VideoClip clip = Resources.Load<VideoClip>($"Video/{alert.data.AssetVideoData.AssetName}");

                if (clip == null)
                {
                    clip = PluginManager.Instance.LoadAssetFromPlugin<VideoClip>($"assets/resources/Video/{alert.data.AssetVideoData.AssetName}");
                }

                videoOutputManager.videoPlayer.clip = clip;
                volume = alert.data.AssetVideoData.Volume;
                needLoop = alert.data.AssetVideoData.IsNeedLoop;
            }
            else
            {
                Debug.LogWarning("PlayVideo: found unexpected video data type");
            }

            // Removing before adding keeps exactly one handler attached, since the output and its
            // player outlive each alert.
            videoOutputManager.videoPlayer.loopPointReached -= OnVideoFinished;
            videoOutputManager.videoPlayer.loopPointReached += OnVideoFinished;

            // The render texture's hardware resource is freed and created again, which also undoes
            // a Release from OnVideoFinished or StopVideo.
            videoOutputManager.videoPlayer.targetTexture.Release();
            videoOutputManager.videoPlayer.targetTexture.Create();

            // Higher sorting orders draw over lower ones, so LayerIndex decides which alert media
            // stay on top.
            videoOutputManager.canvas.sortingOrder = alert.data.LayerIndex;

            videoOutputManager.videoOutput.SetActive(true);
            videoOutputManager.videoPlayer.gameObject.SetActive(true);
            videoOutputManager.audioSource.gameObject.SetActive(true);

            // Set video output to audio source
            videoOutputManager.videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            videoOutputManager.videoPlayer.controlledAudioTrackCount = 1;
            videoOutputManager.videoPlayer.isLooping = needLoop;
            videoOutputManager.videoPlayer.EnableAudioTrack(0, true);
            videoOutputManager.videoPlayer.SetTargetAudioSource(0, videoOutputManager.audioSource);

            // Alert volume is treated as a percentage of the global volume: 80 with a GetVolume of
            // 0.5 gives 0.4.
            videoOutputManager.audioSource.volume = volume / 100f * SocketController.Instance.GetVolume();
            videoOutputManager.audioSource.loop = needLoop;

            // With IsPauseAfterCreation set, the video is set up and shown, but Play is not called
            // here.
            bool isAutoPlay = !isPause;
            videoOutputManager.videoPlayer.playOnAwake = isAutoPlay;
            videoOutputManager.audioSource.playOnAwake = isAutoPlay;

            if (isAutoPlay)
            {
                videoOutputManager.videoPlayer.Play();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"PlayVideo: {e}");
        }
    } 

    /// <summary>
    /// A null alert or missing data throws inside the try and is only logged. Calling this before
    /// any play creates the queue's output first.
    /// </summary>
    public void StopVideo(AlertItem alert)
    {
        try
        {
            VideoOutputManager videoOutputManager = MediaOutputFactory.GetOrCreateVideoOutputByQueue(alert.data.QueueType);

            videoOutputManager.videoPlayer.Stop();
            videoOutputManager.audioSource.Stop();
            videoOutputManager.videoPlayer.gameObject.SetActive(false);
            videoOutputManager.audioSource.gameObject.SetActive(false);
            videoOutputManager.videoOutput.SetActive(false);
            videoOutputManager.videoPlayer.clip = null;

            var renderTexture = videoOutputManager.videoPlayer.targetTexture;
            if (renderTexture != null)
            {
                renderTexture.Release();
            }

            // The handler is attached again on the next PlayVideo.
            videoOutputManager.videoPlayer.loopPointReached -= OnVideoFinished;
        }
        catch (Exception e)
        {
            Debug.LogError($"StopVideo: {e}");
        }
    }

    /// <summary>
    /// Does nothing for a null queue type; if the queue has no output yet, one is created.
    /// </summary>
    public void PauseVideo(string queueType)
    {
        try
        {
            VideoOutputManager videoOutputManager = MediaOutputFactory.GetOrCreateVideoOutputByQueue(queueType);

            if (videoOutputManager == null)
            {
                return;
            }

            if (videoOutputManager.videoPlayer != null && !videoOutputManager.videoPlayer.isPaused)
            {
                videoOutputManager.videoPlayer.Pause();
            }

            if (videoOutputManager.audioSource != null && videoOutputManager.audioSource.isPlaying)
            {
                videoOutputManager.audioSource.Pause();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"PauseVideo: {e}");
        }
    }

    public void ResumeVideo(string queueType)
    {
        try
        {
            VideoOutputManager videoOutputManager = MediaOutputFactory.GetOrCreateVideoOutputByQueue(queueType);

            if (videoOutputManager == null)
            {
                return;
            }

            // Play continues only a video that is currently paused.
            if (videoOutputManager.videoPlayer != null && videoOutputManager.videoPlayer.isPaused)
            {
                videoOutputManager.videoPlayer.Play();
            }

            if (videoOutputManager.audioSource != null && !videoOutputManager.audioSource.isPlaying)
            {
                videoOutputManager.audioSource.UnPause();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"ResumeVideo: {e}");
        }
    }
}
