using System.Collections.Generic;
namespace ModHelper.Interfaces
{
    /// <summary>
    /// Менеджер для конвертации и парса словарей String таких как h2_mefistofeles=vstrecha
    /// </summary>
    public interface IDictManager
    {
        /// <summary> Парсит словарь строк в указанном формате в словарь строк </summary>
        Dictionary<string, string> ParseDict(string data);
    }
}
