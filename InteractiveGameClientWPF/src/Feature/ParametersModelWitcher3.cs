/*
 * Plain settings for one game: save-on-event off and EventsPower as the string "3" by default.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelWitcher3 : GameParametersBase
    {
        public bool IsSaveOnTriggerEvent { get; set; } = false;

        public string EventsPower { get; set; } = "3";
    }
}
