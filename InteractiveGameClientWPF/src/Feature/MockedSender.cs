/*
 * Event sender that discards every event and always reports itself connected, both asynchronously
 * and synchronously. Its members are virtual so subclasses can override individual ones.
 */
namespace InteractiveGameClientWPF.Feature
{
    using HelperIO;
    using StreamerConfigUtility.Interfaces;
    using System.Threading.Tasks;

    /// <summary>
    /// Sender which does nothing.
    /// Works as spoiler.
    /// </summary>
    public class MockedSender : IEventSender
    {
        public MockedSender()
        {
        }

        public virtual void SendEvent(InteractiveGameClientWPF.Feature.EventSender.Data.RawEventData rawData, string encodedEventData, IGameInfo gameInfo)
        {
        }

        public virtual Task<bool> IsConnected()
        {
            return Task.FromResult(true);
        }

        public virtual bool IsConnected_Sync()
        {
            return true;
        }
    }
}
