/*
 * Plugin contract that checks for and loads assets by string path, typed by reference.
 */
namespace jalterix
{
    public interface IMediaProvider : IBasePlugin
    {
        T LoadAsset<T>(string path) where T : class;
        bool ContainsAsset(string path);
    }
}
