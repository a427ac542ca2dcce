using System;
namespace ModHelper.Interfaces
{
    /// <summary>
    /// Вспомогательный менеджер, осуществляет парсинг типов и данных
    /// </summary>
    public interface IParseManager
    {
        /// <summary>
        /// Пробует получить Enum из указанного значения
        /// </summary>
        /// <typeparam name="TEnum">Тип перечисления</typeparam>
        /// <param name="arg">Значение для парса</param>
        /// <param name="result">Возвращаемый параметр, при неудачном разборе содержит значение по умолчанию</param>
        /// <param name="defaultValue">Значение поумолчанию при ошибке парса</param>
        bool TryParseEnum<TEnum>(string arg, out TEnum result, TEnum defaultValue = default(TEnum));

        /// <summary>
        /// Пробует получить Bool из указанного значения мапит значение станлнарта по умолчанию
        /// </summary>
        /// <param name="arg">Значение для парса</param>
        /// <param name="result">Возвращаемый параметр, при неудачном разборе содержит значение по умолчанию</param>
        /// <param name="defaultValue">Значение поумолчанию при ошибке парса</param>
        bool TryParseBool(string arg, out bool result, bool defaultValue = false);
    }
}
