namespace ModHelper.Interfaces
{
    /// <summary>
    /// Менеджер команд
    /// </summary>
    public interface ICommandManager
    {
        /// <summary> Возвращает список подключённых команд </summary>
        string[] GetCommands();

        /// <summary> Возвращает список данных команды по её пути </summary>
        string GetCommandData(string eventKey, bool isLogError = false);
    }
}
