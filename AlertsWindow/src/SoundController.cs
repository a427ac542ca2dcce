/*
 * Plays alert sounds, one audio output per queue name taken from MediaOutputFactory. PlaySound
 * sets volume, loop and play-on-awake on the queue's AudioSource and loads either a file clip
 * through a coroutine or an asset clip at once. Each load records the queue name, and the next
 * Update activates and plays the source for every recorded queue. StopSound stops and deactivates
 * the source, while PauseSound and ResumeSound act on a queue's source directly.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnitySharedTools.Data;

public class SoundController : MonoBehaviour
{
    /// <summary>
    /// Queue names whose sound is ready to play; null when nothing is pending.
    /// </summary>
    private List<string> loadedSoundList;

    private void Start()
    {
        Debug.Log("SoundController Start");
    }

    public void Update()
    {
        // Проигрываем звук только когда загрузили на стороннем async потоке и создали и тд
        // Тк иначе отображение рвётся и появляется ошибка, а в рилтайме вообще рандом могло бы быть
        if (loadedSoundList != null)
        {
            // Detached before iterating, so names recorded meanwhile are played on a later frame.
            var loadedSoundListCopy = loadedSoundList;
            loadedSoundList = null;
            foreach (var sound in loadedSoundListCopy)
            {
                var soundOutput = MediaOutputFactory.GetOrCreateSoundOutputByQueue(sound);
                if (soundOutput != null)
                {
                    soundOutput.audioSource.gameObject.SetActive(true);
                    soundOutput.soundOutput.SetActive(true);
                    soundOutput.audioSource.Play();
                }
            }
        }
    }

    private void UpdateAlertLoaded(AlertItem alert)
    {
        if (loadedSoundList == null)
        {
            loadedSoundList = new List<string>();
        }
        loadedSoundList.Add(alert.data.QueueType);
    }

    IEnumerator LoadSound(string url, AlertItem alert)
    {
        // Files are requested as MPEG audio.
        using (var request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
        {
            yield return request.SendWebRequest();
            // Only a connection error counts as failure. Either way, the queue is recorded and the
            // item is marked as started below.
            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogError("SoundController can't find file " + url);
                StopSound(alert);
            }
            else
            {
                var soundOutput = MediaOutputFactory.GetOrCreateSoundOutputByQueue(alert.data?.QueueType);
                if (soundOutput != null)
                {
                    soundOutput.audioSource.clip = DownloadHandlerAudioClip.GetContent(request);
                }
                else
                {
                    Debug.LogError("SoundController can't find sound output");
                }
            }
            UpdateAlertLoaded(alert);
            alert.isSoundNotStarted = false;
        }
    }

    private void SetVolume(AudioSource audioSource, int alertVolume)
    {
        // The alert volume is a percentage scaled by the global factor. Example: alert Volume 50
        // with settings Volume 80 gives 0.5 × 0.8 = 0.4. SocketController.Instance must be set.
        audioSource.volume = alertVolume / 100f * SocketController.Instance.GetVolume();
    }

    public void PlaySound(AlertItem alert)
    {
        if (alert == null)
        {
            Debug.LogError("PlaySound alert null");
            return;
        }
        // Set first, so ProcessAlertItem does not request this sound again even if loading throws.
        alert.isSoundAlertTriggered = true;
        bool isPauseAfterCreation = false;
        try
        {
            var soundOutput = MediaOutputFactory.GetOrCreateSoundOutputByQueue(alert.data.QueueType);
            bool isNeedLoop = false;
            FileSoundData fileSoundData = alert.data.FileSoundData;
            if (fileSoundData != null)
            {
                isPauseAfterCreation = fileSoundData.IsPauseAfterCreation;
                // Volume is fixed when the sound starts; a later settings change does not alter a
                // sound already set up.
                SetVolume(soundOutput.audioSource, fileSoundData.Volume);
                StartCoroutine(LoadSound("file:///" + fileSoundData.Path, alert));
                isNeedLoop = fileSoundData.IsNeedLoop;
            }
            else
            {
                AssetSoundData assetSoundData = alert.data.AssetSoundData;
                if (assetSoundData != null)
                {
                    isPauseAfterCreation = assetSoundData.IsPauseAfterCreation;
                    // Resources under Audio/ is tried first, then the plugin loader with the same
                    // name under assets/resources/Audio/.
                    var audioClip = Resources.Load<AudioClip>("Audio/" + assetSoundData.AssetName);
                    if (audioClip == null)
                    {
                        audioClip = PluginManager.Instance.LoadAssetFromPlugin<AudioClip>("assets/resources/Audio/" + assetSoundData.AssetName);
                    }
                    soundOutput.audioSource.clip = audioClip;
                    SetVolume(soundOutput.audioSource, assetSoundData.Volume);
                    UpdateAlertLoaded(alert);
                    alert.isSoundNotStarted = false;
                    isNeedLoop = assetSoundData.IsNeedLoop;
                } else
                {
                    Debug.LogWarning("PlaySound: found unexpected video data type");
                }
            }
            // Applied after either branch; for file sounds this happens before the coroutine has
            // delivered the clip.
            soundOutput.audioSource.loop = isNeedLoop;
            soundOutput.audioSource.playOnAwake = !isPauseAfterCreation;
        }
        catch (Exception ex)
        {
            Debug.LogError($"PlaySound: {ex}");
        }
    }

    public void StopSound(AlertItem alert)
    {
        try
        {
            // Stops playback and deactivates both objects; errors are only logged.
            var soundOutput = MediaOutputFactory.GetOrCreateSoundOutputByQueue(alert.data.QueueType);
            soundOutput.audioSource.Stop();
            soundOutput.soundOutput.SetActive(false);
            soundOutput.audioSource.gameObject.SetActive(false);
        }
        catch (Exception ex)
        {
            Debug.LogError($"StopSound: {ex}");
        }
    }

    public void PauseSound(string queueType)
    {
        try
        {
            var soundOutput = MediaOutputFactory.GetOrCreateSoundOutputByQueue(queueType);
            if (soundOutput == null)
            {
                return;
            }
            if (soundOutput.audioSource != null)
            {
                // Only a playing source is paused, and ResumeSound only unpauses a silent one, so
                // repeating either call has no further effect.
                if (soundOutput.audioSource.isPlaying)
                {
                    soundOutput.audioSource.Pause();
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"PauseSound: {ex}");
        }
    }

    public void ResumeSound(string queueType)
    {
        try
        {
            var soundOutput = MediaOutputFactory.GetOrCreateSoundOutputByQueue(queueType);
            if (soundOutput == null)
            {
                return;
            }
            if (soundOutput.audioSource != null)
            {
                if (!soundOutput.audioSource.isPlaying)
                {
                    soundOutput.audioSource.UnPause();
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"ResumeSound: {ex}");
        }
    }
}
