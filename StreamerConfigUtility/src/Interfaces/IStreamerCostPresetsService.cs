using HelperIO;
using StreamerConfigUtility.Data;
using System.Collections.Generic;

namespace StreamerConfigUtility.Interfaces;

/// <summary>
/// Represents service for manipulating streamer's costs configuration presets.
/// </summary>
public interface IStreamerCostPresetsService
{
    /// <summary>
    /// Gets game low preset config.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameLowPreset(string gameId, string modeId);

    /// <summary>
    /// Gets game normal preset config.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameNormalPreset(string gameId, string modeId);

    /// <summary>
    /// Gets game average preset config.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameAveragePreset(string gameId, string modeId);

    /// <summary>
    /// Gets game high preset config.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameHighPreset(string gameId, string modeId);

    /// <summary>
    /// Gets custom game config by found mod id and game id.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameCustomPreset(string gameId, string modeId, string presetFileName);

    /// <summary>
    /// Gets test preset game config filled with default cost values.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="forceCost">Forced cost value.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameTestPreset(string gameId, string modeId, int forceCost);

    /// <summary>
    /// Gets game default preset config.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>Game cost preset config.</returns>
    IGameConfig GetGameDefaultPreset(string gameId, string modeId, string presetFileName);

    /// <summary>
    /// Gets game custom preset stream cost preset.
    /// If custom preset with this name does not exist then returns default custom preset file.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>Cost preset config.</returns>
    IGameConfig GetGameCustomOrDefaultPreset(string gameId, string modeId, string presetFileName);

    /// <summary>
    /// Updates custom preset game config event cost.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="categoryId">Category identifier.</param>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="cost">Cost value.</param>
    /// <param name="presetFileName">Preset file name.</param>
    void SetCustomPresetEventCost(string gameId, string modeId, string categoryId, string eventId, int cost, string presetFileName);

    /// <summary>
    /// Initializes custom preset file.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    /// <param name="config">Config instance.</param>
    void InitCustomPreset(string presetFileName, IGameConfig config);

    /// <summary>
    /// Gets custom cost for disabled event.
    /// </summary>
    /// <param name="categoryId">Category identifier.</param>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>Event cost.</returns>
    int GetDisabledEventCustomCost(string categoryId, string eventId, string presetFileName);

    /// <summary>
    /// Sets custom cost for disabled event.
    /// </summary>
    /// <param name="categoryId">Category identifier.</param>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="cost">Cost value.</param>
    /// <param name="presetFileName">Preset file name.</param>
    void SetDisabledEventCustomCost(string categoryId, string eventId, int cost, string presetFileName);
    
    /// <summary>
    /// Gets disable cost file name that will be applied by new preset.
    /// </summary>
    /// <param name="gameEnumId">Game enum identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="targetPresetId">Target preset identifier.</param>
    /// <returns>Disabled cost file name.</returns>
    string GetDisabledCostFileName(GameNames gameEnumId, string modeId, string targetPresetId);

    /// <summary>
    /// Creates custom game preset and returns preset file name.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <param name="presetName">Custom preset name.</param>
    /// <param name="sourcePresetFileName">Source preset file name.</param>
    /// <param name="disabledCostFileName">Disabled event cost preset file name.</param>
    /// <returns>Created preset file name.</returns>
    string CreateCustomGamePreset(string gameId, string modeId, string presetName, string sourcePresetFileName, string disabledCostFileName);

    /// <summary>
    /// Gets max custom preset number.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <returns>Max preset number.</returns>
    long GetLastCustomPresetNumber(string gameId);

    /// <summary>
    /// Checks custom preset exists.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    /// <returns>True if preset exists.</returns>
    bool IsCustomPresetExists(string presetFileName);

    /// <summary>
    /// Renames custom game preset.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    /// <param name="newPresetName">New preset name.</param>
    void RenameCustomGamePreset(string presetFileName, string newPresetName);

    /// <summary>
    /// Deletes custom game preset by preset id.
    /// </summary>
    /// <param name="presetFileName">Preset file name.</param>
    void DeleteCustomGamePreset(string presetFileName);

    /// <summary>
    /// Gets custom game preset list by gameId.
    /// </summary>
    /// <param name="gameId">Game identifier.</param>
    /// <param name="modeId">Mode identifier.</param>
    /// <returns>Custom preset list.</returns>
    List<GamePreset> GetCustomGamePresetList(string gameId, string modeId);
}
