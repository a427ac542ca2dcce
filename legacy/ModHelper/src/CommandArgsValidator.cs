/*
 * Validates command arguments one per call on a shared enumerator: each IsValid method advances it
 * with MoveNext, then parses or tests Current and logs why it fails. Calls on the same enumerator
 * thus check successive arguments in order, and IsZeroArgs on it afterwards reports whether any
 * remain. Parsed values are discarded; only pass or fail is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class CommandArgsValidator
	{
		private readonly ILogger logger;

		public CommandArgsValidator(ILogger logger)
		{
			this.logger = logger;
		}
		
		/// <summary>
		/// A null sequence counts as zero and passes.
		/// </summary>
		public bool IsZeroArgs(IEnumerable<string> args)
		{
			int count = args != null ? args.Count() : 0;

			if (count != 0)
			{
				this.logger?.Log($"CommandArgsValidator wrong args count {count} (must be 0)");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Advances once: if two arguments have both been checked already, MoveNext is false and
		/// this returns true; a third leftover argument makes it return false.
		/// </summary>
		public bool IsZeroArgs(IEnumerator<string> args)
		{
			if (args == null)
			{
				return true;
			}

			if (!args.MoveNext())
			{
				return true;
			}

			this.logger?.Log("CommandArgsValidator wrong args count (more than needed)");

			return false;
		}

		/// <summary>
		/// On false the enumerator has moved onto the next argument, which callers then read
		/// through Current.
		/// </summary>
		private bool IsInvalidArgsCount(IEnumerator<string> args)
		{
			if (args == null || !args.MoveNext())
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// With isSkippable a missing argument passes; bounds are inclusive, so with 1 and 10 both
		/// "1" and "10" pass and "11" fails.
		/// </summary>
		public bool IsValidInt(IEnumerator<string> args, int minValue, int maxValue, bool isSkippable = false)
		{
			if (this.IsInvalidArgsCount(args))
			{
				if (isSkippable)
				{
					return true;
				}
				this.logger?.Log("CommandArgsValidator wrong args count");
				return false;
			}

			try
			{
				// int.Parse throws on text such as "1.5" or on overflow, and the catch turns that
				// into a logged false.
				int value = int.Parse(args.Current);

				if (value < minValue || value > maxValue)
				{
					string errorString = $"CommandArgsValidator wrong integer value {value} (must be in range from {minValue} to {maxValue})";
					this.logger?.Log(errorString);
					return false;
				}
			}
			catch (Exception)
			{
				this.logger?.Log("CommandArgsValidator can't parse integer value from '" + args.Current + "'");
				return false;
			}

			return true;
		}

		public bool IsValidFloat(IEnumerator<string> args, float minValue, float maxValue, bool isSkippable = false)
		{
			if (this.IsInvalidArgsCount(args))
			{
				if (isSkippable)
				{
					return true;
				}
				this.logger?.Log("CommandArgsValidator wrong args count");
				return false;
			}
			
			try
			{
				// Invariant culture fixes the dot as the decimal separator whatever the system
				// locale.
				float value = float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);

				if (value < minValue || value > maxValue)
				{
					string errorString = $"CommandArgsValidator wrong float value {value} (must be in range from {minValue} to {maxValue})";
					this.logger?.Log(errorString);
					return false;
				}
			}
			catch (Exception)
			{
				this.logger?.Log("CommandArgsValidator can't parse float value from '" + args.Current + "'");
				return false;
			}

			return true;
		}

		public bool IsValidString(IEnumerator<string> args, Func<string, bool> validator, bool isSkippable = false)
		{
			if (this.IsInvalidArgsCount(args))
			{
				if (isSkippable)
				{
					return true;
				}
				this.logger?.Log("CommandArgsValidator wrong args count");
				return false;
			}

			// A null validator accepts any string.
			if (validator == null || validator(args.Current))
			{
				return true;
			}

			this.logger?.Log("CommandArgsValidator wrong string value " + args.Current);
			return false;
		}

		public bool IsValidBool(IEnumerator<string> args, bool isSkippable = false)
		{
			if (this.IsInvalidArgsCount(args))
			{
				if (isSkippable)
				{
					return true;
				}
				this.logger?.Log("CommandArgsValidator wrong args count");
				return false;
			}

			try
			{
				// Only "true" or "false", in any letter case, parse; "1" or "yes" fail.
				Boolean.Parse(args.Current.ToLower());
			}
			catch (Exception)
			{
				this.logger?.Log("CommandArgsValidator can't parse bool value from '" + args.Current + "'");
				return false;
			}

			return true;
		}
	}
}
