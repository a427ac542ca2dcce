namespace ModHelper.Interfaces
{
    /// <summary>
    /// Интерфейс менеджера встроенного перевода
    /// </summary>
    public interface ITranslation
    {
        /// <summary>
        /// Возвращает перевод указанного текста на указанный язык
        /// </summary>
        string GetTrans(string key, Languages lang);

        /// <summary>
        /// Возвращает перевод указанного текста на указанный язык
        /// </summary>
        string GetTrans(string key, string lang);
    }
}
