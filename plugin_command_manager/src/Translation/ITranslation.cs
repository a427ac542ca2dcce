/*
 * Looks up translated text by key and language after loading from a string or a file.
 */
namespace plugin_command_manager.Translation
{
    public interface ITranslation
    {
        string GetTrans(string key, string lang);
        void InitFromString(string data);
        void InitFromFile(string folderPath, string fname);
    }
}
