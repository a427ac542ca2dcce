/*
 * Lets a command say whether it should be sent to others.
 */
namespace peak_standalone.Commands.Interfaces
{
    public interface INetworkSyncCommand
    {
        bool NeedSendToOthers();
    }
}
