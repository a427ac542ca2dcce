/*
 * Serialisation contract: each outgoing external event object renders itself as a JSON string.
 */
namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    public interface IExternalEventDataToSend
    {
        string ToJSON();
    }
}
