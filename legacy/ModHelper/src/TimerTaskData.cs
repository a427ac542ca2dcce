/*
 * One-shot task whose finishAction runs once duration counts down to zero.
 */
using System;

namespace ModHelper
{
	public class TimerTaskData
	{
		public string id;
		
		public float duration;
		
		public Action finishAction;

		public override string ToString()
		{
			return $"id={this.id}, duration={this.duration}s";
		}
	}
}
