using System.Collections.Generic;

namespace StreamerConfigUtility.Data;

/// <summary>
/// Represents a collection of game preset metadata.
/// </summary>
public class GamePresetStorage
{
    private List<GamePreset> presets;

    /// <summary>
    /// Gets or sets the collection of game presets.
    /// </summary>
    public List<GamePreset> Presets
    {
        // Created lazily on first read, so a null assigned by the setter or by deserialization
        // still yields an empty list.
        get => presets ?? (presets = new List<GamePreset>());
        set => presets = value;
    }
}
