/*
 * Parses strings into enum values and booleans, logging a warning and returning a caller-chosen
 * default when parsing fails. For enums, it first finds the underlying type by reflection and
 * picks a strategy from it: number then name for int, number only for sbyte, and name only for any
 * other underlying type.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class HelperParse : IParseManager
	{
		private readonly ILogger logger;

		public HelperParse(ILogger logger = null) {
			this.logger = logger;
		}

		public Type GetEnumUnderlyingType(Type type) {
			if (!type.IsEnum)
				return type;

			// An enum's only instance field is its hidden value field, whose type is the
			// underlying type.
			var fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (fields != null && fields.Length >= 1)
				return fields[0].FieldType;

			return type;
		}

		/// <summary>
		/// Int and sbyte enums are parsed by number and must be defined values; int enums and
		/// other underlying types are also matched by name, ignoring case.
		/// </summary>
		public bool TryParseEnum<TEnum>(string arg, out TEnum result, TEnum defaultValue = default)
		{
			var type = typeof(TEnum);
			try
			{
				var enumUnderType = GetEnumUnderlyingType(type);
				if (enumUnderType == typeof(Int32))
				{
					int test;
					// "7" succeeds only if 7 is a declared member; names such as "Red" are
					// matched next, ignoring case.
					if (Int32.TryParse(arg, out test) && Enum.IsDefined(type, test)) {
						result = (TEnum)Enum.ToObject(type, test);
						return true;
					}
					foreach (TEnum i in Enum.GetValues(type))
					{
						if (Enum.GetName(type, i).Equals(arg, StringComparison.OrdinalIgnoreCase)) {
							result = i;
							return true;
						}
					}
					logger?.LogWarning($"TryParseEnum can't parse int from {arg} for enum {type.Name}");
				}
				else if(enumUnderType == typeof(SByte))
				{
					SByte test;
					// For example, '-1' succeeds only if -1 is declared, and '200' is out of sbyte
					// range and fails TryParse.
					if (SByte.TryParse(arg, out test) && Enum.IsDefined(type, test)) {
						result = (TEnum)Enum.ToObject(type, test);
						return true;
					}
					else 
					{
						logger?.LogWarning($"TryParseEnum can't parse sbyte from {arg} for enum {type.Name}");
					}
				}
				else {
					// Numeric text such as '3' never matches here, so byte- or long-based enums
					// accept names only.
					foreach (TEnum i in Enum.GetValues(type))
					{
						if (Enum.GetName(type, i).Equals(arg, StringComparison.OrdinalIgnoreCase)) {
							result = i;
							return true;
						}
					}
					logger?.LogWarning($"TryParseEnum can't find item by direct name {arg} for enum {type.Name}");
				}
			}
			catch (Exception e)
			{
				logger?.LogError($"TryParseEnum error happened when process {arg} for enum {type.Name}: {e}");
			}

			result = defaultValue;
			return false;
		}

		public bool TryParseBool(string arg, out bool result, bool defaultValue = false)
		{
			// bool.TryParse accepts 'true' or 'false' in any case. Numbers come next, so '0' gives
			// false and '5' or '-1' gives true.
			if (bool.TryParse(arg, out result))
				return true;

			int res;
			if (Int32.TryParse(arg, out res)) {
				result = res == 0 ? false : true;
				return true;
			}

			logger?.LogWarning($"TryParseBool error happened when process {arg}. Will be used default {defaultValue}");
			result = defaultValue;
			return false;
		}
	}
}
