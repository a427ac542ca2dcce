using StreamerConfigUtility.Data;
using System.Collections.Generic;

namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents service for manipulating streamer's event types configuration presets.
/// </summary>
public interface IStreamerEventTypePresetsService
{
    /// <summary>
    /// Gets preset.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>Config instance.</returns>
    IEventTypeConfig GetPreset(string presetFileName);

    /// <summary>
    /// Updates custom preset.
    /// </summary>
    /// <param name="config">Config instance.</param>
    /// <param name="presetFileName">Preset file name.</param>
    void SetCustomPreset(IEventTypeConfig config, string presetFileName);

    /// <summary>
    /// Updates custom preset event type status.
    /// </summary>
    /// <param name="eventID">Event identifier.</param>
    /// <param name="isEnable">Enable flag.</param>
    /// <param name="presetFileName">Preset file name.</param>
    void SetEventEnableStatus(string eventID, bool isEnable, string presetFileName);

    /// <summary>
    /// Creates custom preset.
    /// </summary>
    /// <param name="gameID">Game identifier.</param>
    /// <param name="presetName">Preset name.</param>
    /// <param name="sourcePresetFileName">Source preset file name.</param>
    /// <param name="presetCategoryID">Preset category id.</param>
    /// <returns>Created preset file name.</returns>
    string CreateCustomPreset(string gameID, string presetName, string sourcePresetFileName, string presetCategoryID);

    /// <summary>
    /// Checks custom preset existance.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>True if exists.</returns>
    bool CustomPresetExists(string presetFileName);

    /// <summary>
    /// Gets max custom preset number.
    /// </summary>
    /// <param name="gameID">Game identifier.</param>
    /// <returns>Max preset number.</returns>
    long GetLastCustomPresetNumber(string gameID);

    /// <summary>
    /// Renames custom preset.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    /// <param name="newPresetName">New preset name.</param>
    void RenameCustomPreset(string presetFileName, string newPresetName);

    /// <summary>
    /// Deletes custom preset by file name.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    void DeleteCustomPreset(string presetFileName);

    /// <summary>
    /// Gets custom preset list by game identifier.
    /// </summary>
    /// <param name="gameID">Game identifier.</param>
    /// <returns>Custom preset list.</returns>
    List<GamePreset> GetCustomPresetList(string gameID);

    /// <summary>
    /// Gets default preset list by game identifier.
    /// </summary>
    /// <param name="gameID">Game identifier.</param>
    /// <returns>Default preset list.</returns>
    List<GamePreset> GetDefaultPresetList(string gameID);
}
