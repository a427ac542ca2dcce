/*
 * Describes one configurable event with category, icon, cost and enabled flag; setting Cost or
 * IsEnabled passes the whole container to its callback.
 */
using System;
using System.Windows.Media.Imaging;

namespace InteractiveGameClientWPF.Feature
{
	public class EventDataContainer
	{
		public string Text { get; set; } = "test event name";
		
		public string ID { get; set; } = "test event id";
		
		public string CategoryID { get; set; } = "test category id";

		public Action<EventDataContainer> OnCostChanged;
		
		public BitmapImage EventTypeImage { get; set; }

		private int cost = 42;
		public int Cost
        {
            get { return cost; }
            // Fires on every assignment, even an unchanged value, after the field is stored so
            // handlers read the new value.
            set { cost = value; OnCostChanged?.Invoke(this); }
        }

        public Action<EventDataContainer> OnIsEnabledChanged;

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; OnIsEnabledChanged?.Invoke(this); }
        }

    }
}
