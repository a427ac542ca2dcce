using Newtonsoft.Json;

namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents points server event data.
/// </summary>
public class ServerPointsEventData
{
    /// <summary>
    /// Backing field may be null after deserialization, so every read goes through the property,
    /// which returns empty instead.
    /// </summary>
    private string eventID;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerPointsEventData"/> class.
    /// </summary>
    public ServerPointsEventData()
    {
        EventID = "";
    }

    /// <summary>
    /// Gets or sets event identifier.
    /// </summary>
    [JsonProperty(PropertyName = "event_id")]
    public string EventID
    {
        // Null is normalized to an empty string on both read and write, so callers never see a
        // null EventID.
        get => eventID ?? "";
        set => eventID = value ?? "";
    }

    /// <summary>
    /// Gets or sets event cost.
    /// </summary>
    [JsonProperty(PropertyName = "cost")]
    public int Cost { get; set; }

    /// <summary>
    /// Creates deep copy of current event data.
    /// </summary>
    /// <returns>Cloned object.</returns>
    public ServerPointsEventData DeepClone()
    {
        // Both members are a string and an int, so a memberwise copy is already independent of the
        // source.
        return new ServerPointsEventData
        {
            EventID = EventID,
            Cost = Cost,
        };
    }
}
