using System;

namespace ModHelper
{
	/// <summary>
	/// A repeating task run by ScheduleManager. Its periodic action fires every period, and its
	/// finish action fires once its trigger count runs out.
	/// </summary>
	public class PeriodicTaskData
	{
		public string id;

		/// <summary>
		/// Period in seconds.
		/// </summary>
		public float period;

		/// <summary>
		/// Recalculated update period for dt updates.
		/// </summary>
		internal float periodCalculated;
		
		/// <summary>
		/// Amount of trigger periodic action when flag isInfiniteRepeates = false.
		/// </summary>
		public int triggerTimes;

		/// <summary>
		/// Must be infinite or amount of trigger periodic action by flag isInfiniteRepeates = false.
		/// </summary>
		public bool isInfiniteRepeates = true;

		public Action periodicAction;
		
		public Action finishAction;

		public override string ToString()
		{
			return "id=" + this.id + ", "
				+ $"period={this.period}s, "
				+ $"calc_period={this.periodCalculated}s, "
				+ $"triggerTimes={this.triggerTimes}, "
				+ $"isInfiniteRepeates={this.isInfiniteRepeates}";
		}
	}
}
