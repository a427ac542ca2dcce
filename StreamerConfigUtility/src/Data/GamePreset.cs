namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents metadata for a saved game preset.
/// </summary>
public class GamePreset
{
    /// <summary>
    /// Gets or sets the display name of the preset.
    /// </summary>
    public string PresetName { get; set; }

    /// <summary>
    /// Gets or sets the preset file name including extension.
    /// </summary>
    public string PresetFileName { get; set; }

    /// <summary>
    /// Gets or sets the preset category identifier (custom or default).
    /// </summary>
    public string PresetCategoryID { get; set; }

    /// <summary>
    /// Gets or sets the game identifier.
    /// </summary>
    public string GameID { get; set; }

    /// <summary>
    /// Gets or sets the game mode identifier.
    /// </summary>
    public string GameModeID { get; set; }
}
