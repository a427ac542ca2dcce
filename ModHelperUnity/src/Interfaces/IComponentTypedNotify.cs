/*
 * Defines a notification component that queues messages by text and type or from event data with a
 * translation, clears or stops them, and initializes from a folder.
 */
using EventsIO.Interfaces;
using ModHelper.Interfaces;
using System;

namespace ModHelperUnity.Interfaces
{
	public interface IComponentTypedNotify
	{
		void AddNotifyToQueue(string message, string type);
		void AddNotifyToQueue(IEventsData eventData, ITranslation translation, Func<string, string> converter = null);
		void ClearNotifyQueue();
		void StopCurrentNotify();
		void PostInit(string folderPath,
			IDebugLogger logger = null,
			Func<string, byte[]> customFileReader = null);
		void ForcePostInit(string folderPath,
			IDebugLogger logger = null,
			Func<string, byte[]> customFileReader = null);
	}
}
