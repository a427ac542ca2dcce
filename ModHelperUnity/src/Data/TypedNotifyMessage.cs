namespace ModHelperUnity.Data
{
	/// <summary>
	/// Класс для внутреннего использования компонентами оповещения. Содержит параметры анимации,
	/// а так же время и текст сообщения.
	/// Не используется сериализаторами
	/// </summary>
	public class TypedNotifyMessage
	{
		/// <summary>
		/// Тип анимации
		/// </summary>
		public readonly string messageType;
		/// <summary>
		/// Текст для оповещения
		/// </summary>
		public readonly string message;
		/// <summary>
		/// длительность показа сообщения
		/// </summary>
		public float showMessageDuration;
		/// <summary>
		/// Длительность анимации показа
		/// </summary>
		public float showFadeAnimationDuration;
		/// <summary>
		/// Длительность анимации скрытия
		/// </summary>
		public float hideFadeAnimationDuration;

		/// <summary>
		/// Конструктор для создания оповещения с заданными параметрами
		/// </summary>
		/// <param name="message">Текст оповещения</param>
		/// <param name="messageType">Тип сообщения</param>
		/// <param name="showMessageDuration">Время показа оповещения</param>
		/// <param name="showFadeAnimationDuration">Длительность анимации показа</param>
		/// <param name="hideFadeAnimationDuration">Длительность анимации скрытия</param>
		public TypedNotifyMessage(string message, string messageType, float showMessageDuration, float showFadeAnimationDuration, float hideFadeAnimationDuration)
		{
			// A null or whitespace-only text is stored as empty, so message is never null.
			// Non-blank text is kept untrimmed.
			this.message = string.IsNullOrEmpty(message?.Trim()) ? string.Empty : message;
			this.messageType = messageType;
			this.showMessageDuration = showMessageDuration;
			this.showFadeAnimationDuration = showFadeAnimationDuration;
			this.hideFadeAnimationDuration = hideFadeAnimationDuration;
		}
	}
}
