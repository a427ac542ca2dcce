using UnityEngine;

namespace ModHelperUnity.Data
{
	/// <summary>
	/// Класс настроек для компонентов нотификации.
	/// </summary>
	public class TypedNotifyParameters
	{
		/// <summary>
		/// Имя файла для подложки оповещения
		/// </summary>
		public string imageFileName = string.Empty;
		/// <summary>
		/// Тип поведения оповещения
		/// </summary>
		public string type = "default";
		/// <summary>
		/// Шаблон вывода сообщения
		/// </summary>
		public string messageTemplate = "%name% %message%";
		/// <summary>
		/// Путь к файлу шрифта
		/// </summary>
		public string fontPath = "";
		/// <summary>
		/// Время показа оповещения
		/// </summary>
		public float showMessageDuration = 5.0f;
		/// <summary>
		/// Длительность анимации показа оповещения
		/// </summary>
		public float showFadeAnimationDuration = 1.0f;
		/// <summary>
		/// Длительность анимации скрытия оповещения
		/// </summary>
		public float hideFadeAnimationDuration = 1.0f;
		/// <summary>
		/// Пауза после показа оповещения и до следующего показа
		/// </summary>
		public float delayAfterNotify = 1.0f;
		/// <summary>
		/// Смещение оповещения по горизонтали. -0.5 означает левый край экрана, 0 - центр.
		/// </summary>
		public float notifyHorizontalOffset = 0;
		/// <summary>
		/// Смещение оповещения по вертикали. -0.5 означает верхний край экрана, 0 - центр.
		/// </summary>
		public float notifyVerticalOffset = -0.45f;
		/// <summary>
		/// Размер шрифта текста оповещения
		/// </summary>
		public int fontSize = 19;
		/// <summary>
		/// Паддинги (отступы текста в подложке) для текста оповещения
		/// </summary>
		public Padding textPadding = new Padding()
		{
			bottom = 20,
			top = 20,
			left = 24,
			right = 24,
		};

		/// <summary>
		/// Цвет текста ника
		/// </summary>
		public Color32 nicknameTextColor = new Color32(65, 160, 94, 255);
		/// <summary>
		/// Цвет текста сообщения
		/// </summary>
		public Color32 messageTextColor = new Color32(65, 160, 94, 255);
		/// <summary>
		/// События, подходящие этому типу оповещения
		/// </summary>
		public string[] events = new string[0];
		/// <summary>
		/// Отключить оповещение
		/// </summary>
		public bool isDisable;

		public override string ToString() => string.Join(System.Environment.NewLine, new string[]
			{
				"imageFileName: " + imageFileName,
				"type: " + type,
				$"{nameof(showMessageDuration)}: {showMessageDuration}",
				$"{nameof(showFadeAnimationDuration)}: {showFadeAnimationDuration}",
				$"{nameof(hideFadeAnimationDuration)}: {hideFadeAnimationDuration}",
				$"{nameof(delayAfterNotify)}: {delayAfterNotify}",
				$"{nameof(notifyHorizontalOffset)}: {notifyHorizontalOffset}",
				$"{nameof(notifyVerticalOffset)}: {notifyVerticalOffset}",
				$"{nameof(textPadding)}: {textPadding}",
				$"{nameof(fontSize)}: {fontSize}",
				$"{nameof(isDisable)}: {isDisable}",
				$"{nameof(nicknameTextColor)}: {nicknameTextColor}",
				$"{nameof(messageTextColor)}: {messageTextColor}",
				"events: " + string.Join(System.Environment.NewLine, events),
				"fontPath: " + fontPath,
			});
	}
}
