/*
 * Contract for a socket client that can be started and stopped.
 */
namespace WebSocketIO.Interfaces
{
	public interface IChaosWebSocket
	{
		void Start();
		void Stop();
	}
}
