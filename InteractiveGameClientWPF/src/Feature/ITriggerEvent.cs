/*
 * Async contract to trigger an event with a needInitCustom flag, repeat a given event, or repeat
 * the last one.
 */
using System.Threading.Tasks;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
	public interface ITriggerEvent
	{
		Task TriggerEvent(EventData data, bool needInitCustom);
		Task RepeatEvent(EventData data);
		Task RepeatLastEvent();
	}
}
