namespace ModHelperUnity.Interfaces
{
	/// <summary>
	/// Интерфейс для объектов конфигурации, которые можно хранить в JSON файле в формате:
	/// {
	///		{Key,Value},
	///		{Key,Value},
	///	}
	///	Где Value является массивом объектов:
	///	[
	///		{...},
	///		{...}
	///	]
	/// Пример:
	/// {
	///		{"soundKey1", [
	///							{"SoundFileName1", 50},
	///							{"SoundFileName2", 60},
	///							{"SoundFileName3", 80}
	///						]
	///		},
	///		{"soundKey2", [
	///							{"SoundFileName4", 100},
	///							{"SoundFileName5", 70},
	///							{"SoundFileName6", 80}
	///						]
	///		},
	/// }
	/// </summary>
	public interface IDictionaryItemJson<T>
	{
		/// <summary>
		/// Ключ
		/// </summary>
		string Key { get; }

		/// <summary>
		/// Значение
		/// </summary>
		T Value { get; }
	}
}
