using ModHelperUnity.Data;
using ModHelperUnity.Interfaces;
using System;

namespace ModHelperUnity.UtilityGUI
{
	/// <summary>
	/// Класс настроек компонента TypedNotify.
	/// </summary>
	public class TypedNotifySettings
	{
		/// <summary>
		/// Отключить все оповещения
		/// </summary>
		public bool isDisableNotify = false;
		/// <summary>
		/// Параметры для разных типов оповещений
		/// </summary>
		public TypedNotifyParameters[] notifyParameters = new TypedNotifyParameters[0];

		public override string ToString()
		{
			// A null array can come from deserialized configuration, so it is reported instead of
			// iterated.
			if (notifyParameters == null)
				return $"{nameof(TypedNotifySettings)}: not found {nameof(notifyParameters)}";

			var result = $"{nameof(isDisableNotify)}={isDisableNotify}";
			// Each parameter block gets its own "notifyParameters:" header. A null entry adds an
			// empty line.
			foreach (TypedNotifyParameters param in notifyParameters)
				result = string.Join(Environment.NewLine, new string[]
				{
					result,
					$"{nameof(notifyParameters)}:",
					param?.ToString()
				});
			return result;
		}
	}
}
