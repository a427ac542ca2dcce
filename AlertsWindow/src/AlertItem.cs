/*
 * Tracks the timing of one alert. Every millisecond value from its data is turned into seconds.
 * Each frame, Update counts down the alert's start delay first; once that reaches zero, it counts
 * down the alert's duration and, for each medium, that medium's own delay and then its duration.
 * Callers read the IsXReadyToStart and IsFinished properties to decide when to show or end media,
 * and they set the triggered and not-started flags themselves; the video player, for one, sets
 * both video flags when it starts playback.
 */
using UnitySharedTools.Data;
using UnityEngine;

public class AlertItem
{
    public AlertData data;

    /// <summary>
    /// Seconds left in the alert once its start delay has run out; it can drop below zero by up to
    /// one frame's time.
    /// </summary>
    public float alertDuration = 0;
    public float alertDelayBeforeActivation = 0;

    public float imageDuration = 0;
    public float soundDuration = 0;
    public float videoDuration = 0;

    public float imageDelayBeforeActivation = 0;
    public float soundDelayBeforeActivation = 0;
    public float videoDelayBeforeActivation = 0;

    /// <summary>
    /// These flags are set by callers and not by this class; the video player sets
    /// isVideoAlertTriggered when it is asked to play.
    /// </summary>
    public bool isImageAlertTriggered = false;
    public bool isSoundAlertTriggered = false;
    public bool isVideoAlertTriggered = false;

    public bool isImageNotStarted = true;
    public bool isSoundNotStarted = true;
    public bool isVideoNotStarted = true;

    public bool IsFinished => alertDuration <= 0;

    public bool IsHasImage { get; protected set; } = false;
    public bool IsHasSound { get; protected set; } = false;
    public bool IsHasVideo { get; protected set; } = false;

    /// <summary>
    /// A medium is ready only when both the alert-wide delay and its own delay have run out; for
    /// example, an alert delay of 0 with an image delay of 0.3 keeps the image waiting another 0.3
    /// s.
    /// </summary>
    public bool IsImageReadyToStart => alertDelayBeforeActivation <= 0 && imageDelayBeforeActivation <= 0;
    public bool IsSoundReadyToStart => alertDelayBeforeActivation <= 0 && soundDelayBeforeActivation <= 0;
    public bool IsVideoReadyToStart => alertDelayBeforeActivation <= 0 && videoDelayBeforeActivation <= 0;


    public AlertItem(AlertData data)
    {
        this.data = data;

        alertDuration = data.Duration / 1000.0f;

        // For each medium, asset data wins over file data. With neither, the medium keeps zero
        // duration and delay, and its IsHas flag stays false. Example: a Duration of 2500 ms
        // becomes 2.5 s.
        if (data.AssetImageData != null)
        {
            imageDuration = data.AssetImageData.Duration / 1000.0f;
            IsHasImage = true;

            imageDelayBeforeActivation = data.AssetImageData.DelayBeforeActivation / 1000.0f;
        }
        else if (data.FileImageData != null)
        {
            imageDuration = data.FileImageData.Duration / 1000.0f;
            IsHasImage = true;
            imageDelayBeforeActivation = data.FileImageData.DelayBeforeActivation / 1000.0f;
        }

        if (data.AssetSoundData != null)
        {
            soundDuration = data.AssetSoundData.Duration / 1000.0f;
            IsHasSound = true;
            soundDelayBeforeActivation = data.AssetSoundData.DelayBeforeActivation / 1000.0f;
        }
        else if (data.FileSoundData != null)
        {
            soundDuration = data.FileSoundData.Duration / 1000.0f;
            IsHasSound = true;
            soundDelayBeforeActivation = data.FileSoundData.DelayBeforeActivation / 1000.0f;
        }

        if (data.AssetVideoData != null)
        {
            videoDuration = data.AssetVideoData.Duration / 1000.0f;
            IsHasVideo = true;
            videoDelayBeforeActivation = data.AssetVideoData.DelayBeforeActivation / 1000.0f;
        }
        else if (data.FileVideoData != null)
        {
            videoDuration = data.FileVideoData.Duration / 1000.0f;
            IsHasVideo = true;
            videoDelayBeforeActivation = data.FileVideoData.DelayBeforeActivation / 1000.0f;
        }

        alertDelayBeforeActivation = data.DelayBeforeActivation / 1000.0f;
    }

    /// <summary>
    /// Extends a running alert or revives a finished one: at -0.02 s, adding 3000 ms gives 2.98 s,
    /// so IsFinished turns false again.
    /// </summary>
    public void AddAlertDuration(int durationInMs)
    {
        alertDuration += durationInMs / 1000.0f;
    }

    public void Update()
    {
        // Once the alert is finished nothing ticks any more, including the media delays and
        // durations.
        if (!IsFinished)
        {
            float deltaTime = UnityEngine.Time.deltaTime;

            // Overshoot is not carried over: a 0.5 s delay with 0.3 s frames reaches -0.1 on the
            // second frame, and the duration only starts falling on the third.
            if (alertDelayBeforeActivation <= 0)
            {
                alertDuration -= deltaTime;

                if (imageDelayBeforeActivation <= 0)
                {
                    imageDuration -= deltaTime;
                }
                else
                {
                    imageDelayBeforeActivation -= deltaTime;
                }

                if (soundDelayBeforeActivation <= 0)
                {
                    soundDuration -= deltaTime;
                }
                else
                {
                    soundDelayBeforeActivation -= deltaTime;
                }

                if (videoDelayBeforeActivation <= 0)
                {
                    videoDuration -= deltaTime;
                }
                else
                {
                    videoDelayBeforeActivation -= deltaTime;
                }
            }
            else
            {
                alertDelayBeforeActivation -= deltaTime;
            }
        }
    }
}
