namespace ModHelper.Interfaces
{
    /// <summary>
    /// Интерфейс для команд, которые отображают данные для пользователя
    /// </summary>
    public interface ICommandNotify
    {
        /// <summary> Обработка видимого текста для пользователя </summary>
        string ProcessMsg(string msg);
    }
}
