using System.Collections.Generic;
namespace ModHelper.Interfaces
{
    /// <summary>
    /// Менеджер событий
    /// </summary>
    public interface IEventManager<CustomEvent>
    {
        /// <summary> Возвращает список данных события по её имени </summary>
        CustomEvent GetEvent(string eventID, bool isLogError = false);

        /// <summary> Возвращает список подключённых событий </summary>
        IEnumerable<CustomEvent> GetEventsCollection();
    }
}
