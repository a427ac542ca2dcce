/*
 * Root plugin contract: each plugin exposes a read-only string identifier.
 */
namespace jalterix
{
    public interface IBasePlugin
    {
        string Id { get; }
    }
}
