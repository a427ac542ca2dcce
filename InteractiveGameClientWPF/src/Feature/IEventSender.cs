/*
 * Event-sending contract whose send takes the raw event, its encoded string and the game's
 * IGameInfo and returns nothing, with the connection check offered both as an awaitable Task<bool>
 * and as a blocking bool call.
 */
using System.Threading.Tasks;
using InteractiveGameClientWPF.Feature.EventSender.Data;

namespace InteractiveGameClientWPF.Feature
{
	public interface IEventSender
	{
		void SendEvent(RawEventData eventData, string encodedEventData, IGameInfo gameModelSettings);

		Task<bool> IsConnected();

		bool IsConnected_Sync();
	}
}
