namespace InteractiveGameClientWPF.Feature.Popup.ShowItemsPicker.Data
{
    /// <summary>
    /// A tile of the items picker that turns into a result of type T when picked.
    /// </summary>
    public interface IItemWithImage<T>
    {
        int Count { get; set; }
        bool IsEditable { get; set; }
        T ConvertToResult();
    }
}
