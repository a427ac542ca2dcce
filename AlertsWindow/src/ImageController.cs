/*
 * Shows alert images, one output per queue name taken from MediaOutputFactory. ShowImage loads a
 * file image through a coroutine or an asset image at once, and either way records the queue name.
 * The next Update of this component then activates the output objects for every recorded queue,
 * and HideImage clears the texture and deactivates them.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnitySharedTools.Data;

public class ImageController : MonoBehaviour
{
    /// <summary>
    /// Queue names whose texture is set but whose output is not yet activated; null when nothing is
    /// pending.
    /// </summary>
    private List<string> loadedImageList;

    private void Start()
    {
        Debug.Log("ImageController Start");
    }

    public void Update()
    {
        // Отображаем картинку только когда загрузили и подготовили у себя же в потоке main unity
        // Иначе получим ошибку в другом потоке
        if (loadedImageList != null)
        {
            // The list is detached before the loop, so names added afterwards land in a new list
            // handled on a later frame.
            var loadedImageListCopy = loadedImageList;
            loadedImageList = null;
            foreach (var logo in loadedImageListCopy)
            {
                var imageOutput = MediaOutputFactory.GetOrCreateImageOutputByQueue(logo);
                if (imageOutput != null)
                {
                    imageOutput.imageSource.gameObject.SetActive(true);
                    imageOutput.imageOutput.SetActive(true);
                }
            }
        }
    }

    private void UpdateAlertLoaded(AlertItem alert)
    {
        if (loadedImageList == null)
        {
            loadedImageList = new List<string>();
        }
        loadedImageList.Add(alert.data.QueueType);
    }

    IEnumerator LoadImage(string url, AlertItem alert)
    {
        using (var request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();
            // Only a connection error aborts: the output is hidden and the item stays marked as
            // not started. Any other result goes on to read the texture.
            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogError("ImageController can't find file " + url);
                HideImage(alert);
                yield break;
            }
            var imageOutput = MediaOutputFactory.GetOrCreateImageOutputByQueue(alert.data?.QueueType);
            if (imageOutput != null)
            {
                imageOutput.imageSource.texture = DownloadHandlerTexture.GetContent(request);
            } else
            {
                Debug.LogError("ImageController can't find image output");
            }
            UpdateAlertLoaded(alert);
            // Marks loading as done; ProcessAlertItem checks this flag together with the Triggered
            // one.
            alert.isImageNotStarted = false;
        }
    }

    public void ShowImage(AlertItem alert)
    {
        if (alert == null)
        {
            Debug.LogError("ShowImage alert null");
            return;
        }
        // Set before any loading, so ProcessAlertItem does not call ShowImage again for this item
        // even if loading fails.
        alert.isImageAlertTriggered = true;
        try
        {
            var imageOutput = MediaOutputFactory.GetOrCreateImageOutputByQueue(alert.data.QueueType);
            FileImageData fileImageData = alert.data.FileImageData;
            if (fileImageData != null)
            {
                // The path is turned into a file URL, and the texture arrives in a later frame.
                StartCoroutine(LoadImage("file:///" + fileImageData.Path, alert));
            }
            else
            {
                AssetImageData assetImageData = alert.data.AssetImageData;
                if (assetImageData != null)
                {
                    // Resources under Image/ is tried first, then the plugin loader with the same
                    // name under assets/resources/Image/. A sprite found by neither throws on the
                    // next line and is logged by the catch.
                    Sprite sprite = Resources.Load<Sprite>("Image/" + assetImageData.AssetName);
                    if (sprite == null)
                    {
                        sprite = PluginManager.Instance.LoadAssetFromPlugin<Sprite>("assets/resources/Image/" + assetImageData.AssetName);
                    }
                    imageOutput.imageSource.texture = sprite.texture;
                    UpdateAlertLoaded(alert);
                    alert.isImageNotStarted = false;
                }
            }
            // A higher LayerIndex draws above lower ones. This is set even when the alert carries
            // no image data.
            imageOutput.canvas.sortingOrder = alert.data.LayerIndex;
        } catch (Exception ex)
        {
            Debug.LogError($"ShowImage: {ex}");
        }
    }

    public void HideImage(AlertItem alert)
    {
        try
        {
            // Empties the texture and deactivates both objects, so the next image on this queue
            // stays hidden until its load completes.
            var imageOutput = MediaOutputFactory.GetOrCreateImageOutputByQueue(alert.data.QueueType);
            imageOutput.imageSource.texture = null;
            imageOutput.imageSource.gameObject.SetActive(false);
            imageOutput.imageOutput.SetActive(false);
        }
        catch (Exception ex)
        {
            Debug.LogError($"HideImage: {ex}");
        }
    }
}
