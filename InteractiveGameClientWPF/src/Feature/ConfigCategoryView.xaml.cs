/*
 * Holds one settings category for display: its text, id, collapsed flag and grouped events.
 */
using System.Collections.ObjectModel;

namespace InteractiveGameClientWPF.Feature
{
	public class ConfigDataContainer
	{
		public string Text { get; set; } = "test category name";

		public string ID { get; set; } = "test category id";
		
		public ObservableCollection<EventDataContainer> Events { get; set; }
		
		public bool IsCollapsed { get; set; }
	}
}
