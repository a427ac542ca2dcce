/*
 * Schedules alerts by queue name. Each queue has a FIFO of waiting items and one current slot, and
 * only current items are advanced. AddAlert fills the waiting queue and opens the slot. Each
 * frame, Update passes the current item through ProcessAlertItem, which starts its image, sound
 * and video through the sibling controllers once each is ready; when the item finishes, Update
 * stops its media and promotes the next waiting item. The three controllers are fetched in Start,
 * so pause, resume, stop and processing need Start to have run and those components to sit on the
 * same GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnitySharedTools.Data;

public class AlertController : MonoBehaviour
{
    /// <summary>
    /// Waiting items per queue name. An entry stays after its queue empties; only StopAlerts drops
    /// the entries.
    /// </summary>
    private Dictionary<string, Queue<AlertItem>> alerts = new Dictionary<string, Queue<AlertItem>>();
    /// <summary>
    /// Item playing in each queue. A null value is an opened slot that Update fills from the
    /// waiting queue on its next pass. A queue with no key here is idle, and AddAlert opens a slot
    /// for it again.
    /// </summary>
    private Dictionary<string, AlertItem> currentAlert = new Dictionary<string, AlertItem>();

    private ImageController imageController;
    private SoundController soundController;
    private VideoController videoController;
    /// <summary>
    /// While set, Update returns before touching any alert, so durations and media starts freeze.
    /// </summary>
    private bool isPaused;

    public ImageController ImageController => imageController;
    public SoundController SoundController => soundController;
    public VideoController VideoController => videoController;


    /// <summary>
    /// A null QueueType falls into the "test" queue. IsBreakQueue empties the waiting queue and
    /// stops the playing item; without IsBreakQueue, IsAppend adds time to an item with the same Id
    /// instead of queuing a duplicate.
    /// </summary>
    public void AddAlert(AlertData data)
    {
        if (data == null)
        {
            Debug.LogError("AlertController error: invalid data");
            return;
        }
        Debug.Log($"AlertController AddAlert {data.Id} {data.QueueType} {data.LayerIndex}");
        if (data.QueueType == null) data.QueueType = "test";
        if (alerts.ContainsKey(data.QueueType))
        {
            if (data.IsBreakQueue)
            {
                // Waiting items are dropped. The new item is then enqueued through the plain
                // branch, because append is skipped when breaking.
                alerts[data.QueueType] = new Queue<AlertItem>();
            }
            if (data.IsAppend && !data.IsBreakQueue)
            {
                // Example: Id "a" is playing in queue "q" and another "a" arrives with IsAppend
                // and Duration 5. The playing item gets 5 more and nothing is queued.
                AlertItem appendAlert = FindAlertForAppend(data);

                if (appendAlert != null)
                {
                    appendAlert.AddAlertDuration(data.Duration);
                }
                else
                {
                    alerts[data.QueueType].Enqueue(new AlertItem(data));
                }
            } else
            {
                alerts[data.QueueType].Enqueue(new AlertItem(data));
            }
        } else
        {
            Queue<AlertItem> queue = new Queue<AlertItem>();
            queue.Enqueue(new AlertItem(data));
            alerts[data.QueueType] = queue;
        }
        // An existing slot is left alone so a playing item is not replaced. A new slot starts as
        // null, so the next Update dequeues the item just added.
        if (!this.currentAlert.ContainsKey(data.QueueType))
        {
            this.currentAlert[data.QueueType] = null;
        }
        else if (data.IsBreakQueue)
        {
            // Stops the playing item's media and zeroes its duration; StopAlert ignores a null
            // slot.
            StopAlert(this.currentAlert[data.QueueType]);
        }
    }

    public AlertItem GetCurrentAlertByQueue(string queueId)
    {
        if (currentAlert.ContainsKey(queueId))
        {
            return currentAlert[queueId];
        }
        return null;
    }

    public AlertItem GetCurrentAlertById(string alertId)
    {
        // If several queues play the same Id, the first match in dictionary order is returned.
        // Empty slots are skipped.
        foreach (AlertItem alert in currentAlert.Values)
        {
            if (alert != null && alert.data.Id == alertId)
            {
                return alert;
            }
        }
        return null;
    }

    /// <summary>
    /// Requires alerts to already hold data.QueueType, which AddAlert ensures before calling. The
    /// playing item is checked before the waiting ones, and the first Id match wins.
    /// </summary>
    private AlertItem FindAlertForAppend(AlertData data)
    {
        // Проверяем текущий активный алерт
        if (currentAlert.ContainsKey(data.QueueType))
        {
            AlertItem currentItem = currentAlert[data.QueueType];
            if (currentItem != null && currentItem.data.Id == data.Id)
            {
                return currentItem;
            }
        }

        // Проверяем очередь ожидающих алертов
        foreach (var item in alerts[data.QueueType])
        {
            if (item.data.Id == data.Id)
            {
                return item;
            }
        }

        return null;
    }

    private void Start()
    {
        Debug.Log("AlertController Start");
        // The pause, resume, stop and processing paths use these references without null checks.
        imageController = gameObject.GetComponent<ImageController>();
        soundController = gameObject.GetComponent<SoundController>();
        videoController = gameObject.GetComponent<VideoController>();
    }

    public void PauseAlerts()
    {
        this.isPaused = true;
        // Disabling the controllers stops their Update calls, so media that finishes loading
        // meanwhile is only shown or played after ResumeAlerts.
        imageController.enabled = false;
        soundController.enabled = false;
        videoController.enabled = false;
        foreach (var currentAlertPair in this.currentAlert.Values)
        {
            var alertName = currentAlertPair?.data?.Id;
            Debug.Log(alertName);
            // Only current items whose Id starts with "js_" are stopped; the others stay in their
            // slots.
            if (alertName != null && alertName.StartsWith("js_"))
            {
                StopAlert(currentAlertPair);
            }
        }
        MediaOutputFactory.PauseAll();
    }

    public void ResumeAlerts()
    {
        this.isPaused = false;
        imageController.enabled = true;
        soundController.enabled = true;
        videoController.enabled = true;
        MediaOutputFactory.ResumeAll();
    }

    public void StopAlerts()
    {
        foreach (var currentAlertPair in this.currentAlert.Values)
        {
            StopAlert(currentAlertPair);
        }
        this.currentAlert = new Dictionary<string, AlertItem>();
        this.alerts = new Dictionary<string, Queue<AlertItem>>();
    }

    private void StopAlert(AlertItem alert)
    {
        if (alert == null)
        {
            return;
        }
        try
        {
            // Each media kind is torn down only if the item carries it. Failures go to the limited
            // logger under the "alert" key instead of reaching Update.
            if (alert.IsHasImage)
            {
                imageController.HideImage(alert);
            }
            if (alert.IsHasSound)
            {
                soundController.StopSound(alert);
            }
            if (alert.IsHasVideo)
            {
                videoController.StopVideo(alert);
            }
        }
        catch (Exception ex)
        {
            DefaultLibLoggerFactory.Logger.LimitedLogError("alert", $"StopAlert error: {ex}", 20);
        }
        finally
        {
            // Runs even when a hide or stop call throws, so every non-null item gets its duration
            // zeroed.
            alert.alertDuration = 0;
        }
    }

    /// <summary>
    /// Each media kind starts at most once per item. The image and sound controllers set the
    /// Triggered flag as soon as they are called and clear the NotStarted flag once loading is
    /// done.
    /// </summary>
    private void ProcessAlertItem(AlertItem alert)
    {
        try
        {
            // Обновляем состояние alerta
            alert.Update();
            // Обработка изображения
            if (!alert.isImageAlertTriggered && alert.isImageNotStarted && alert.IsHasImage && alert.IsImageReadyToStart)
            {
                // Topmost is refreshed before image and video starts, but not before sound.
                Utility.FastUpdateTopmost();
                imageController.ShowImage(alert);
            }

            // Обработка звука
            if (!alert.isSoundAlertTriggered && alert.isSoundNotStarted && alert.IsHasSound && alert.IsSoundReadyToStart)
            {
                soundController.PlaySound(alert);
            }

            // Обработка видео
            if (!alert.isVideoAlertTriggered && alert.isVideoNotStarted && alert.IsHasVideo && alert.IsVideoReadyToStart)
            {
                Utility.FastUpdateTopmost();
                videoController.PlayVideo(alert);
            }
        }
        catch (Exception ex)
        {
            DefaultLibLoggerFactory.Logger.LimitedLogError("alert", $"ProcessAlertItem error: {ex}", 20);
            // An item whose processing throws gets its duration zeroed.
            alert.alertDuration = 0;
        }
    }

    private void Update()
    {
        // Runs before the pause check, so screen changes are still polled while paused.
        Utility.CheckScreenChangedOnCompleted();

        if (this.isPaused)
        {
            return;
        }
        try
        {
            // Queues to advance are collected and handled after the loop, because changing
            // currentAlert while enumerating it would throw.
            List<string> queuesToRemove = new List<string>();
            // Проверяем и обновляем только текущие алерты
            foreach (var currentAlertPair in this.currentAlert)
            {
                // An item that finished between frames is advanced without another
                // ProcessAlertItem call or a StopAlert here.
                if (currentAlertPair.Value == null || currentAlertPair.Value.IsFinished)
                {
                    queuesToRemove.Add(currentAlertPair.Key);
                    continue;
                }

                var alert = currentAlertPair.Value;
                ProcessAlertItem(alert);

                // Проверка завершения
                if (alert.IsFinished)
                {
                    queuesToRemove.Add(currentAlertPair.Key);
                    StopAlert(alert);
                }
            }

            // Обработка завершенных алертов
            foreach (var queue in queuesToRemove)
            {
                // Example: queue "q" finished its item with two waiting; the first becomes current
                // and one stays. With none waiting, the key is removed and the queue idles until
                // AddAlert opens a slot again.
                if (alerts[queue].TryDequeue(out var nextAlert))
                {
                    currentAlert[queue] = nextAlert;
                }
                else
                {
                    currentAlert.Remove(queue);
                }
            }
        }
        catch (Exception ex)
        {
            DefaultLibLoggerFactory.Logger.LimitedLogError("alert", $"AlertController Update error: {ex}", 50);
        }
    }

}
