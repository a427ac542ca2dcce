namespace ModHelper.Interfaces
{
    /// <summary>
    /// Информационный интерфейс для реализации словарей с переводимыми ключами / значениями
    /// </summary>
    public interface IDictionaryItem<T>
    {
        /// <summary> Ключ. Может быть миним </summary>
        string Key { get; }
        /// <summary> Значение. Может быть миним </summary>
        T Value { get; }
    }
}
