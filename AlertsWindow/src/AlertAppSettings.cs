/*
 * Settings serialized with snake_case JSON keys; the display index defaults to 0 and the volume to
 * 50.
 */
using Newtonsoft.Json;

public class AlertAppSettings
{
    [JsonProperty("selected_display")]
    public int SelectedDisplay { get; set; } = 0;

    [JsonProperty("volume")]
    public double Volume { get; set; } = 50;
}
