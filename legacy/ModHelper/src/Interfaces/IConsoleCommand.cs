using System.Collections.Generic;
namespace ModHelper.Interfaces
{
    /// <summary>
    /// Интерфейс, которому соответствует консольная команда с аргументами командной строки. 
    /// Можно ставить конкретную реализацию внутри команды, так и применять общую.
    /// </summary>
    public interface IConsoleCommand
    {
        /// <summary>
        /// Уникальный ключ, отличающий команду от других
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Метод, который отвечает за проверку валидности параметров событий
        /// </summary>
        /// <param name="args">Входные параметры события</param>
        /// <returns>true - параметры валидны, false - не валидны</returns>
        bool IsValidCommandArgs(IEnumerable<string> args);

        /// <summary>
        /// Метод, который отвечает за запуск команды, параметры запуска из args
        /// </summary>
        /// <param name="args">Аргументы запуска команды</param>
        /// <returns>true - успешно, false - не успешно/возможно было сориентировано полезное исключение</returns>
        bool Execute(IEnumerable<string> args);
    }

    /// <summary>
    /// Adds an Execute overload that also receives the received message data; the base Execute is
    /// still part of the contract.
    /// </summary>
    public interface IConsoleCommandWithData : IConsoleCommand
    {
        /// <summary>
        /// Метод, который отвечает за запуск команды, параметры запуска из args
        /// </summary>
        /// <param name="args">Аргументы запуска команды</param>
        /// <param name="data">Данные полученных сообщений</param>
        /// <returns>true - успешно, false - не успешно/возможно было сориентировано полезное исключение</returns>
        bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data);
    }
}
