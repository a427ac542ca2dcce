namespace InteractiveGameClientWPF.Feature
{
    /// <summary>
    /// An entry of a costs preset list: a preset or a separator.
    /// </summary>
    public interface ICostsPresetItem
    {
    }
}
