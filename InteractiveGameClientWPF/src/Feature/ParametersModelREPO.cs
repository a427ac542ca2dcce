/*
 * Holds the REPO mod parameter IsAllPlayers, serialized as isAllPlayers and true by default.
 */
using InteractiveGameClientWPF.Feature.Pages.Settings;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Feature;

public class ParametersModelREPO : GameParametersBase
{
    [JsonProperty("isAllPlayers")]
    public bool IsAllPlayers { get; set; } = true;
}
