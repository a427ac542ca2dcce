namespace ModHelperUnity.Data
{
	/// <summary>
	/// Сообщение для оповещения с таймером показа.
	/// </summary>
	public class NotifyMessage
	{
		/// <summary>
		/// Текст для оповещения
		/// </summary>
		private readonly string msg;
		/// <summary>
		/// Время показа сообщения
		/// </summary>
		private float duration;

		/// <summary>
		/// Конструктор на 2 параметра
		/// </summary>
		/// <param name="msg">Текст сообщения</param>
		/// <param name="duration">Длительность показа сообщения</param>
		public NotifyMessage(string msg, float duration)
		{
			// A null or blank message becomes empty, so GetMessage never returns null. Non-blank
			// text keeps its surrounding spaces.
			this.msg = string.IsNullOrEmpty(msg?.Trim()) ? string.Empty : msg;
			this.duration = duration;
		}

		/// <summary>
		/// Получить уже подготовленное сообщение
		/// </summary>
		public string GetMessage() => msg;

		/// <summary>
		/// Проверка завершения таймера показа сообщения
		/// Если вернулось true, то нужно закрывать объект.
		/// </summary>
		public bool IsFinished() => duration <= 0;

		/// <summary>
		/// Обработка смены кадров. По сути - таймер
		/// </summary>
		/// <param name="dt">Время прошедшее с прошедшего кадра</param>
		public void OnFrame(float dt)
		{
			// The timer stops once it reaches zero or below. A zero or negative starting duration
			// is finished immediately.
			if (IsFinished())
				return;

			// Duration may go below zero on the last frame. IsFinished uses <= 0, so this still
			// counts as finished.
			duration -= dt;
		}
	}
}
