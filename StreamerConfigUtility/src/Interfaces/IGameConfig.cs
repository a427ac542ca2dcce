using System.Collections.Generic;

namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents game costs configuration grouped by category and event.
/// </summary>
public interface IGameConfig
{
    /// <summary>
    /// Gets cost for root-level event.
    /// </summary>
    /// <param name="eventID">Event identifier.</param>
    /// <returns>Event cost.</returns>
    int GetEventCost(string eventID);

    /// <summary>
    /// Gets cost for category event.
    /// </summary>
    /// <param name="categoryID">Category identifier.</param>
    /// <param name="eventID">Event identifier.</param>
    /// <returns>Event cost.</returns>
    int GetEventCost(string categoryID, string eventID);

    /// <summary>
    /// Sets cost for category event.
    /// </summary>
    /// <param name="categoryID">Category identifier.</param>
    /// <param name="eventID">Event identifier.</param>
    /// <param name="cost">Event cost.</param>
    void SetEventCost(string categoryID, string eventID, int cost);

    /// <summary>
    /// Sets cost for category event and optionally creates missing bucket.
    /// </summary>
    /// <param name="categoryID">Category identifier.</param>
    /// <param name="eventID">Event identifier.</param>
    /// <param name="cost">Event cost.</param>
    /// <param name="isForceCreateMissed">Create missing category/event bucket if true.</param>
    void SetEventCost(string categoryID, string eventID, int cost, bool isForceCreateMissed);

    /// <summary>
    /// Gets list of categories.
    /// </summary>
    /// <returns>Categories list.</returns>
    string[] GetCategories();

    /// <summary>
    /// Gets event map inside category.
    /// </summary>
    /// <param name="categoryID">Category identifier.</param>
    /// <returns>Event costs map.</returns>
    Dictionary<string, int> GetEvents(string categoryID);

    /// <summary>
    /// Gets all event identifiers from all categories.
    /// </summary>
    /// <returns>All event identifiers.</returns>
    List<string> GetAllEvents();

    /// <summary>
    /// Finds category identifier by event identifier.
    /// </summary>
    /// <param name="eventID">Event identifier.</param>
    /// <returns>Category identifier or empty string.</returns>
    string FindCategoryIdByEventId(string eventID);

    /// <summary>
    /// Removes category by identifier.
    /// </summary>
    /// <param name="categoryID">Category identifier.</param>
    void RemoveCategory(string categoryID);

    /// <summary>
    /// Removes event from category.
    /// </summary>
    /// <param name="categoryID">Category identifier.</param>
    /// <param name="eventID">Event identifier.</param>
    void RemoveEvent(string categoryID, string eventID);

    /// <summary>
    /// Converts data to JSON string.
    /// </summary>
    /// <returns>JSON string.</returns>
    string ConfigToJsonString();

    /// <summary>
    /// Creates deep copy of current instance.
    /// </summary>
    /// <returns>Cloned instance.</returns>
    IGameConfig DeepClone();
}
