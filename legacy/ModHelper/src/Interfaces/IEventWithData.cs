using EventsIO.Interfaces;
namespace ModHelper.Interfaces
{
    /// <summary>
    /// Интерфейс, которому соответствует события с данными полученыых сообщений. Можно ставить конкретную реализацию внутри команды, так и применять общую.
    /// </summary>
    public interface IEventWithData : IEvent
    {
        /// <summary>
        /// Метод, который отвечает за запуск события
        /// </summary>
        /// <param name="data">Данные полученных сообщений</param>
        /// <returns>true - успешно, false - не успешно/возможно было сориентировано полезное исключение</returns>
        bool Execute(IEventsData data);
    }
}
