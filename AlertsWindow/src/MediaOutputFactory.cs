/*
 * Keeps one image, sound and video output per queue key in static dictionaries shared by all
 * callers; each output is built from a Resources prefab on first request and reused afterwards.
 * The Pause methods record which outputs are currently showing or playing and hide or pause them;
 * the matching Resume methods restore just those and then discard the record. The ByAlertId
 * lookups find the current alert's queue type and return an existing output for it, never creating
 * one.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Video;

/// <summary>
/// Handles to the parts of one instantiated video prefab, found among its children when the output
/// is created.
/// </summary>
public class VideoOutputManager
{
    public GameObject videoOutput;
    public VideoPlayer videoPlayer;
    public RawImage rawImage;
    public Canvas canvas;
    public AudioSource audioSource;
}

public class SoundOutputManager
{
    public GameObject soundOutput;
    public AudioSource audioSource;
}

public class ImageOutputManager
{
    public GameObject imageOutput;
    public RawImage imageSource;
    public Canvas canvas;
}

public static class MediaOutputFactory
{
    private static Dictionary<string, ImageOutputManager> imageOutputStorage = new Dictionary<string, ImageOutputManager>();
    private static Dictionary<string, SoundOutputManager> soundOutputStorage = new Dictionary<string, SoundOutputManager>();
    private static Dictionary<string, VideoOutputManager> videoOutputStorage = new Dictionary<string, VideoOutputManager>();

    /// <summary>
    /// Null means no pause is pending. A Resume call on null does nothing, and each Resume sets its
    /// list back to null, so a second Resume is a no-op.
    /// </summary>
    private static List<ImageOutputManager> imageQueueToResume = null;
    private static List<SoundOutputManager> soundQueueToResume = null;
    private static List<VideoOutputManager> videoQueueToResume = null;

    /// <summary>
    /// Pauses and resumes both run in the order video, sound, image. Each pause builds a fresh list
    /// and drops any list from an earlier pause that was not resumed, so pause and resume need to
    /// alternate for everything to come back.
    /// </summary>
    public static void PauseAll()
    {
        PauseVideoManager();
        PauseSoundManager();
        PauseImageManager();
    }

    public static void ResumeAll()
    {
        ResumeVideoManager();
        ResumeSoundManager();
        ResumeImageManager();
    }

    public static void PauseImageManager()
    {
        imageQueueToResume = new List<ImageOutputManager>();

        foreach (var kvp in imageOutputStorage)
        {
            try
            {
                var imageOutputManager = kvp.Value;

                // An image output counts as showing when its RawImage holds a texture. Whether it
                // is active is not checked, so resume activates every such output.
                if (imageOutputManager.imageSource != null && 
                    imageOutputManager.imageSource.texture != null && 
                    imageOutputManager.imageOutput != null)
                {
                    imageQueueToResume.Add(imageOutputManager);
                    imageOutputManager.imageOutput.SetActive(false);
                }
            }
            catch (Exception e)
            {
                // A broken entry is logged and skipped so that the rest still pause.
                Debug.LogError($"MediaOutputFactory->PauseImageManager error: {e}");
            }
        }

    }

    public static void ResumeImageManager()
    {
        if (imageQueueToResume == null)
        {
            return;
        }

        foreach (var imageOutputManager in imageQueueToResume)
        {
            imageOutputManager.imageOutput.SetActive(true);
        }

        imageQueueToResume = null;
    }

    public static void PauseSoundManager()
    {
        soundQueueToResume = new List<SoundOutputManager>();

        foreach (var kvp in soundOutputStorage)
        {
            try
            {
                var soundOutputManager = kvp.Value;

                // Only sources playing at pause time are recorded, so a source that was already
                // paused or stopped stays silent after resume.
                if (soundOutputManager.audioSource != null && soundOutputManager.audioSource.isPlaying)
                {
                    soundQueueToResume.Add(soundOutputManager);
                    soundOutputManager.audioSource.Pause();
                }

            }
            catch (Exception e)
            {
                Debug.LogError($"MediaOutputFactory->PauseSoundManager error: {e}");
            }
        }
    }

    public static void ResumeSoundManager()
    {
        if (soundQueueToResume == null)
        {
            return;
        }

        foreach (var soundOutputManager in soundQueueToResume)
        {
            try
            {
                soundOutputManager.audioSource.UnPause();
            }
            catch (Exception e)
            {
                Debug.LogError($"MediaOutputFactory->PauseSoundManager error: {e}");
            }
        }

        soundQueueToResume = null;
    }

    public static void PauseVideoManager()
    {
        videoQueueToResume = new List<VideoOutputManager>();

        foreach (var kvp in videoOutputStorage)
        {
            try
            {
                // A video output is recorded whenever its object exists, even if no video was
                // showing. Its audio is paused separately, but only when it is playing.
                bool isNeedResume = false;
                var videoOutputManager = kvp.Value;

                if (videoOutputManager.videoOutput != null)
                {
                    videoOutputManager.videoOutput.SetActive(false);
                    isNeedResume = true;
                }

                if (videoOutputManager.audioSource != null && videoOutputManager.audioSource.isPlaying)
                {
                    videoOutputManager.audioSource.Pause();
                    isNeedResume = true;
                }

                if (isNeedResume)
                {
                    videoQueueToResume.Add(videoOutputManager);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"MediaOutputFactory->PauseVideoManager error: {e}");
            }
        }
    }

    public static void ResumeVideoManager()
    {
        if (videoQueueToResume == null)
        {
            return;
        }

        foreach (var videoOutputManager in videoQueueToResume)
        {
            try
            {
                // The null checks are repeated because Unity objects destroyed between pause and
                // resume compare equal to null.
                if (videoOutputManager.videoOutput != null)
                {
                    videoOutputManager.videoOutput.SetActive(true);
                }

                // Audio that is already playing again is left untouched.
                if (videoOutputManager.audioSource != null && !videoOutputManager.audioSource.isPlaying)
                {
                    videoOutputManager.audioSource.UnPause();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"MediaOutputFactory->ResumeVideoManager error: {e}");
            }

        }

        videoQueueToResume = null;
    }

    /// <summary>
    /// Returns null for a null key; otherwise returns the output for that queue key, creating it on
    /// the first request.
    /// </summary>
    public static VideoOutputManager GetOrCreateVideoOutputByQueue(string key)
    {
        if (key == null)
        {
            return null;
        }

        if (videoOutputStorage.ContainsKey(key))
        {
            return videoOutputStorage[key];
        }

        // Instantiated at the origin. The new object's name is the key plus _video, so queue main
        // gives main_video.
        var videoOutput = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/VideoOutput"),
                                                new Vector3(0, 0, 0), Quaternion.identity);

        var videoOutputManager = new VideoOutputManager()
        {

            videoOutput = videoOutput,
            videoPlayer = videoOutput.GetComponentInChildren<VideoPlayer>(true),
            audioSource = videoOutput.GetComponentInChildren<AudioSource>(true),
            rawImage = videoOutput.GetComponentInChildren<RawImage>(true),
            canvas = videoOutput.GetComponentInChildren<Canvas>(true)
        };

        // The prefab's own target texture is released and replaced by a new 1920x1080 ARGB32
        // texture with a 32-bit depth buffer, which the RawImage then displays. Each video output
        // therefore renders into its own texture.
        var texture = videoOutputManager.videoPlayer.targetTexture;
        if (texture != null)
        {
            texture.Release();
        }

        videoOutputManager.videoPlayer.targetTexture = new RenderTexture(1920, 1080, 32, RenderTextureFormat.ARGB32);
        videoOutputManager.rawImage.texture = videoOutputManager.videoPlayer.targetTexture;

        videoOutput.name = $"{key}_video";
        videoOutputStorage[key] = videoOutputManager;

        return videoOutputManager;
    }

    public static SoundOutputManager GetOrCreateSoundOutputByQueue(string key)
    {
        if (key == null)
        {
            return null;
        }

        if (soundOutputStorage.ContainsKey(key))
        {
            return soundOutputStorage[key];
        }

        // Same lazy pattern as the video output, with only the AudioSource looked up.
        var soundOutput = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/SoundOutput"),
                                                new Vector3(0, 0, 0), Quaternion.identity);

        var soundOutputManager = new SoundOutputManager()
        {
            soundOutput = soundOutput,
            audioSource = soundOutput.GetComponentInChildren<AudioSource>(true)

        };

        soundOutput.name = $"{key}_sound";
        soundOutputStorage[key] = soundOutputManager;

        return soundOutputManager;
    }

    public static ImageOutputManager GetOrCreateImageOutputByQueue(string key)
    {
        if (key == null)
        {
            return null;
        }

        // A repeated key returns the same manager, so two alerts on one queue share one image
        // output.
        if (imageOutputStorage.ContainsKey(key))
        {
            return imageOutputStorage[key];
        }

        // Same lazy pattern; the RawImage found here is what PauseImageManager checks for a
        // texture.
        var imageOutput = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ImageOutput"),
                                                new Vector3(0, 0, 0), Quaternion.identity);

        var imageOutputManager = new ImageOutputManager()
        {
            imageOutput = imageOutput,
            imageSource = imageOutput.GetComponentInChildren<RawImage>(true),
            canvas = imageOutput.GetComponentInChildren<Canvas>(true)
        };

        imageOutput.name = $"{key}_image";
        imageOutputStorage[key] = imageOutputManager;

        return imageOutputManager;
    }

    /// <summary>
    /// Read-only lookup that returns null when the id is null, when no current alert has that id,
    /// when the alert lacks data, or when no video output has been created yet for its queue type.
    /// </summary>
    public static VideoOutputManager GetVideoOutputByAlertId(string id)
    {
        if (id == null)
        {
            return null;
        }

        var alert = SocketController.Instance.AlertController.GetCurrentAlertById(id);

        if (alert == null || alert.data == null)
        {
            return null;
        }

        // Outputs are keyed by queue type rather than alert id, so alerts sharing a queue get the
        // same output.
        var splittype = alert.data.QueueType;

        if (videoOutputStorage.ContainsKey(splittype))
        {
            return videoOutputStorage[splittype];
        }

        return null;
    }

    /// <summary>
    /// Same lookup as GetVideoOutputByAlertId, against the image outputs.
    /// </summary>
    public static ImageOutputManager GetImageOutputByAlertId(string id)
    {
        if (id == null)
        {
            return null;
        }

        var alert = SocketController.Instance.AlertController.GetCurrentAlertById(id);

        if (alert == null || alert.data == null)
        {
            return null;
        }

        var splittype = alert.data.QueueType;

        if (imageOutputStorage.ContainsKey(splittype))
        {
            return imageOutputStorage[splittype];
        }

        return null;
    }

    /// <summary>
    /// Same lookup, against the sound outputs.
    /// </summary>
    public static SoundOutputManager GetSoundOutputByAlertId(string id)
    {
        if (id == null)
        {
            return null;
        }

        var alert = SocketController.Instance.AlertController.GetCurrentAlertById(id);

        if (alert == null || alert.data == null)
        {
            return null;
        }

        var splittype = alert.data.QueueType;


        if (soundOutputStorage.ContainsKey(splittype))
        {
            return soundOutputStorage[splittype];
        }

        return null;
    }
}
