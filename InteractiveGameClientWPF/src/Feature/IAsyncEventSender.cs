/*
 * Contract for sending one event asynchronously: the caller passes the raw event, its
 * already-encoded string form and the game's IGameInfo, then awaits the returned Task.
 */
using System.Threading.Tasks;
using InteractiveGameClientWPF.Feature.EventSender.Data;

namespace InteractiveGameClientWPF.Feature
{
	public interface IAsyncEventSender
	{
		Task SendEventAsync(RawEventData eventData, string encodedEventData, IGameInfo gameModelSettings);
	}
}
