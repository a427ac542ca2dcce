/*
 * Same event callback shape as IEventsPlugin, but as a separate plugin contract.
 */
namespace jalterix
{
    public interface ISocketEventsPlugin : IBasePlugin
    {
        void OnEvent(string messageType, string data);
    }
}
