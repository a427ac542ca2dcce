/*
 * Plugin contract that receives events as a message type and data string.
 */
namespace jalterix
{
    public interface IEventsPlugin : IBasePlugin
    {
        void OnEvent(string messageType, string data);
    }
}
