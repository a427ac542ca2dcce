/*
 * Plugin contract that receives a base directory path as a string.
 */
namespace jalterix
{
    public interface IConfigurableDirPath : IBasePlugin
    {
        void SetPluginBaseDirectory(string dirPath);
    }
}
