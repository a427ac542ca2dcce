/*
 * Three toggles for one game, on stopping events and showing timers, kept as plain properties
 * without JSON key attributes.
 */
namespace InteractiveGameClientWPF.Feature
{
    public class ParametersModelGTA5 : GameParametersBase
    {
        public bool IsStopEventsOnDie {  get; set; } = true;

        public bool IsStopEventsOnFail { get; set; } = true;

        public bool IsAlwaysShowTimers { get; set; } = false;
    }
}
