using System;
using System.Reflection;
using ModHelper.Interfaces;
namespace ModHelper
{

    public enum Languages { ru, en }

    /// <summary> Вспомогательный менеджер, осуществляет парсинг типов и данных </summary>
    public class HelperParse : IParseManager
    {
        private readonly ILogger logger;

        /// <summary>
        /// Создаёт базовый менеджер парсинга
        /// </summary>
        /// <param name="logger">Экземпляр объекта логгера. Может быть null</param>
        public HelperParse(ILogger logger = null)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Пробует получить Enum из указанного значения
        /// </summary>
        /// <typeparam name="TEnum">Тип перечисления</typeparam>
        /// <param name="arg">Значение для парса</param>
        /// <param name="result">Возвращаемый параметр, при неудачном разборе содержит значение по умолчанию</param>
        /// <param name="defaultValue">Значение поумолчанию при ошибке парса</param>
        public bool TryParseEnum<TEnum>(string arg, out TEnum result, TEnum defaultValue = default(TEnum))
        {
            Type type = typeof(TEnum);
            try
            {
                Type nameType = GetEnumUnderlyingType(type);
                if (nameType == typeof(int))
                {
                    // IsDefined rejects numbers with no named member, e.g. 5 for an enum with
                    // values 0..2.
                    if (int.TryParse(arg, out int resultInt) && Enum.IsDefined(type, resultInt)) { result = (TEnum)Enum.ToObject(type, resultInt); return true; }
                    foreach (TEnum item in Enum.GetValues(type)) if (Enum.GetName(type, item).Equals(arg, StringComparison.OrdinalIgnoreCase)) { result = item; return true; }
                    logger?.Log("TryParseEnum can't parse int from " + arg + " for enum " + type.Name);
                }
                else if (nameType == typeof(sbyte))
                {
                    if (sbyte.TryParse(arg, out sbyte resultSbyte) && Enum.IsDefined(type, resultSbyte)) { result = (TEnum)Enum.ToObject(type, resultSbyte); return true; }
                    else logger?.Log("TryParseEnum can't parse sbyte from " + arg + " for enum " + type.Name);
                }
                else
                {
                    // Enums backed by other types are matched only by member name, ignoring case,
                    // never by number.
                    foreach (TEnum item in Enum.GetValues(type)) if (Enum.GetName(type, item).Equals(arg, StringComparison.OrdinalIgnoreCase)) { result = item; return true; } logger?.Log("TryParseEnum can't find item by direct name " + arg + " for enum " + type.Name);
                }
            }
            catch (Exception ex) { logger?.Log(string.Format("TryParseEnum error happened when process {0} for enum {1}: {2}", arg, type.Name, ex)); }
            // Every failure path, including exceptions, ends here with the default.
            result = defaultValue; return false;
        }

        /// <summary>
        /// Пробует получить Bool из указанного значения мапит значение станлнарта по умолчанию
        /// </summary>
        /// <param name="arg">Значение для парса</param>
        /// <param name="result">Возвращаемый параметр, при неудачном разборе содержит значение по умолчанию</param>
        /// <param name="defaultValue">Значение поумолчанию при ошибке парса</param>
        public bool TryParseBool(string arg, out bool result, bool defaultValue = false)
        {
            if (Boolean.TryParse(arg, out result)) return true;

            // Any nonzero integer is true, e.g. "2" and "-1" both give true, "0" false.
            if (int.TryParse(arg, out int resultInt))
            {
                result = (resultInt != 0);
                return true;
            }
            logger?.Log("TryParseBool error happened when process " + arg + ". Can't parse value like 1/0/true/false.");
            result = defaultValue; return false;
        }

        /// <summary>
        /// Essence of enum in .NET is just typed const. Thus you can't set "ValueType" of enum on your own. Standard value type is int.
        /// </summary>
        public Type GetEnumUnderlyingType(Type type)
        {
            if (!type.IsEnum) return type;
            // An enum's only instance field is its value field, whose type is the underlying type.
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return (fields == null || fields.Length < 1) ? type : fields[0].FieldType;
        }
    }
}
