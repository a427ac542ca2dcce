namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// An entry of an event preset list: a preset or a separator.
    /// </summary>
    public interface IEventPresetItem
    {
    }
}
