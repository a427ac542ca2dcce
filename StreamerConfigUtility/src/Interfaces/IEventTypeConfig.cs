namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents event enable/disable configuration.
/// </summary>
public interface IEventTypeConfig
{
    /// <summary>
    /// Gets event enabled status.
    /// </summary>
    /// <param name="eventID">Event identifier.</param>
    /// <returns>True if event enabled.</returns>
    bool GetEventEnableStatus(string eventID);

    /// <summary>
    /// Sets event enabled status.
    /// </summary>
    /// <param name="eventID">Event identifier.</param>
    /// <param name="isEnable">Enable flag.</param>
    void SetEventEnableStatus(string eventID, bool isEnable);

    /// <summary>
    /// Converts configuration to JSON string.
    /// </summary>
    /// <returns>JSON string.</returns>
    string ConfigToJsonString();

    /// <summary>
    /// Creates deep copy of current configuration.
    /// </summary>
    /// <returns>Cloned configuration.</returns>
    IEventTypeConfig DeepClone();
}
