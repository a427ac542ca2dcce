/*
 * Models an alert as JSON-mapped data, with Newtonsoft attributes binding snake_case keys to
 * properties. AlertData holds identity, queue settings, millisecond timings, a layer index and up
 * to six optional media descriptors: asset-based or file-based image, sound and video. Each
 * descriptor inherits its own delay and duration from BaseData. ToString gives a multi-line
 * summary, and ShallowCopy duplicates the alert while sharing the descriptor objects.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace UnitySharedTools.Data
{
  public class AlertData
  {
    [JsonProperty("id")]
    public string Id { get; set; }


    [JsonProperty("queue_type")]
    public string QueueType { get; set; } = "test";

    [JsonProperty("delay_before_activation_ms")]
    public int DelayBeforeActivation { get; set; }


    [JsonProperty("duration_ms")]
    public int Duration { get; set; }

    /// <summary>
    /// Holds only the name of a config variable giving the duration in seconds; nothing in this
    /// class reads that variable.
    /// </summary>
    [JsonProperty("duration_config_var_in_sec")]
    public string DurationConfigVarInSec { get; set; }

    [JsonProperty("duration_config_var_in_ms")]
    public string DurationConfigVarInMs { get; set; }

    [JsonProperty("is_break_queue")]
    public bool IsBreakQueue { get; set; }

    [JsonProperty("is_append")]
    public bool IsAppend { get; set; }


    [JsonProperty("layer_index")]
    public int LayerIndex { get; set; }



    /// <summary>
    /// Each media descriptor stays null when its key is absent, so any combination of the six may
    /// be set.
    /// </summary>
    [JsonProperty("asset_image_data")]
    public AssetImageData AssetImageData { get; set; }

    [JsonProperty("asset_sound_data")]
    public AssetSoundData AssetSoundData { get; set; }

    [JsonProperty("asset_video_data")]
    public AssetVideoData AssetVideoData { get; set; }


    [JsonProperty("file_image_data")]
    public FileImageData FileImageData { get; set; }

    [JsonProperty("file_sound_data")]
    public FileSoundData FileSoundData { get; set; }

    [JsonProperty("file_video_data")]
    public FileVideoData FileVideoData { get; set; }


    public override string ToString()
    {
      // Omits queue type, flags and layer index. Descriptors go through string.Format, so a null
      // one prints nothing after its label, and a set one prints its type name because these
      // classes don't override ToString.
      return new StringBuilder()
        .Append("Alert data - id " + this.Id + ", ")
        .Append(string.Format("delay {0}, ", this.DelayBeforeActivation))
        .Append(string.Format("duration {0}", this.Duration))
        .Append(string.Format("{0}--> AssetImageData {1}", Environment.NewLine, this.AssetImageData))
        .Append(string.Format("{0}--> AssetSoundData {1}", Environment.NewLine, this.AssetSoundData))
        .Append(string.Format("{0}--> AssetVideoData {1}", Environment.NewLine, this.AssetVideoData))

        .Append(string.Format("{0}--> FileImageData {1}", Environment.NewLine, this.FileImageData))
        .Append(string.Format("{0}--> FileSoundData {1}", Environment.NewLine, this.FileSoundData))
        .Append(string.Format("{0}--> FileVideoData {1}", Environment.NewLine, this.FileVideoData))
        .ToString();
    }

    public AlertData ShallowCopy()
    {
      // MemberwiseClone copies the descriptor references, so editing AssetSoundData.Volume on the
      // copy also changes the original, while assigning a new descriptor does not.
      return (AlertData)this.MemberwiseClone();
    }
  }


  public class AssetSoundData: BaseData
  {
    [JsonProperty("asset_name")]
    public string AssetName { get; set; }

    [JsonProperty("volume")]
    public int Volume { get; set; }

    /// <summary>
    /// The JSON key "loop" maps to IsNeedLoop here and in the other sound and video types.
    /// </summary>
    [JsonProperty("loop")]
    public bool IsNeedLoop { get; set; }

    [JsonProperty("is_pause_after_creation")]
    public bool IsPauseAfterCreation { get; set; }
  }

  public class FileImageData : BaseData
  {
    [JsonProperty("path")]
    public string Path { get; set; }
  }

  public class AssetImageData : BaseData
  {
    [JsonProperty("asset_name")]
    public string AssetName { get; set; }
  }

  public class BaseData
  {
    /// <summary>
    /// Timing per media item, in milliseconds as the keys say, separate from the alert's own delay
    /// and duration.
    /// </summary>
    [JsonProperty("delay_before_activation_ms")]
    public int DelayBeforeActivation { get; set; }

    [JsonProperty("duration_ms")]
    public int Duration { get; set; }
  }

  public class FileSoundData : BaseData
  {
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("volume")]
    public int Volume { get; set; }

    [JsonProperty("loop")]
    public bool IsNeedLoop { get; set; }

    [JsonProperty("is_pause_after_creation")]
    public bool IsPauseAfterCreation { get; set; }
  }

  public class FileVideoData : BaseData
  {
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("volume")]
    public int Volume { get; set; }

    [JsonProperty("loop")]
    public bool IsNeedLoop { get; set; }

    [JsonProperty("is_pause_after_creation")]
    public bool IsPauseAfterCreation { get; set; }
  }

  public class AssetVideoData : BaseData
  {
    [JsonProperty("asset_name")]
    public string AssetName { get; set; }

    [JsonProperty("volume")]
    public int Volume { get; set; }

    [JsonProperty("loop")]
    public bool IsNeedLoop { get; set; }

    [JsonProperty("is_pause_after_creation")]
    public bool IsPauseAfterCreation { get; set; }
  }
}
